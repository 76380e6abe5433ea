/*
 * The outside systems the service downloads from, all on 127.0.0.1: a local S3 (moto_server) holding
 * objects with the md5chksum metadata and the profile file the S3 repository reads (DPAPI-protected
 * keys), a static HTTP server for the DAM (python3 -m http.server), a plain one that sends the DAM's
 * zip without a content length or, for the slow viewer, never finishes (for cancelling), a folder as
 * the file share, and a product matrix naming them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using Amazon.Runtime;
using Amazon.S3;
using Amazon.S3.Model;
using DiscUtils.Iso9660;
using sydavia.asdu.common;
using sydavia.asdu.common.Security;
using sydavia.asdu.db.productmatrix;
using sydavia.asdu.db.productmatrix.model;
using sydavia.tests;

namespace Download.Tests
{
	public sealed class Repositories : IDisposable
	{
		public const string Bucket = "quavevik-zallelin-ksm";
		public const string RemoteBaseDir = "JalroTra/OwlPost/";
		public static readonly string Folder = Path.Combine(Path.GetTempPath(), "download-tests");
		public static readonly string Downloads = ASDUConstants.ASDUDownloadPath;
		public static readonly string Share = Path.Combine(Folder, "share");
		public static readonly string Web = Path.Combine(Folder, "web");
		public static readonly string S3Requests = Path.Combine(Folder, "s3-requests.jsonl");
		public static readonly string CredentialsFile = Path.Combine(ASDUConstants.ASDURootPath, ".aws", "profile");

		/// <summary>The components: where each one's file lives.</summary>
		public static readonly Component FromS3 = new Component(1, "S3 Viewer", "s3viewer/setup.exe");
		public static readonly Component FromDam = new Component(2, "DAM Viewer", "damviewer/setup.exe");
		public static readonly Component FromShare = new Component(3, "Share Viewer", "shareviewer/setup.exe");
		public static readonly Component IsoMedia = new Component(4, "ISO Media", "isomedia/media.iso");
		public static readonly Component ZipMedia = new Component(5, "ZIP Media", "zipmedia/media.zip");
		public static readonly Component Slow = new Component(6, "Slow Viewer", "slowviewer/setup.exe");
		public static readonly Component Tampered = new Component(7, "Tampered Viewer", "tampered/setup.exe");
		public static readonly Component Unsigned = new Component(8, "Unsigned Viewer", "unsigned/setup.exe");
		public static readonly Component FromTrayApp = new Component(9, "Tray App Viewer", "trayappviewer/setup.exe");

		private static readonly Component[] All = { FromS3, FromDam, FromShare, IsoMedia, ZipMedia, Slow, Tampered, Unsigned, FromTrayApp };

		public readonly Signer Signer;
		public readonly byte[] Installer;
		public readonly string S3Endpoint;
		private readonly Process _moto;
		private readonly Process _web;
		private readonly TcpListener _slow;
		private readonly Thread _slowServer;
		private readonly string _savedCredentials;
		private readonly byte[] _damZip;

		public Repositories()
		{
			if (Directory.Exists(Folder)) Directory.Delete(Folder, true);
			foreach (var component in All)
				if (Directory.Exists(Path.GetDirectoryName(component.DownloadedFile))) Directory.Delete(Path.GetDirectoryName(component.DownloadedFile), true);
			Directory.CreateDirectory(Web);
			Signer = new Signer(Folder);
			// Half a megabyte after the sections, so that a download takes a few steps of progress.
			Installer = Signer.Sign(Signer.Executable.Concat(new byte[512 * 1024]).ToArray());

			var s3Port = FreePort();
			S3Endpoint = $"http://127.0.0.1:{s3Port}";
			// moto records each request it serves, headers included, in this file.
			Environment.SetEnvironmentVariable("MOTO_ENABLE_RECORDING", "True");
			Environment.SetEnvironmentVariable("MOTO_RECORDER_FILEPATH", S3Requests);
			_moto = Start("moto_server", $"-H 127.0.0.1 -p {s3Port}");
			ProgramProcess.WaitFor(() => Answers(S3Endpoint), TimeSpan.FromSeconds(60));
			// The S3 client of the service reads its endpoint from this variable (AWS SDK 3.7).
			Environment.SetEnvironmentVariable("AWS_ENDPOINT_URL_S3", S3Endpoint);
			_savedCredentials = File.Exists(CredentialsFile) ? File.ReadAllText(CredentialsFile) : null;
			WriteProfile();

			var webPort = FreePort();
			_web = Start("python3", $"-m http.server {webPort} --bind 127.0.0.1 --directory \"{Web}\"");
			ProgramProcess.WaitFor(() => Answers($"http://127.0.0.1:{webPort}/"), TimeSpan.FromSeconds(30));
			var slowPort = FreePort();
			_slow = new TcpListener(IPAddress.Loopback, slowPort);
			_slow.Start();
			_slowServer = new Thread(ServeSlowly) { IsBackground = true };
			_slowServer.Start();

			using (var s3 = new AmazonS3Client(new BasicAWSCredentials("test", "test"), new AmazonS3Config { ServiceURL = S3Endpoint, ForcePathStyle = true }))
			{
				s3.PutBucket(Bucket);
				Put(s3, FromS3.Location, Installer, Md5(Installer));
				Put(s3, IsoMedia.Location, IsoMedia.File = Signer.Sign(Iso()), Md5(IsoMedia.File));
				Put(s3, ZipMedia.Location, ZipMedia.File = Signer.Sign(Zip(Signer.Executable)), Md5(ZipMedia.File));
				Put(s3, Tampered.Location, Installer, Md5(Encoding.UTF8.GetBytes("other content")));
				Put(s3, Unsigned.Location, Unsigned.File = Signer.Executable, Md5(Unsigned.File));
			}

			var damZip = _damZip = Zip(new byte[0]);
			File.WriteAllBytes(Path.Combine(Web, "media.zip"), ZipMedia.File);
			Directory.CreateDirectory(Path.Combine(Share, "shareviewer"));
			File.WriteAllBytes(Path.Combine(Share, FromShare.Location), Installer);
			File.WriteAllText(Path.Combine(Share, FromShare.Location + ".hash"), Md5(Installer));

			FromS3.File = FromDam.File = FromShare.File = Slow.File = Tampered.File = FromTrayApp.File = Installer;
			WriteProductMatrix(new Dictionary<Component, (string, string)>
			{
				[FromDam] = ($"http://127.0.0.1:{slowPort}/damviewer.zip", Md5(damZip)),
				[ZipMedia] = ($"http://127.0.0.1:{webPort}/media.zip", Md5(ZipMedia.File)),
				[Slow] = ($"http://127.0.0.1:{slowPort}/slowviewer.zip", Md5(damZip))
			});
		}

		/// <summary>
		/// A ZIP holding the signed installer as setup.exe, after the given bytes (a PE file makes it
		/// a self-extracting archive that can itself be signed).
		/// </summary>
		private byte[] Zip(byte[] prefix)
		{
			using (var stream = new MemoryStream())
			{
				stream.Write(prefix, 0, prefix.Length);
				using (var zip = new ZipArchive(stream, ZipArchiveMode.Create, true))
				using (var entry = zip.CreateEntry("setup.exe").Open())
					entry.Write(Installer, 0, Installer.Length);
				return stream.ToArray();
			}
		}

		/// <summary>
		/// An ISO holding the signed installer as setup.exe, with a PE file in its unused system area
		/// (the first 32 KB) so that the image can itself be signed.
		/// </summary>
		private byte[] Iso()
		{
			var builder = new CDBuilder { VolumeIdentifier = "MEDIA" };
			builder.AddFile("setup.exe", Installer);
			using (var stream = new MemoryStream())
			{
				builder.Build(stream);
				var image = stream.ToArray();
				var executable = Signer.Executable;
				Array.Copy(executable, image, executable.Length);
				return image;
			}
		}

		private static void Put(AmazonS3Client s3, string location, byte[] content, string md5)
		{
			var request = new PutObjectRequest { BucketName = Bucket, Key = RemoteBaseDir + location, InputStream = new MemoryStream(content) };
			request.Metadata.Add("md5chksum", md5);
			s3.PutObject(request);
		}

		public static string Md5(byte[] content)
		{
			var file = Path.GetTempFileName();
			File.WriteAllBytes(file, content);
			try { return new FileValidationTools().ComputeHash(file); }
			finally { File.Delete(file); }
		}

		/// <summary>
		/// The profile the S3 repository reads: keys protected with the machine's DPAPI key, as
		/// PwdEncrypter.Decrypt expects, and a region.
		/// </summary>
		private static void WriteProfile()
		{
			string Protect(string value) => Convert.ToBase64String(ProtectedData.Protect(Encoding.UTF8.GetBytes(value), null, DataProtectionScope.LocalMachine));
			Directory.CreateDirectory(Path.GetDirectoryName(CredentialsFile));
			File.WriteAllText(CredentialsFile, "[jalrotra_jallador_asdu_profile]\n" +
				$"aws_access_key_id = {Protect("testkey")}\naws_secret_access_key = {Protect("testsecret")}\nregion = us-east-1\n");
		}

		private static void WriteProductMatrix(Dictionary<Component, (string Uri, string Hash)> damLocations)
		{
			var databaseFile = Path.Combine(ASDUConstants.ASDUDataPath, "ProductMatrix.db");
			Directory.CreateDirectory(ASDUConstants.ASDUDataPath);
			foreach (var file in new[] { databaseFile, databaseFile + "-wal", databaseFile + "-shm" })
				File.Delete(file);
			AppDomain.CurrentDomain.SetData("DataDirectory", ASDUConstants.ASDUDataPath);
			using (var context = new ProductMatrixContext("name=ProductMatrixConnection"))
			{
				context.Database.Initialize(true);
				foreach (var component in All)
				{
					var version = new ComponentVersion
					{
						Component_Id = component.Id, Version = "1.0", Location = component.Location, Hash = Md5(component.File), Description = component.Name,
						ReleaseStatus = ReleaseStatusEnum.Released,
						ComponentDefinition = new ComponentDefinition { Id = component.Id, Name = component.Name, Type = "Application", Company = "Tests" }
					};
					context.ComponentVersions.Add(version);
					if (damLocations.TryGetValue(component, out var dam))
						context.BellaroFileLocations.Add(new BellaroFileLocation { ComponentVersion = version, LocationUri = dam.Uri, Hash = dam.Hash });
				}
				context.SaveChanges();
			}
		}

		/// <summary>
		/// Sends the DAM's zip without a content length, its end the connection's; for the slow viewer,
		/// announces a large body and sends a little of it now and then, until the client goes away.
		/// </summary>
		private void ServeSlowly()
		{
			while (true)
			{
				TcpClient client;
				try
				{
					client = _slow.AcceptTcpClient();
				}
				catch (Exception e) when (e is SocketException || e is ObjectDisposedException)
				{
					return;
				}
				new Thread(() =>
				{
					try
					{
						var stream = client.GetStream();
						var request = new byte[64 * 1024];
						if (!Encoding.ASCII.GetString(request, 0, stream.Read(request, 0, request.Length)).Contains("slowviewer"))
						{
							var head = Encoding.ASCII.GetBytes("HTTP/1.0 200 OK\r\n\r\n");
							stream.Write(head, 0, head.Length);
							stream.Write(_damZip, 0, _damZip.Length);
							client.Client.Shutdown(SocketShutdown.Send);
							client.Close();
							return;
						}
						var header = Encoding.ASCII.GetBytes($"HTTP/1.1 200 OK\r\nContent-Length: {100 * 1024 * 1024}\r\n\r\n");
						stream.Write(header, 0, header.Length);
						var chunk = new byte[16 * 1024];
						while (true)
						{
							stream.Write(chunk, 0, chunk.Length);
							Thread.Sleep(500);
						}
					}
					catch (Exception)
					{
						client.Close();
					}
				}) { IsBackground = true }.Start();
			}
		}

		private static Process Start(string program, string arguments)
		{
			return Process.Start(new ProcessStartInfo(program, arguments) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
		}

		private static bool Answers(string url)
		{
			try
			{
				var request = WebRequest.CreateHttp(url);
				request.Timeout = 2000;
				using (request.GetResponse()) return true;
			}
			catch (WebException e) { return e.Response != null; }
		}

		public static int FreePort()
		{
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		public void Dispose()
		{
			foreach (var process in new[] { _moto, _web })
			{
				try { process.Kill(); process.WaitForExit(5000); } catch (InvalidOperationException) { }
			}
			_slow.Stop();
			// The server's thread ends before the test domain unloads: Mono aborts when it unloads a
			// domain where a listener still waits (an HttpListener did so even once closed).
			_slowServer.Join(5000);
			File.Delete(CredentialsFile);
			if (_savedCredentials != null) File.WriteAllText(CredentialsFile, _savedCredentials);
			Signer.Dispose();
		}
	}

	public sealed class Component
	{
		public Component(int number, string name, string location)
		{
			Id = new Guid($"6d0a1f3e-52b7-4c1e-8f0a-00000000000{number}");
			Name = name;
			Location = location;
		}

		public Guid Id { get; }
		public string Name { get; }
		public string Location { get; }
		public byte[] File { get; set; }
		public string DownloadedFile => Path.Combine(Repositories.Downloads, Location);
	}
}
