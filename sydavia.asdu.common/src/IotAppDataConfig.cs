/*
 * Carries the ProductMatrix string deserialized from an app-data config file.
 */
namespace sydavia.asdu.common
{
    public class IotAppDataConfig
    {
        public string ProductMatrix { get; set; }
    }
}
