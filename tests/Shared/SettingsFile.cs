/*
 * Edits an INI file that a running program watches. A write in place can be read half done, so
 * the edits go to a copy that is swapped in whole, then touched: the program reloads it once,
 * complete.
 */
using System;
using System.IO;
using System.Threading;
using sydavia.common.Settings;

namespace sydavia.tests
{
	public static class SettingsFile
	{
		public static void Edit(string file, Action<IniSettings> edit)
		{
			File.Copy(file, file + ".new", true);
			edit(new IniSettings(file + ".new"));
			File.Replace(file + ".new", file, null);
			File.SetLastWriteTimeUtc(file, DateTime.UtcNow);
			Thread.Sleep(2000);
		}
	}
}
