/*
 * Unattended-install times per weekday, from the AutoInstall section of config.ini.
 */
using System;
using sydavia.scheduler.common;

namespace sydavia.asdu.common
{
    /// <summary>
    /// Time of day of the unattended install on each weekday; null leaves that day out. The
    /// properties are named after DayOfWeek, because the configuration service finds them by name.
    /// </summary>
    public class UnattendedInstallSchedulerConfiguration : JobConfiguration
    {
        private TimeSpan? _monday;
        private TimeSpan? _tuesday;
        private TimeSpan? _wednesday;
        private TimeSpan? _thursday;
        private TimeSpan? _friday;
        private TimeSpan? _saturday;
        private TimeSpan? _sunday;

        public TimeSpan? Monday
        {
            get => _monday;
            set
            {
                if (value == _monday) return;
                _monday = value;
                OnPropertyChanged();
            }
        }

        public TimeSpan? Tuesday
        {
            get => _tuesday;
            set
            {
                if (value == _tuesday) return;
                _tuesday = value;
                OnPropertyChanged();
            }
        }

        public TimeSpan? Wednesday
        {
            get => _wednesday;
            set
            {
                if (value == _wednesday) return;
                _wednesday = value;
                OnPropertyChanged();
            }
        }

        public TimeSpan? Thursday
        {
            get => _thursday;
            set
            {
                if (value == _thursday) return;
                _thursday = value;
                OnPropertyChanged();
            }
        }

        public TimeSpan? Friday
        {
            get => _friday;
            set
            {
                if (value == _friday) return;
                _friday = value;
                OnPropertyChanged();
            }
        }

        public TimeSpan? Saturday
        {
            get => _saturday;
            set
            {
                if (value == _saturday) return;
                _saturday = value;
                OnPropertyChanged();
            }
        }

        public TimeSpan? Sunday
        {
            get => _sunday;
            set
            {
                if (value == _sunday) return;
                _sunday = value;
                OnPropertyChanged();
            }
        }
    }
}
