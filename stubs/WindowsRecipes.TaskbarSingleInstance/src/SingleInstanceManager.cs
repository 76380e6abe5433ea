/*
 * Stand-in for the WindowsRecipes.TaskbarSingleInstance package (not served): keeps one instance
 * per application id. The first instance listens on a loopback port derived from the id; a later
 * start finds the port taken, sends its command-line arguments there and ends its process, and the
 * first instance passes them to ArgumentsHandler. Disposing the manager stops listening.
 */
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace WindowsRecipes.TaskbarSingleInstance
{
	public sealed class SingleInstanceManager : IDisposable
	{
		private readonly SingleInstanceManagerSetup _setup;
		private readonly TcpListener _listener;
		private volatile bool _disposed;

		private SingleInstanceManager(SingleInstanceManagerSetup setup, TcpListener listener)
		{
			_setup = setup;
			_listener = listener;
			new Thread(Listen) { IsBackground = true, Name = "SingleInstanceManager" }.Start();
		}

		/// <summary>
		/// Returns the manager of the first instance; in any later start it does not return but
		/// ends the process once the arguments are delivered (or their delivery failed).
		/// </summary>
		public static IDisposable Initialize(SingleInstanceManagerSetup setup)
		{
			var port = PortOf(setup.ApplicationId);
			var listener = new TcpListener(IPAddress.Loopback, port);
			try
			{
				listener.Start();
				return new SingleInstanceManager(setup, listener);
			}
			catch (SocketException)
			{
				// The port is held: another instance runs.
			}

			try
			{
				Send(port, Environment.GetCommandLineArgs().Skip(1).ToArray());
			}
			catch (Exception ex)
			{
				setup.DelivaryFailureNotification?.Invoke(ex);
			}

			Environment.Exit(0);
			return null;
		}

		private static void Send(int port, string[] args)
		{
			using (var client = new TcpClient())
			{
				client.Connect(IPAddress.Loopback, port);
				using (var writer = new BinaryWriter(client.GetStream(), Encoding.UTF8))
				{
					writer.Write(args.Length);
					foreach (var arg in args)
					{
						writer.Write(arg);
					}
				}
			}
		}

		private void Listen()
		{
			while (true)
			{
				string[] args;
				try
				{
					using (var client = _listener.AcceptTcpClient())
					using (var reader = new BinaryReader(client.GetStream(), Encoding.UTF8))
					{
						args = new string[reader.ReadInt32()];
						for (var i = 0; i < args.Length; i++)
						{
							args[i] = reader.ReadString();
						}
					}
				}
				catch (ObjectDisposedException)
				{
					return;
				}
				catch (SocketException)
				{
					// Stopped listening, or a broken delivery.
					if (_disposed) return;
					continue;
				}
				catch (IOException)
				{
					continue;
				}

				var handler = _setup.ArgumentsHandler;
				if (handler == null) continue;
				if (_setup.ArgumentsHandlerInvoker != null)
				{
					_setup.ArgumentsHandlerInvoker.Invoke(() => handler(args));
				}
				else
				{
					handler(args);
				}
			}
		}

		/// <summary>
		/// A port in the dynamic range that is the same for every start with the same id.
		/// </summary>
		private static int PortOf(string applicationId)
		{
			uint hash = 2166136261;
			foreach (var c in applicationId)
			{
				hash = (hash ^ c) * 16777619;
			}

			return 49152 + (int)(hash % 16384);
		}

		public void Dispose()
		{
			_disposed = true;
			_listener.Stop();
		}
	}
}
