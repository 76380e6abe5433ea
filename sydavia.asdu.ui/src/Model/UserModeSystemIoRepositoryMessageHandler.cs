/*
 * Answers the service's user-mode file copies. The service (UserModeSystemIoRepository) asks the
 * tray app to pull a file from, or push one to, the network share, because the logged-on user can
 * reach the share where the service cannot. Each request runs the copy through SystemIoRepository
 * on a worker thread and reports its status, errors, the hash to confirm (pull) and the result as
 * usermodepullresponse / usermodepushresponse messages. A pull waits for the service's
 * usermodepullproceed (or usermodepullcancel) before copying.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;
using System.Threading.Tasks;
using MessageHubAgent;
using MessageHubCommon;
using sydavia.asdu.common.Interfaces;
using sydavia.asdu.contract.v1;
using sydavia.cloud.common.Enum;
using sydavia.filesystem.serviceprovider;

namespace sydavia.asdu.ui.Model
{
    public class UserModeSystemIoRepositoryMessageHandler
    {
        /// <summary>
        /// How long a pull waits for the service to answer its proceed question; the service
        /// gives up on a silent transfer after two minutes as well.
        /// </summary>
        private static readonly TimeSpan ProceedTimeout = TimeSpan.FromMinutes(2);

        private readonly ISchedulerConfigurationService _configurationService;
        private readonly Action<HubMessageBase> _send;
        private readonly ConcurrentDictionary<Guid, PullRequest> _pulls = new ConcurrentDictionary<Guid, PullRequest>();

        private class PullRequest
        {
            public readonly ManualResetEventSlim Answered = new ManualResetEventSlim(false);
            public volatile bool Proceed;
            public volatile bool Cancelled;
        }

        public UserModeSystemIoRepositoryMessageHandler(ISchedulerConfigurationService configurationService, Action<HubMessageBase> send)
        {
            _configurationService = configurationService;
            _send = send;
        }

        private SystemIoRepository Repository()
        {
            return new SystemIoRepository(_configurationService.DownloadConfiguration.DownloadSettings);
        }

        public HubMessageBase UserModePull(MessageParams mp)
        {
            var msg = mp.GetMessage<UserModePullMsgV1>();
            var request = new PullRequest();
            _pulls[msg.RequestId] = request;

            Task.Run(() =>
            {
                RepositoryOperationResult result;
                try
                {
                    result = Repository().Pull(msg.SourceName, msg.DestinationFilePath,
                        () => request.Cancelled,
                        (percent, status) => SendPull(msg.RequestId, PullResponseType.Status, r => { r.Percent = percent; r.StatusMessage = status; }),
                        (error1, error2) => SendPull(msg.RequestId, PullResponseType.Error, r => { r.Error1 = error1; r.Error2 = error2; }),
                        hash =>
                        {
                            SendPull(msg.RequestId, PullResponseType.Proceed, r => r.Hash = hash);
                            return request.Answered.Wait(ProceedTimeout) && request.Proceed && !request.Cancelled;
                        });
                }
                finally
                {
                    _pulls.TryRemove(msg.RequestId, out _);
                }

                SendPull(msg.RequestId, PullResponseType.Complete, r => r.CompleteResult = result);
            });

            return null;
        }

        public HubMessageBase UserModePullCancel(MessageParams mp)
        {
            var msg = mp.GetMessage<UserModePullCancelMsgV1>();
            if (_pulls.TryGetValue(msg.RequestId, out var request))
            {
                request.Cancelled = true;
                request.Answered.Set();
            }

            return null;
        }

        public HubMessageBase UserModePullProceed(MessageParams mp)
        {
            var msg = mp.GetMessage<UserModePullProceedMsgV1>();
            if (_pulls.TryGetValue(msg.RequestId, out var request))
            {
                request.Proceed = msg.Proceed;
                request.Answered.Set();
            }

            return null;
        }

        public HubMessageBase UserModePush(MessageParams mp)
        {
            var msg = mp.GetMessage<UserModePushMsgV1>();

            Task.Run(() =>
            {
                var result = Repository().Push(msg.SourceFilePath, msg.DestinationName, msg.Hash,
                    (percent, status) => SendPush(msg.RequestId, PushResponseType.Status, r => { r.Percent = percent; r.StatusMessage = status; }),
                    (error, exception) => SendPush(msg.RequestId, PushResponseType.Error, r => { r.Error1 = error; r.Error2 = exception?.Message; }));

                SendPush(msg.RequestId, PushResponseType.Complete, r => r.CompleteResult = result);
            });

            return null;
        }

        private void SendPull(Guid requestId, PullResponseType type, Action<UserModePullMsgResponseV1> fill)
        {
            var response = new UserModePullMsgResponseV1 { RequestId = requestId, Response = type };
            fill(response);
            _send(response);
        }

        private void SendPush(Guid requestId, PushResponseType type, Action<UserModePushMsgResponseV1> fill)
        {
            var response = new UserModePushMsgResponseV1 { RequestId = requestId, Response = type };
            fill(response);
            _send(response);
        }
    }
}
