/*
 * Holds a job's start time, retry count, repeat interval, repeat count and auto-run flag as
 * observable properties. Each setter raises PropertyChanged only when the value differs. Equality
 * and hashing use only the retry, interval, repeat and auto-run values, so configurations
 * differing only in start time count as equal.
 */
using System;

using System.ComponentModel;
using System.Runtime.CompilerServices;

namespace sydavia.scheduler.common
{
    public class JobConfiguration : INotifyPropertyChanged
    {
        private TimeSpan _startTime;
        private int _numberOfRetries;
        private int _repeatInterval;
        private int _repeats;
        private bool _autoExecute;

        public TimeSpan StartTime
        {
            get { return _startTime; }
            set
            {
                // Setting the current value returns early, so listeners get no event for a no-op
                // assignment.
                if (value.Equals(_startTime)) return;
                _startTime = value;
                OnPropertyChanged();
            }
        }

        public int NumberOfRetries
        {
            get { return _numberOfRetries; }
            set
            {
                if (value == _numberOfRetries) return;
                _numberOfRetries = value;
                OnPropertyChanged();
            }
        }

        public int RepeatInterval
        {
            get { return _repeatInterval; }
            set
            {
                if (value == _repeatInterval) return;
                _repeatInterval = value;
                OnPropertyChanged();
            }
        }

        public int Repeats
        {
            get { return _repeats; }
            set
            {
                if (value == _repeats) return;
                _repeats = value;
                OnPropertyChanged();
            }
        }

        public bool AutoExecute
        {
            get { return _autoExecute; }
            set
            {
                if (value == _autoExecute) return;
                _autoExecute = value;
                OnPropertyChanged();
            }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        /// <summary>
        /// CallerMemberName supplies the calling setter's name, so each property reports itself
        /// without a string literal; with no subscribers the null-conditional skips the call.
        /// </summary>
        protected virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName));
        }

        public override bool Equals(object obj)
        {
            // The exact-type check means a subclass instance never equals a plain
            // JobConfiguration, even with matching values.
            if (obj == null || GetType() != obj.GetType())
            {
                return false;
            }

            var other = (JobConfiguration)obj;
            return other.AutoExecute == AutoExecute
                && other.NumberOfRetries == NumberOfRetries
                && other.RepeatInterval == RepeatInterval
                && other.Repeats == Repeats;
        }

        public override int GetHashCode()
        {
            // Hashes the same four values Equals compares, so equal objects share a hash; XOR lets
            // equal terms cancel, e.g. retries 3 and interval 3 contribute 0.
            return AutoExecute.GetHashCode()
                ^ NumberOfRetries.GetHashCode()
                ^ RepeatInterval.GetHashCode()
                ^ Repeats.GetHashCode();

        }
    }
}
