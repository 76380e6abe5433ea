/*
 * Stand-in for the MadMilkman.Ini package (not served): only what the INI installation-signature
 * check calls. IniFile.Load reads "[section]" headers and "key=value" lines from a stream;
 * section and key names are matched ignoring case, names and values are trimmed, lines starting
 * with ';' or '#' are comments, and lines before the first section are ignored. For a name given
 * twice, the first one counts.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace MadMilkman.Ini
{
	public class IniFile
	{
		public IniSectionCollection Sections { get; } = new IniSectionCollection();

		public void Load(Stream stream)
		{
			var reader = new StreamReader(stream);
			IniSection section = null;
			string line;
			while ((line = reader.ReadLine()) != null)
			{
				line = line.Trim();
				if (line.Length == 0 || line[0] == ';' || line[0] == '#')
					continue;

				if (line[0] == '[' && line.IndexOf(']') > 0)
				{
					var name = line.Substring(1, line.IndexOf(']') - 1).Trim();
					section = Sections[name] ?? Sections.Add(name);
					continue;
				}

				var separator = line.IndexOf('=');
				if (section == null || separator <= 0)
					continue;

				section.Keys.Add(line.Substring(0, separator).Trim(), line.Substring(separator + 1).Trim());
			}
		}
	}

	public class IniSectionCollection
	{
		private readonly Dictionary<string, IniSection> _sections = new Dictionary<string, IniSection>(StringComparer.OrdinalIgnoreCase);

		public int Count => _sections.Count;

		/// <summary>The section with that name, or null.</summary>
		public IniSection this[string name] => _sections.TryGetValue(name, out var section) ? section : null;

		internal IniSection Add(string name)
		{
			var section = new IniSection();
			_sections.Add(name, section);
			return section;
		}
	}

	public class IniSection
	{
		public IniKeyCollection Keys { get; } = new IniKeyCollection();
	}

	public class IniKeyCollection
	{
		private readonly Dictionary<string, IniKey> _keys = new Dictionary<string, IniKey>(StringComparer.OrdinalIgnoreCase);

		public int Count => _keys.Count;

		public bool Contains(string name) => _keys.ContainsKey(name);

		/// <summary>The key with that name, or null.</summary>
		public IniKey this[string name] => _keys.TryGetValue(name, out var key) ? key : null;

		internal void Add(string name, string value)
		{
			if (!_keys.ContainsKey(name))
				_keys.Add(name, new IniKey(value));
		}
	}

	public class IniKey
	{
		internal IniKey(string value)
		{
			Value = value;
		}

		public string Value { get; }
	}
}
