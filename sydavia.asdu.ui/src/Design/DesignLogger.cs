/*
 * Implements ILogger with four methods that take a message and do nothing with it, so nothing is
 * ever logged.
 */
using MessageHubCommon;

namespace sydavia.asdu.ui.Design
{
    public class DesignLogger : ILogger
    {
        public void Debug(string msg)
        {
        }

        public void Info(string msg)
        {
        }

        public void Warn(string msg)
        {
        }

        public void Error(string msg)
        {
        }
    }
}
