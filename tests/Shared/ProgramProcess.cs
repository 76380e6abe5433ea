/*
 * Starts one of the product's programs under Mono the way the README does, and ends it when
 * disposed. Shared by the test projects.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;

namespace sydavia.tests
{
	public sealed class ProgramProcess : IDisposable
	{
		private readonly Process _process;
		private readonly System.Text.StringBuilder _output = new System.Text.StringBuilder();

		public static readonly string RepositoryRoot = FindRoot();

		public ProgramProcess(string relativeExePath, string arguments = "")
		{
			var exe = Path.Combine(RepositoryRoot, relativeExePath);
			var info = new ProcessStartInfo("mono", $"\"{exe}\" {arguments}")
			{
				WorkingDirectory = Path.GetDirectoryName(exe),
				UseShellExecute = false,
				RedirectStandardOutput = true,
				RedirectStandardError = true,
				RedirectStandardInput = true
			};
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			_process = Process.Start(info);
			// Standard output and error arrive on two threads while a test reads them.
			DataReceivedEventHandler append = (s, e) => { lock (_output) _output.Append(e.Data).Append('\n'); };
			_process.OutputDataReceived += append;
			_process.ErrorDataReceived += append;
			_process.BeginOutputReadLine();
			_process.BeginErrorReadLine();
		}

		public string Output
		{
			get { lock (_output) return _output.ToString(); }
		}

		public bool HasExited => _process.HasExited;

		/// <summary>
		/// Writes one line to the program's standard input.
		/// </summary>
		public void Send(string line) => _process.StandardInput.WriteLine(line);

		/// <summary>
		/// Starts the message hub and waits until it answers on the URL it saved.
		/// </summary>
		public static ProgramProcess StartHub()
		{
			var hub = new ProgramProcess("MessageHubHost/bin/Debug/MessageHubHost.exe");
			try
			{
				WaitFor(() => Answers(new MessageHubCommon.Settings.ServerConfiguration().StartUri), TimeSpan.FromSeconds(60));
			}
			catch (TimeoutException e)
			{
				hub.Dispose();
				throw new TimeoutException("The hub did not answer:\n" + hub.Output, e);
			}
			return hub;
		}

		public static bool Answers(string hubUri)
		{
			try
			{
				var request = WebRequest.CreateHttp(hubUri.TrimEnd('/') + "/signalr/negotiate?clientProtocol=1.5");
				request.Timeout = 2000;
				using (request.GetResponse()) return true;
			}
			catch (WebException e) when (e.Response != null)
			{
				return true;
			}
			catch (WebException)
			{
				return false;
			}
		}

		public static void WaitFor(Func<bool> condition, TimeSpan timeout)
		{
			var end = DateTime.UtcNow + timeout;
			while (!condition())
			{
				if (DateTime.UtcNow > end) throw new TimeoutException("condition not met in " + timeout);
				Thread.Sleep(200);
			}
		}

		private static string FindRoot()
		{
			var dir = AppDomain.CurrentDomain.BaseDirectory;
			while (!File.Exists(Path.Combine(dir, "sydavia.slnx"))) dir = Path.GetDirectoryName(dir);
			return dir;
		}

		public void Dispose()
		{
			try
			{
				if (!_process.HasExited)
				{
					_process.Kill();
					_process.WaitForExit(10000);
				}
			}
			catch (InvalidOperationException)
			{
			}
		}
	}
}
