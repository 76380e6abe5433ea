/*
 * Reads and writes single values of an INI file ([section] and key=value lines). Every call goes
 * to the file, so changes made by another process are seen on the next read.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace sydavia.common.Settings
{
	public class IniSettings
	{
		private readonly string _path;

		public IniSettings(string iniPath)
		{
			_path = iniPath;
		}

		public string GetSetting(string section, string key, string defaultValue)
		{
			var lines = ReadLines();
			var index = FindKey(lines, section, key, out _);
			return index < 0 ? defaultValue : lines[index].Substring(lines[index].IndexOf('=') + 1).Trim();
		}

		/// <summary>
		/// A null value removes the key.
		/// </summary>
		public void WriteSetting(string section, string key, string value)
		{
			lock (this)
			{
				var lines = ReadLines();
				var index = FindKey(lines, section, key, out var sectionEnd);
				if (index >= 0)
				{
					if (value == null) lines.RemoveAt(index);
					else lines[index] = key + "=" + value;
				}
				else if (value != null)
				{
					if (sectionEnd < 0)
					{
						lines.Add("[" + section + "]");
						sectionEnd = lines.Count;
					}
					lines.Insert(sectionEnd, key + "=" + value);
				}

				Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(_path)));
				File.WriteAllLines(_path, lines);
			}
		}

		private List<string> ReadLines()
		{
			for (var attempt = 0; ; attempt++)
			{
				try
				{
					return File.Exists(_path) ? new List<string>(File.ReadAllLines(_path)) : new List<string>();
				}
				catch (IOException) when (attempt < 5)
				{
					// Another process may be writing the file; try again shortly.
					System.Threading.Thread.Sleep(50);
				}
			}
		}

		/// <summary>
		/// Returns the line of the key, or -1; sectionEnd is the line after the section's last
		/// value, or -1 when the section is absent.
		/// </summary>
		private static int FindKey(List<string> lines, string section, string key, out int sectionEnd)
		{
			sectionEnd = -1;
			var inSection = false;
			for (var i = 0; i < lines.Count; i++)
			{
				var line = lines[i].Trim();
				if (line.StartsWith("[") && line.EndsWith("]"))
				{
					inSection = string.Equals(line.Substring(1, line.Length - 2).Trim(), section, StringComparison.OrdinalIgnoreCase);
					if (inSection) sectionEnd = i + 1;
					continue;
				}

				if (!inSection || line.Length == 0 || line.StartsWith(";")) continue;
				sectionEnd = i + 1;
				var eq = line.IndexOf('=');
				if (eq > 0 && string.Equals(line.Substring(0, eq).Trim(), key, StringComparison.OrdinalIgnoreCase)) return i;
			}
			return -1;
		}
	}
}
