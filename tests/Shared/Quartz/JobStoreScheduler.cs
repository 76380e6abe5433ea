/*
 * A Quartz scheduler on the software manager's job store, set up as the service's quartz.config
 * sets it up, that is never started: it only stores jobs, which the service's scheduler then runs
 * (it looks at its store at least every 30 s).
 */
using System.Collections.Specialized;
using System.IO;
using Quartz;
using Quartz.Impl;

namespace sydavia.tests
{
	public static class JobStoreScheduler
	{
		public static IScheduler Open(string jobStore)
		{
			var properties = new NameValueCollection();
			foreach (var line in File.ReadAllLines(Path.Combine(ProgramProcess.RepositoryRoot, "sydavia.scheduler.servicehost/quartz.config")))
				if (!line.StartsWith("#") && line.Contains("="))
					properties[line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
			properties["quartz.dataSource.SchedulerTaskStore.connectionString"] = $"Data Source={jobStore};Version=3;";
			return new StdSchedulerFactory(properties).GetScheduler().Result;
		}
	}
}
