/*
 * Connects to a message hub as a named agent, turns incoming software-action messages into
 * immediate scheduler jobs and sends notifications, progress, errors and file-copy requests back
 * out. Every send method that takes a context works the same way: when the context is a
 * MessageParams it answers on that message's response header and context, otherwise it sends a
 * plain message. Construction stores the scheduler and configuration service and then starts
 * connecting, and each connect or reconnect queues an immediate update check. Start must be called
 * separately: it starts the scheduler, sets up the recurring jobs under fixed ids, and then
 * subscribes to configuration changes so later edits rebuild the update-check and
 * unattended-install schedules.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using sydavia.asdu.common;
using sydavia.asdu.common.Enums;
using sydavia.asdu.common.Interfaces;
using MessageHubAgent;
using MessageHubAgent.Interfaces;
using MessageHubAgent.Messaging;
using MessageHubCommon;
using sydavia.asdu.contract;
using sydavia.asdu.contract.v1;
using sydavia.scheduler.common;
using Newtonsoft.Json;
using Quartz;

namespace sydavia.asdu.jobs
{
	public class SoftwareManagerSchedulerHubAgent : MessageAgentBase, IASDUSchedulerAgent, ISchedulerHubAgent
	{
		public override string Name { get; }

		/// <summary>
		/// Fixed job ids let the agent find, replace, trigger or remove the same scheduled job on
		/// every call instead of creating a new one each time.
		/// </summary>
		private readonly Guid _updateCheckGuid = new Guid("9B0FF55B-FC84-46DB-975C-02710CE7FCE2");
		private readonly Guid _cleanupGuid = new Guid("3A1F6640-8FA6-421A-B473-E3364804B447");
		private readonly Guid _iotAppDataRegisterGuid = new Guid("7E34C1CB-7009-4F9E-88A4-7D9D332799DE");
		private readonly Guid _unattendedInstallSchedulerJobId = new Guid("BB14681B-25F0-4D38-9A72-CF6324C00F98");
		private readonly Guid _centralizedRepositoryArchiveJobId = new Guid("D2FA95A2-7985-485C-9964-35E156DCDA95");

		private ISchedulerConfigurationService _configService;

		public event EventHandler<ReceivedMsgEventArgs> MessageReceived;

		/// <summary>
		/// Left empty here; incoming messages are dispatched by name in ReceivedMessage instead.
		/// </summary>
		protected override Dictionary<string, Func<MessageParams,HubMessageBase>> Messages { get; } = new Dictionary<string, Func<MessageParams, HubMessageBase>>();

		public IJobScheduler Scheduler { get; set; }

		public SoftwareManagerSchedulerHubAgent(IMessageClientFactory clientFactory, IJobScheduler scheduler, ISchedulerConfigurationService configService ) :
            base(clientFactory, new AgentConfiguration("SoftwareManagerSchedulerHubAgent"), new Logger(typeof(SoftwareManagerSchedulerHubAgent)))
		{
			Name = "SoftwareManagerSchedulerHubAgent";
			// Initialize must run after Name is set; it begins connecting, and OnConnected uses
			// Scheduler, so the scheduler is assigned before ConnectAsync.
			Initialize(scheduler, configService);
		}

		public SoftwareManagerSchedulerHubAgent(IMessageClientFactory clientFactory, string name, IJobScheduler scheduler, ISchedulerConfigurationService configService) :
            base(clientFactory, new AgentConfiguration(name, ASDUConstants.ASDUConfigFile), new Logger(typeof(SoftwareManagerSchedulerHubAgent)))
		{
			Name = name;
			Initialize(scheduler, configService);
		}

		private void Initialize(IJobScheduler scheduler, ISchedulerConfigurationService configService)
		{
			_configService = configService;
			Scheduler = scheduler;
            
			// The connection is started but not awaited, so the constructor returns before the
			// agent is connected.
			ConnectAsync();
		}

		public event EventHandler<EventArgs> Disconnected;
		public event EventHandler<EventArgs> Connected;
		public event EventHandler<EventArgs> ReConnected;

		public void SendNotification(string componentId, string componentVersion, SoftwareNotificationType type, string notification, string title, SoftwareTaskTypes nextTask, object context)
		{
			// A null or empty component id gets a fresh random Guid; any other value must be in
			// Guid format, or the Guid constructor throws FormatException.
			var guid = string.IsNullOrEmpty(componentId) ? Guid.NewGuid() : new Guid(componentId);
			var msg = new NotificationMsgV1
			{
                ComponentId = guid,
                ComponentVersion = componentVersion,
                NotificationType = type,
				NotificationMessage = notification,
				Title = title,
				NextTask = nextTask
			};
			// A context that is not a MessageParams, including null, is treated as no originating
			// request and the notification goes out as a plain message.
			var args = context as MessageParams;
            if (args != null)
			{
				SendMessage(args.Header.CreateResponseHeader(), msg, args.Context);
				return;
			}
			SendMessage(msg);
		}

		public void SendAutoInstallationNotification(string notification, string title, string jobChainId, object context)
		{
			var msg = new AutoInstallNotificationMsgV1
			{
				NotificationMessage = notification,
				Title = title,
				ChainedJobId = jobChainId
			};
			var args = context as MessageParams;
			if (args != null)
			{
				SendMessage(args.Header.CreateResponseHeader(), msg, args.Context);
				return;
			}
			SendMessage(msg);
		}

		/// <summary>
		/// The four user-mode copy messages never reply to a request; they always go out as plain
		/// messages tied together by the request id.
		/// </summary>
		public void SendUserModePull(Guid copyRequestId, string sourceName, string destinationFilePath)
		{
			var msg = new UserModePullMsgV1
			{
				RequestId = copyRequestId,
				SourceName = sourceName,
				DestinationFilePath = destinationFilePath
			};
			SendMessage(msg);
		}

		public void SendUserModePullCancel(Guid copyRequestId)
		{
			var msg = new UserModePullCancelMsgV1
			{
				RequestId = copyRequestId
			};
			SendMessage(msg);
		}
		public void SendUserModePullProceed(Guid copyRequestId, bool proceed)
		{
			var msg = new UserModePullProceedMsgV1
			{
                RequestId = copyRequestId,
				Proceed = proceed
			};
			SendMessage(msg);
		}

		public void SendUserModePush(Guid requestId, string sourceFilePath, string destinationName, string hash)
		{
			var msg = new UserModePushMsgV1
			{
				RequestId = requestId,
				SourceFilePath = sourceFilePath,
				DestinationName = destinationName,
				Hash = hash
			};
			SendMessage(msg);
		}

		/// <summary>
		/// componentId must be a valid Guid string; null throws ArgumentNullException and a
		/// malformed value throws FormatException.
		/// </summary>
		public void SoftwareStateChanged(string componentId, string componentVersion, SoftwareStates state, object context)
		{
			var msg = new SoftwareStateChangedMsgV1
			{
				ComponentId = new Guid(componentId),
				ComponentVersion = componentVersion,
				State = state
			};
			var args = context as MessageParams;
			if (args != null)
			{
				SendMessage(args.Header.CreateResponseHeader(), msg, args.Context);
				return;
			}

			SendMessage(msg);
		}
		public void SendComponentList(IEnumerable<ISoftwareComponent> installList, object context)
		{
			// Every element must be a SoftwareComponent; Cast throws InvalidCastException during
			// ToList for any other ISoftwareComponent implementation.
			var msg = new GetFullComponentsListResponseMsgV1 { Components = installList.Cast<SoftwareComponent>().ToList() };
			var args = context as MessageParams;
			if (args != null)
			{
				SendMessage(args.Header.CreateResponseHeader(), msg, args.Context);
				return;
			}

			SendMessage(msg);
		}

		/// <summary>
		/// jobId becomes ActionId and componentId becomes ComponentId, so both must parse as Guids,
		/// for example "3a1f6640-8fa6-421a-b473-e3364804b447".
		/// </summary>
		public void Progress(string jobId, string version, string componentId, int percentComplete, object context)
		{
			var msg = new SoftwareProgressMsgV1
			{
				ActionId = new Guid(jobId),
                ComponentVersion = version,
                ComponentId = new Guid(componentId),
                Percent = percentComplete
			};

			var args = context as MessageParams;
			if (args != null)
			{
				SendMessage(args.Header.CreateResponseHeader(), msg, args.Context);
				return;
			}

			SendMessage(msg);
		}

		/// <summary>
		/// Note the parameter order differs from Progress: componentId comes before version here.
		/// </summary>
		public void Error(string jobId, string componentId, string version, string errorMessage, object context)
		{
			var msg = new SoftwareActionErrorMessageV1
			{
				ActionId = new Guid(jobId),
                ComponentId = new Guid(componentId),
                ComponentVersion = version,
				ErrorMessage = errorMessage
			};
			var args = context as MessageParams;
			if (args != null)
			{
				SendMessage(args.Header.CreateResponseHeader(), msg, args.Context);
				return;
			}

			SendMessage(msg);
		}
        public void SendRunInstaller(Guid componentId, string componentVersion, string filePath, string arguments, object context)
        {
            var msg = new RunInstallationCommandMsgV1
            {
                File = filePath,
                Arguments = arguments,
                ComponentId = componentId,
                ComponentVersion = componentVersion
            };

            var args = context as MessageParams;
            if(args != null)
            {
                SendMessage(args.Header.CreateResponseHeader(), msg, args.Context);
                return;
            }

            SendMessage(msg);
        }

        /// <summary>
        /// Job data values are strings: an absent next state becomes an empty string, and the
        /// originating message is stored as JSON so the job can answer on the same header and
        /// context. Returns the queued job's action id, or null when no job is queued.
        /// </summary>
        private string ScheduleImmediateTask(SoftwareTaskTypes actionType, Guid componentId, string componentVersion, SoftwareStates? nextState = null,  MessageParams msg = null)
		{
			// Example: Install for component id X with no next state gives {componentId: "x",
			// componentVersion: version, nextSoftwareState: ""}, plus "message" when a request is
			// passed in.
			var dataMap = new Dictionary<string, object>
			{
				["componentId"] = componentId.ToString(),
				["componentVersion"] = componentVersion,
				["nextSoftwareState"] = nextState?.ToString() ?? string.Empty
			};
			if (msg != null)
				dataMap["message"] = JsonConvert.SerializeObject(msg);

            // Install queues the install job; any other task type is silently ignored and
            // no job is queued.
            switch (actionType)
            {
				// UpdateCheck, Download, Install and InstallCheck each queue their own job type
				// with zero delay and return its id; every other task type returns null and queues
				// nothing.
				case SoftwareTaskTypes.UpdateCheck:
					return Scheduler.AddJob<UpdateCheckJob>(dataMap, TimeSpan.Zero);
				case SoftwareTaskTypes.Download:
					return Scheduler.AddJob<DownloadJob>(dataMap, TimeSpan.Zero);
				case SoftwareTaskTypes.Install:
					return Scheduler.AddJob<InstallJob>(dataMap, TimeSpan.Zero);
				case SoftwareTaskTypes.InstallCheck:
					return Scheduler.AddJob<InstallCheckJob>(dataMap, TimeSpan.Zero);
				default:
					return null;
            }
		}

		protected override void ReceivedMessage(MessageParams msg)
		{
			switch (msg.MsgBase.Message)
			{
				case "beginsoftwareaction":
					var beginAction = msg.GetMessage<BeginSoftwareActionMsgV1>();
					// The whole request is passed along so the queued job can reply on the same
					// header and context.
					var actionId = ScheduleImmediateTask(beginAction.ActionType, beginAction.ComponentId, beginAction.ComponentVersion, beginAction.NextSoftwareState, msg);
					// A download or an install answers its sender with the action id that cancel uses.
					if (beginAction.ActionType == SoftwareTaskTypes.Download || beginAction.ActionType == SoftwareTaskTypes.Install)
						SendMessage(msg.Header.CreateResponseHeader(), new BeginSoftwareActionResponseMsgV1 { ComponentId = beginAction.ComponentId, ComponentVersion = beginAction.ComponentVersion, ActionId = new Guid(actionId) }, msg.Context);
					break;
				// A full component list is produced by an install-check job run for no particular
				// component (empty id and version), carrying the request so the result can be
				// answered.
				case "getfullcomponentlist":
					ScheduleImmediateTask(SoftwareTaskTypes.InstallCheck, Guid.Empty, string.Empty, null, msg);
					break;
				case "autoinstallnotificationresponse":
					DeferAutomaticSoftwareUpdate(msg);
					break;
			}

			// Every incoming message, whether handled above or not, is also raised to
			// MessageReceived subscribers after any scheduling is done.
			MessageReceived?.Invoke(this, GetJobMessageArgs(msg));
		}

		private void DeferAutomaticSoftwareUpdate(MessageParams msg)
		{
			var response = msg.GetMessage<AutoInstallNotificationResponseMsgV1>();
			
			Logger.Info("Processing automatic installation defer message: " + response.Action + " " + response.ChainedJobId);

			// The chained job id serves as both trigger name and group, so a deferred trigger can
			// be found and removed by the same id in a later response.
			var triggerKey = new TriggerKey(response.ChainedJobId, response.ChainedJobId);
			switch (response.Action)
			{
				case "onehour":
					Logger.Info("Rescheduling automatic installation.");
					// The pending chain and its trigger are cleared before the replacement is
					// scheduled under the same trigger key, which Quartz would otherwise reject as
					// a duplicate.
					Scheduler.RemoveChainedJobs(response.ChainedJobId);
					Scheduler.RemoveTrigger(triggerKey);
					
					var detail = Scheduler.GetJobDetail(_unattendedInstallSchedulerJobId);
					// If the unattended-install job is missing, the old trigger and chain have
					// already been removed, so nothing will run until the next weekly trigger.
					if (detail == null)
					{
						Logger.Warn($"Unable to reschedule job with id {_unattendedInstallSchedulerJobId}");
						break;
					}

					// One-shot trigger one hour from now in UTC; it has no repeat schedule, so it
					// fires once and the weekly triggers stay as they were.
					var newTrigger = TriggerBuilder.Create().WithDescription("Installation deferred. Installation rescheduled outside of defined schedule.")
                        .StartAt(DateTime.UtcNow.AddHours(1))
                        .ForJob(detail.Key)
						.WithIdentity(triggerKey)
						.Build();
					Scheduler.ScheduleJob(newTrigger);
					break;
				// Only the pending trigger and chain are removed; the weekly schedule stays and
				// runs the installation at its next slot. Any other action value is only logged.
				case "nexttime":
					Logger.Info("Installation deferred until next scheduled time.");
					Scheduler.RemoveTrigger(triggerKey);
					Scheduler.RemoveChainedJobs(response.ChainedJobId);
					break;
			}
		}

		protected override void OnConnected()
		{
			base.OnConnected();

			Connected?.Invoke(this, null);

			// An update check for no particular component is queued each time the connection comes
			// up, including after every reconnect below.
			ScheduleImmediateTask(SoftwareTaskTypes.UpdateCheck, Guid.Empty, string.Empty);
		}

		protected override void OnReconnected()
		{
			base.OnReconnected();

			ReConnected?.Invoke(this, null);

			ScheduleImmediateTask(SoftwareTaskTypes.UpdateCheck, Guid.Empty, string.Empty);
		}

		protected override void OnShutdown()
		{
			base.OnShutdown();
			// The scheduler is stopped after the base shutdown logic has run.
			Scheduler.Stop();
		}

		protected override void OnDisconnected()
		{
			base.OnDisconnected();
			Disconnected?.Invoke(this, null);
		}

		private void AddBackgroundCleanup()
		{
			var cleanupId = _cleanupGuid.ToString();
			var cleanupConfig = _configService.CleanupConfiguration;
			// The cleanup job uses a fixed id and whatever cleanup configuration the service holds
			// at the time Start runs.
			Scheduler.AddJob<CleanupJob>(cleanupId, cleanupConfig);
		}

		private void ConfigureAutoUpdateJob()
		{
			// Four cases: exists and auto-execute on means remove and re-add so a new start time
			// takes effect; exists and off means remove; missing and on means add; missing and off
			// leaves nothing to do.
			if (Scheduler.JobExists(_updateCheckGuid))
			{
				if (_configService.UpdateCheckConfiguration.AutoExecute)
				{
					Scheduler.RemoveJob(_updateCheckGuid);
					Scheduler.AddJob<UpdateCheckJob>(_updateCheckGuid.ToString(), _configService.UpdateCheckConfiguration);
				}
				else
				{
					Scheduler.RemoveJob(_updateCheckGuid);
				}
			}
			else
			{
				if (_configService.UpdateCheckConfiguration.AutoExecute)
					Scheduler.AddJob<UpdateCheckJob>(_updateCheckGuid.ToString(), _configService.UpdateCheckConfiguration);
			}
		}

		private void UpdateCheckConfigurationOnPropertyChanged(object sender, PropertyChangedEventArgs args)
        {
            // nameof yields only the final identifier, so these compare against "AutoExecute" and
            // "StartTime"; changes to other properties are ignored.
            if (args.PropertyName.Equals(nameof(_configService.UpdateCheckConfiguration.AutoExecute))
                || args.PropertyName.Equals(nameof(_configService.UpdateCheckConfiguration.StartTime)))
            {
                ConfigureAutoUpdateJob();
            }
        }

        private void UnattendedInstallConfigChanged(object sender, PropertyChangedEventArgs args)
        {
            // Only the auto-execute flag and the seven day slots rebuild the weekly triggers; any
            // other property change is ignored.
            if (args.PropertyName.Equals(nameof(UnattendedInstallSchedulerConfiguration.AutoExecute))
                || args.PropertyName.Equals(nameof(UnattendedInstallSchedulerConfiguration.Monday))
                || args.PropertyName.Equals(nameof(UnattendedInstallSchedulerConfiguration.Tuesday))
                || args.PropertyName.Equals(nameof(UnattendedInstallSchedulerConfiguration.Wednesday))
                || args.PropertyName.Equals(nameof(UnattendedInstallSchedulerConfiguration.Thursday))
                || args.PropertyName.Equals(nameof(UnattendedInstallSchedulerConfiguration.Friday))
                || args.PropertyName.Equals(nameof(UnattendedInstallSchedulerConfiguration.Saturday))
                || args.PropertyName.Equals(nameof(UnattendedInstallSchedulerConfiguration.Sunday)))
            {
                ConfigureUnattendedInstallSchedule();
            }
        }

        private void ConfigureUnattendedInstallSchedule()
		{
            // The job is created as durable so it stays registered while no day has a trigger.
            var jobDetail = Scheduler.JobExists(_unattendedInstallSchedulerJobId)
                ? Scheduler.GetJobDetail(_unattendedInstallSchedulerJobId)
                : Scheduler.AddDurableJob<UnattendedInstallSchedulerJob>(_unattendedInstallSchedulerJobId.ToString());

            // Setup the trigger specific per day of week. Each day has only one per week
		    var config = _configService.UnattendedInstallSchedulerConfiguration;
            // When auto-execute is off, every day receives a null time, which removes that day's
            // trigger; a day with no configured slot is cleared the same way.
            var enabled = config.AutoExecute;

            // Each day's trigger is identified by a description such as "Default - Monday", giving
            // seven separate weekly triggers on the same job.
            Scheduler.UpdateWeeklyTrigger(jobDetail, DayOfWeek.Monday, enabled ? config.Monday : null, $"Default - {DayOfWeek.Monday}");
            Scheduler.UpdateWeeklyTrigger(jobDetail, DayOfWeek.Tuesday, enabled ? config.Tuesday : null, $"Default - {DayOfWeek.Tuesday}");
            Scheduler.UpdateWeeklyTrigger(jobDetail, DayOfWeek.Wednesday, enabled ? config.Wednesday : null, $"Default - {DayOfWeek.Wednesday}");
            Scheduler.UpdateWeeklyTrigger(jobDetail, DayOfWeek.Thursday, enabled ? config.Thursday : null, $"Default - {DayOfWeek.Thursday}");
            Scheduler.UpdateWeeklyTrigger(jobDetail, DayOfWeek.Friday, enabled ? config.Friday : null, $"Default - {DayOfWeek.Friday}");
            Scheduler.UpdateWeeklyTrigger(jobDetail, DayOfWeek.Saturday, enabled ? config.Saturday : null, $"Default - {DayOfWeek.Saturday}");
            Scheduler.UpdateWeeklyTrigger(jobDetail, DayOfWeek.Sunday, enabled ? config.Sunday : null, $"Default - {DayOfWeek.Sunday}");
        }

        public void Start()
		{
			// The scheduler is started before any job is added, and the change handlers are
			// attached only after the initial configuration, so from then on each relevant edit
			// re-runs only its own configure step.
			Scheduler.Start();
			AddBackgroundCleanup();
			ConfigureAutoUpdateJob();
			ConfigureIoTAppData();

            ConfigureTestingJob();
            ConfigureOfflineControllerJob();

            ConfigureUnattendedInstallSchedule();
            _configService.UpdateCheckConfiguration.PropertyChanged += UpdateCheckConfigurationOnPropertyChanged;
			_configService.UnattendedInstallSchedulerConfiguration.PropertyChanged += UnattendedInstallConfigChanged;
		}

		public void TriggerJobs()
		{
            // Fires each registered job once right away, whatever its own schedule.
            foreach (var jobKey in Scheduler.GetJobKeys())
			{
				Scheduler.TriggerJob(jobKey);
			}

        }

        public void TriggerJobsSpecial(int command)
        {
            switch (command)
            {
                // Command 202 runs the unattended-install job immediately; 203 schedules a
                // one-shot run seven seconds from now through a manual trigger.
                case 202:
                    var jobDetail = Scheduler.GetJobDetail(_unattendedInstallSchedulerJobId);
                    Scheduler.TriggerJob(jobDetail.Key);
                    break;
                case 203:
                    ScheduleUnattendedInstallSchedulerJob(DateTimeOffset.Now.AddSeconds(7));
                    break;

                default:
					Logger.Error($"Undefined TriggerJobsSpecial Command: {command}");
                    break;
            }
        }

        private void ScheduleUnattendedInstallSchedulerJob(DateTimeOffset startTime)
        {
            // Same reuse-or-create rule as ConfigureUnattendedInstallSchedule, so a manual run
            // works even before Start has set up the weekly schedule.
            var jobDetail = !Scheduler.JobExists(_unattendedInstallSchedulerJobId)
                ? Scheduler.AddDurableJob<UnattendedInstallSchedulerJob>(_unattendedInstallSchedulerJobId.ToString())
                : Scheduler.GetJobDetail(_unattendedInstallSchedulerJobId);

            // The manual trigger is keyed by the job key with group "manualTrigger", and any
            // earlier one is removed first, so repeated calls replace rather than stack up.
            var triggerKey = new TriggerKey(jobDetail.Key.ToString(), "manualTrigger");
            Scheduler.RemoveTrigger(triggerKey);

            var trigger = TriggerBuilder.Create()
                .WithIdentity(triggerKey)
                .StartAt(startTime)
                .ForJob(jobDetail.Key)
                .Build();

			Logger.Info($"Scheduled job {jobDetail.Key} with trigger: {triggerKey.Name} {triggerKey.Group}");
            Scheduler.ScheduleJob(trigger);
        }

        private void ConfigureIoTAppData()
        {
            // Removing first lets the job be re-added under the same fixed id on each Start; it
            // gets no data and a 30-second delay.
            Scheduler.RemoveJob(_iotAppDataRegisterGuid);
            Scheduler.AddJob<IoTAppDataRegisterJob>(null, TimeSpan.FromSeconds(30), _iotAppDataRegisterGuid);
        }

        private void ConfigureOfflineControllerJob()
        {
            if (Scheduler.JobExists(_centralizedRepositoryArchiveJobId))
            {
                // An existing job is fired once and kept with its existing triggers; if reading or
                // triggering it throws, it is removed and rebuilt below.
                try
                {
                    var detail = Scheduler.GetJobDetail(_centralizedRepositoryArchiveJobId);
                    Scheduler.TriggerJob(detail.Key);
                    return;
                }
                catch
                {
                    // Something is wrong with the job, remove it and recreate it
                    Scheduler.RemoveJob(_centralizedRepositoryArchiveJobId);
                }
            }

			var jobDetail = Scheduler.AddDurableJob<CentralizedRepositoryArchiveJob>(_centralizedRepositoryArchiveJobId.ToString());

			// The trigger uses the job key string as both name and group, and any existing one is
			// removed so ScheduleJob does not hit a duplicate key.
			var triggerKey = new TriggerKey(jobDetail.Key.ToString(), jobDetail.Key.ToString());
			Scheduler.RemoveTrigger(triggerKey);

			// Quartz cron "0 0 0/1 1/1 * ? *" fires at minute 0 of every hour each day; with
			// do-nothing misfire handling, firings missed while down are skipped until the next
			// hour.
			var trigger = TriggerBuilder.Create()
				.WithIdentity(triggerKey)
				.WithSchedule(CronScheduleBuilder.CronSchedule("0 0 0/1 1/1 * ? *")
					.WithMisfireHandlingInstructionDoNothing())
				.ForJob(jobDetail.Key)
				.Build();
				
			Logger.Info($"Scheduled job {jobDetail.Key} with trigger: {triggerKey.Name} {triggerKey.Group}");
			Scheduler.ScheduleJob(trigger);
			// The job also runs once immediately rather than waiting for the next full hour.
			Scheduler.TriggerJob(jobDetail.Key);
		}

        private void ConfigureTestingJob()
        {
            // Clearing the test-event job on every Start means it never survives into a normal
            // run.
            RemoveTestingJobs();
        }

        private void RemoveTestingJobs()
        {
            Scheduler.RemoveJob<CreateTestEventJob>(CreateTestEventJob.JobID);
        }


		/// <summary>
		/// Only cancel messages supply an id (the action id to cancel), and only the user-mode pull
		/// and push responses supply a context, the decoded response; every other message type
		/// leaves both null.
		/// </summary>
		private static ReceivedMsgEventArgs GetJobMessageArgs(MessageParams msg)
        {
            Guid? id = null;
            var messageType = msg.MsgBase.Message;
            object context = null;
            switch (messageType)
            {
                case "cancelsoftwareaction":
                    var cancel = msg.GetMessage<CancelSoftwareActionMsgV1>();
                    id = cancel.ActionId;
                    break;
                case "usermodepullresponse":
                    context = msg.GetMessage<UserModePullMsgResponseV1>();
                    break;
                case "usermodepushresponse":
                    context = msg.GetMessage<UserModePushMsgResponseV1>();
                    break;
            }

            return new ReceivedMsgEventArgs(messageType, id?.ToString(), context);
        }

    }
}
