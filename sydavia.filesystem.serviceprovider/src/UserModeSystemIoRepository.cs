/*
 * Runs pulls and pushes by messaging a scheduler agent and blocking until the agent reports
 * completion. Each call tags its request with a new GUID, subscribes a local handler to the
 * agent's MessageReceived event, and sends the request. The handler ignores replies for other
 * requests, forwards status and error replies to the caller, and on Complete stores the result and
 * releases a ManualResetEvent. The calling thread waits on that event through the shared Wait
 * helper, and the handler is always unsubscribed in finally.
 */
using System;
using System.Threading;
using sydavia.asdu.common.Interfaces;
using sydavia.asdu.contract.v1;
using sydavia.cloud.common;
using sydavia.cloud.common.Enum;
using sydavia.scheduler.common;

namespace sydavia.filesystem.serviceprovider
{
    public class UserModeSystemIoRepository : IPullRepository, IPushRepository
    {
        private readonly IASDUSchedulerAgent _agent;

        public UserModeSystemIoRepository(IASDUSchedulerAgent agent)
        {
            _agent = agent;
        }

        public RepositoryOperationResult Pull(string sourceName, string destinationFilePath, Func<bool> isCancellationRequested,
            Action<int, string> onStatus, Action<string, string> onError, Func<string, bool> proceedWithTransfer)
        {
            var status = RepositoryOperationResult.Error;
            var requestId = Guid.NewGuid();
            var resetEvent = new ManualResetEvent(false);
            var lastResponse = default(DateTime);
            try
            {
                _agent.MessageReceived += MessageReceived;
                _agent.SendUserModePull(requestId, sourceName, destinationFilePath);
                // The result reads the status captured by the handler; if the wait gives up, the
                // call returns Error.
                return Wait(resetEvent, ref lastResponse) ? status : RepositoryOperationResult.Error;
            }
            finally
            {
                _agent.MessageReceived -= MessageReceived;                
            }

            void MessageReceived(object sender, ReceivedMsgEventArgs args)
            {
                // Several calls may share one agent, so only replies of this type carrying this
                // call's request id are handled.
                if (!(args.Context is UserModePullMsgResponseV1 msg) || msg.RequestId != requestId)
                    return;

                lastResponse = DateTime.Now;
                switch (msg.Response)
                {
                    case PullResponseType.Status:
                        onStatus?.Invoke(msg.Percent, msg.StatusMessage);
                        break;
                    case PullResponseType.Error:
                        onError?.Invoke(msg.Error1, msg.Error2);
                        break;
                    case PullResponseType.Complete:
                        status = msg.CompleteResult;
                        resetEvent.Set();
                        break;
                    case PullResponseType.Proceed:
                        // If no decision callback was given, the transfer goes ahead.
                        bool proceed = proceedWithTransfer?.Invoke(msg.Hash) ?? true;
                        _agent.SendUserModePullProceed(requestId, proceed);
                        break;
                }

                // Cancellation is polled only when a matching reply arrives. If the caller has
                // asked to stop, the agent is told to cancel and the wait is released with
                // Cancelled.
                if (!(isCancellationRequested?.Invoke() ?? false))
                    return;

                _agent.SendUserModePullCancel(requestId);
                status = RepositoryOperationResult.Cancelled;
                resetEvent.Set();
            }
        }

        public int Priority { get; set; }

        public RepositoryOperationResult Push(string sourceFilePath, string destinationName, string hash, Action<int, string> onStatus, Action<string, Exception> onError)
        {
            var status = RepositoryOperationResult.Error;
            var requestId = Guid.NewGuid();
            var resetEvent = new ManualResetEvent(false);
            var lastResponse = default(DateTime);
            try
            {
                _agent.MessageReceived += MessageReceived;
                _agent.SendUserModePush(requestId, sourceFilePath, destinationName, hash);

                return Wait(resetEvent, ref lastResponse) ? status : RepositoryOperationResult.Error;
            }
            finally
            {
                _agent.MessageReceived -= MessageReceived;
            }

            void MessageReceived(object sender, ReceivedMsgEventArgs args)
            {
                if (!(args.Context is UserModePushMsgResponseV1 msg) || msg.RequestId != requestId)
                    return;

                lastResponse = DateTime.Now;
                switch (msg.Response)
                {
                    case PushResponseType.Status:
                        onStatus?.Invoke(msg.Percent, msg.StatusMessage);
                        break;
                    case PushResponseType.Error:
                        // The agent sends error text only, so the second part is wrapped in a new
                        // Exception to fit the callback signature.
                        onError?.Invoke(msg.Error1, new Exception(msg.Error2));
                        break;
                    case PushResponseType.Complete:
                        status = msg.CompleteResult;
                        resetEvent.Set();
                        break;
                }
            }
        }

        /// <summary>
        /// Waits in 30-second slices and stops early without a signal in two cases. It stops if no
        /// matching reply arrived in the first slice, or if the last reply is more than two minutes
        /// old. With replies stopping right after one, the checks at roughly 30, 60, 90 and 120
        /// seconds pass, and the call gives up on the first check past 120 seconds.
        /// </summary>
        private static bool Wait(WaitHandle resetEvent, ref DateTime lastResponse)
        {
            bool signaled;
            while (!(signaled = resetEvent.WaitOne((int)TimeSpan.FromSeconds(30).TotalMilliseconds)))
            {
                if (lastResponse == default(DateTime))
                    break;
                if (DateTime.Now.Subtract(lastResponse).TotalMinutes > 2)
                    break;
            }

            return signaled;
        }
    }
}
