/*
 * Test harness: hosts the software manager's ServiceClass as Topshelf does and hands each number
 * read from standard input to its CustomCommand, as the Windows service control manager would
 * (Mono has none); like Topshelf, it logs an exception that a command throws and goes on. Ends
 * the service when the input closes.
 */
using System;
using sydavia.scheduler.servicehost;

namespace ServiceHarness
{
	internal static class Harness
	{
		private static void Main()
		{
			var service = new ServiceClass();
			service.Start(null);
			string line;
			while ((line = Console.ReadLine()) != null)
			{
				try
				{
					service.CustomCommand(null, int.Parse(line));
				}
				catch (Exception e)
				{
					Console.WriteLine("Unhandled exception during custom command processing detected: " + e);
				}

				Console.WriteLine("command " + line + " done");
			}

			service.Stop(null);
		}
	}
}
