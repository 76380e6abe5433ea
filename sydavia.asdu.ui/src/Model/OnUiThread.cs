/*
 * Runs actions on the dispatcher of the thread that created the instance. An action runs directly
 * when the caller is already on that thread; otherwise it is queued with BeginInvoke and Run
 * returns without waiting.
 */
using System;
using System.Windows.Threading;

namespace sydavia.asdu.ui.Model
{
    public class OnUiThread : IOnUiThread
    {
        private readonly Dispatcher _dispatcher;

        public OnUiThread()
        {
            _dispatcher = Dispatcher.CurrentDispatcher;
        }

        public void Run(Action action)
        {
            if (_dispatcher.CheckAccess())
            {
                action();
            }
            else
            {
                _dispatcher.BeginInvoke(action);
            }
        }
    }
}
