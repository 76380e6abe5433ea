/*
 * Stand-in for the WindowsRecipes.TaskbarSingleInstance package (not served): what one instance
 * is called and what happens to the arguments a later start of it hands over.
 */
using System;

namespace WindowsRecipes.TaskbarSingleInstance
{
	public class SingleInstanceManagerSetup
	{
		public SingleInstanceManagerSetup(string applicationId)
		{
			ApplicationId = applicationId;
		}

		public string ApplicationId { get; }

		/// <summary>
		/// Receives, in the first instance, the arguments of each later start.
		/// </summary>
		public Action<string[]> ArgumentsHandler { get; set; }

		/// <summary>
		/// Runs the handler where it must run (e.g. on the UI thread); without one it runs on the
		/// listening thread.
		/// </summary>
		public IArgumentsHandlerInvoker ArgumentsHandlerInvoker { get; set; }

		/// <summary>
		/// Told, in a later start, when its arguments could not be handed to the first instance.
		/// </summary>
		public Action<Exception> DelivaryFailureNotification { get; set; }
	}

	public interface IArgumentsHandlerInvoker
	{
		void Invoke(Action action);
	}
}
