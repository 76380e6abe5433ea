/*
 * Stand-in for the WindowsRecipes.TaskbarSingleInstance package (not served): runs the arguments
 * handler on the dispatcher of the running WPF application.
 */
using System;
using System.Windows;

namespace WindowsRecipes.TaskbarSingleInstance.Wpf
{
	public class ApplicationDispatcherInvoker : IArgumentsHandlerInvoker
	{
		public void Invoke(Action action)
		{
			Application.Current?.Dispatcher.BeginInvoke(action);
		}
	}
}
