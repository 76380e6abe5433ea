/*
 * Hides running an action on the UI thread behind a single method.
 */
using System;


namespace sydavia.asdu.ui.Model
{
    public interface IOnUiThread
    {
        void Run(Action action);
    }
}
