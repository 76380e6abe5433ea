/*
 * The single-instance stand-in across two processes: a later start with the same id hands its
 * arguments to the first start's ArgumentsHandler and ends, while the first keeps running.
 */
using System;
using System.Diagnostics;
using System.Reflection;
using WindowsRecipes.TaskbarSingleInstance;
using Xunit;

namespace TaskbarSingleInstance.Tests
{
	/// <summary>
	/// Started by the test as a program, like Program.Main of the tray app: it prints every
	/// argument list handed over and runs until its standard input closes.
	/// </summary>
	public static class Probe
	{
		public static void Main(string[] args)
		{
			var setup = new SingleInstanceManagerSetup(args[0])
			{
				ArgumentsHandler = a => Console.WriteLine("args: " + string.Join(" ", a)),
				DelivaryFailureNotification = ex => Console.WriteLine("failed: " + ex.Message)
			};
			using (SingleInstanceManager.Initialize(setup))
			{
				Console.WriteLine("first");
				Console.In.ReadToEnd();
			}
		}
	}

	public class SingleInstanceTests
	{
		private static Process Start(params string[] args)
		{
			// CodeBase, not Location: the runner may shadow-copy the test assembly.
			var exe = new Uri(Assembly.GetExecutingAssembly().CodeBase).LocalPath;
			var onMono = Type.GetType("Mono.Runtime") != null;
			var info = new ProcessStartInfo(onMono ? "mono" : exe)
			{
				Arguments = (onMono ? "\"" + exe + "\" " : "") + string.Join(" ", args),
				UseShellExecute = false,
				RedirectStandardInput = true,
				RedirectStandardOutput = true
			};
			return Process.Start(info);
		}

		[Fact]
		public void SecondStartHandsItsArgumentsToTheFirstAndEnds()
		{
			var id = Guid.NewGuid().ToString();
			using (var first = Start(id))
			{
				try
				{
					Assert.Equal("first", first.StandardOutput.ReadLine());

					using (var second = Start(id, "package.json", "/debug"))
					{
						Assert.True(second.WaitForExit(30000));
						Assert.Equal(0, second.ExitCode);
						Assert.Equal("", second.StandardOutput.ReadToEnd());
					}

					Assert.Equal("args: " + id + " package.json /debug", first.StandardOutput.ReadLine());
					Assert.False(first.HasExited);
				}
				finally
				{
					first.StandardInput.Close();
					if (!first.WaitForExit(10000)) first.Kill();
				}
			}
		}
	}
}
