/*
 * The product's logging: a thin wrapper over log4net. Without a log4net configuration, output
 * goes to the console from level Info up.
 */
using System;
using log4net;
using log4net.Config;
using log4net.Core;
using log4net.Repository.Hierarchy;

namespace MessageHubCommon
{
	public interface ILogger
	{
		void Debug(string message);
		void Info(string message);
		void Warn(string message);
		void Error(string message);
	}

	public class Logger : ILogger
	{
		private readonly ILog _log;

		static Logger()
		{
			var repository = LogManager.GetRepository(typeof(Logger).Assembly);
			if (!repository.Configured)
			{
				BasicConfigurator.Configure(repository);
				((Hierarchy)repository).Root.Level = Level.Info;
			}
		}

		public Logger(Type type)
		{
			_log = LogManager.GetLogger(type);
		}

		public Logger(string name)
		{
			_log = LogManager.GetLogger(typeof(Logger).Assembly, name);
		}

		public void Debug(string message) => _log.Debug(message);

		public void Info(string message) => _log.Info(message);

		public void Warn(string message) => _log.Warn(message);

		public void Error(string message) => _log.Error(message);
	}
}
