namespace sydavia.asdu.common.Interfaces
{
    /// <summary>
    /// Provides the primary and secondary app data configurations and registers this device with
    /// the IoT hub.
    /// </summary>
    public interface IIotConfiguration
    {
        IotAppDataConfig GetPrimaryAppDataConfig();
        IotAppDataConfig GetSecondaryAppDataConfig();
        /// <summary>
        /// Registration needs the app data configuration to be available first.
        /// </summary>
        void RegisterWithIot();
        /// <summary>
        /// archive primary app data config, i.e. After unable to find iotCoreAppDataConfig on IoT
        /// </summary>
        void ArchiveAppDataConfig();
        /// <summary>
        /// reload the app data configuration, i.e. After unable to find iotCoreAppDataConfig on IoT
        /// </summary>
        void ReloadAppDataConfig();
    }
}
