/*
 * Writes a small product matrix into the database file the service reads, through the product's
 * own context, and the files, INI values and registry values its installation signatures look for.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Microsoft.Win32;
using sydavia.asdu.common;
using sydavia.asdu.db.productmatrix;
using sydavia.asdu.db.productmatrix.model;

namespace SoftwareManager.Tests
{
	public static class ProductMatrix
	{
		public static readonly string DatabaseFile = Path.Combine(ASDUConstants.ASDUDataPath, "ProductMatrix.db");
		public static readonly string Folder = Path.Combine(Path.GetTempPath(), "sm-tests");
		public static readonly string DownloadFolder = Path.Combine(Folder, "downloads");

		public static readonly Guid Viewer = new Guid("0a7e8c61-3c1b-4d2e-9a51-0c2f1d5b7a01");
		public static readonly Guid Tool = new Guid("0a7e8c61-3c1b-4d2e-9a51-0c2f1d5b7a02");
		public static readonly Guid Editor = new Guid("0a7e8c61-3c1b-4d2e-9a51-0c2f1d5b7a03");
		public static readonly Guid Beta = new Guid("0a7e8c61-3c1b-4d2e-9a51-0c2f1d5b7a04");
		public static readonly Guid Driver = new Guid("0a7e8c61-3c1b-4d2e-9a51-0c2f1d5b7a05");
		public static readonly Guid Checker = new Guid("0a7e8c61-3c1b-4d2e-9a51-0c2f1d5b7a06");
		public static readonly Guid Hidden = new Guid("0a7e8c61-3c1b-4d2e-9a51-0c2f1d5b7a07");

		/// <summary>
		/// One present system (its marker file exists) with: Viewer 1.0 installed (file) and 2.0 not;
		/// Tool 1.0 installed (INI); Driver 1.0 installed (registry); Editor 1.0 not installed but
		/// downloaded; Checker 1.0 whose file exists with another file version; Beta 1.0, a
		/// pre-release. One absent system with Hidden 1.0.
		/// </summary>
		public static void Write()
		{
			Definitions.Clear();
			Directory.CreateDirectory(Path.Combine(DownloadFolder, "editor"));
			File.WriteAllText(Path.Combine(Folder, "system.marker"), "");
			File.WriteAllText(Path.Combine(Folder, "viewer1.marker"), "");
			File.Delete(Path.Combine(Folder, "viewer2.marker"));
			File.WriteAllText(Path.Combine(Folder, "tool.ini"), "[Install]\nVersion=1.0\n");
			File.WriteAllText(Path.Combine(DownloadFolder, "editor", "setup.exe"), "");
			using (var key = Registry.LocalMachine.CreateSubKey(@"SOFTWARE\SmTests\Driver"))
				key.SetValue("Version", "1.0");

			var present = new SystemDefinition { Id = Guid.NewGuid(), Name = "Test system", Description = "present", ComponentVersions = new List<ComponentVersion>(), InstallationSignatures = new List<InstallationSignature>() };
			var absent = new SystemDefinition { Id = Guid.NewGuid(), Name = "Absent system", Description = "absent", ComponentVersions = new List<ComponentVersion>(), InstallationSignatures = new List<InstallationSignature>() };
			present.InstallationSignatures.Add(FileSignature("system", "system.marker"));
			absent.InstallationSignatures.Add(FileSignature("absent", "absent.marker"));

			present.ComponentVersions.Add(Version(Viewer, "Viewer", "1.0", ReleaseStatusEnum.Released, FileSignature("viewer1", "viewer1.marker")));
			present.ComponentVersions.Add(Version(Viewer, "Viewer", "2.0", ReleaseStatusEnum.Released, FileSignature("viewer2", "viewer2.marker")));
			present.ComponentVersions.Add(Version(Tool, "Tool", "1.0", ReleaseStatusEnum.Released,
				new InstallationSignatureIni { Id = Guid.NewGuid(), Name = "tool ini", Path = Path.Combine(Folder, "tool.ini"), IniSection = "Install", IniName = "Version", IniValue = "1.0" }));
			present.ComponentVersions.Add(Version(Driver, "Driver", "1.0", ReleaseStatusEnum.Released,
				new InstallationSignatureRegistry
				{
					Id = Guid.NewGuid(), Name = "driver registry", RootKey = "HKEY_LOCAL_MACHINE", Mode = RegistryView.Default,
					SubKeys = new List<InstallationSignatureRegistrySubKeyEntry> { new InstallationSignatureRegistrySubKeyEntry { SubKey = @"SOFTWARE\SmTests\Driver", Kind = RegistryValueKind.String, Name = "Version", Value = "1.0" } }
				}));
			var editor = Version(Editor, "Editor", "1.0", ReleaseStatusEnum.Released, FileSignature("editor", "editor.marker"));
			editor.Location = "editor/setup.exe";
			present.ComponentVersions.Add(editor);
			var checker = FileSignature("checker", "unused");
			checker.Path = typeof(Newtonsoft.Json.JsonConvert).Assembly.Location;
			checker.FileVersion = "9.9.9.9";
			present.ComponentVersions.Add(Version(Checker, "Checker", "1.0", ReleaseStatusEnum.Released, checker));
			present.ComponentVersions.Add(Version(Beta, "Beta", "1.0", ReleaseStatusEnum.PreRelease, FileSignature("beta", "beta.marker")));
			absent.ComponentVersions.Add(Version(Hidden, "Hidden", "1.0", ReleaseStatusEnum.Released, FileSignature("hidden", "hidden.marker")));

			Directory.CreateDirectory(ASDUConstants.ASDUDataPath);
			foreach (var file in new[] { DatabaseFile, DatabaseFile + "-wal", DatabaseFile + "-shm" })
				File.Delete(file);
			AppDomain.CurrentDomain.SetData("DataDirectory", ASDUConstants.ASDUDataPath);
			using (var context = new ProductMatrixContext("name=ProductMatrixConnection"))
			{
				// The model is built once per process, so the schema of a new file is made here.
				context.Database.Initialize(true);
				context.SystemDefinitions.Add(present);
				context.SystemDefinitions.Add(absent);
				context.SaveChanges();
			}
		}

		private static InstallationSignatureFile FileSignature(string name, string file) =>
			new InstallationSignatureFile { Id = Guid.NewGuid(), Name = name, Path = Path.Combine(Folder, file) };

		private static ComponentDefinition Definition(Guid id, string name) => Definitions.TryGetValue(id, out var d) ? d : Definitions[id] = new ComponentDefinition { Id = id, Name = name, Type = "Application", Company = "Tests" };

		private static readonly Dictionary<Guid, ComponentDefinition> Definitions = new Dictionary<Guid, ComponentDefinition>();

		private static ComponentVersion Version(Guid id, string name, string version, ReleaseStatusEnum status, InstallationSignature signature) =>
			new ComponentVersion
			{
				Component_Id = id, ComponentDefinition = Definition(id, name), Version = version, ReleaseStatus = status, Description = name + " " + version,
				InstallationSignatures = new List<InstallationSignature> { signature },
				InstallCommands = new List<InstallCommand>(), ComponentDependencies = new List<ComponentDependency>()
			};
	}
}
