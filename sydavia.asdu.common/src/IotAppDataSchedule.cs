/*
 * Schedule message written once as camel-case JSON; MessageType is fixed.
 */
namespace sydavia.asdu.common
{
    public class IotAppDataSchedule
    {
        public string ProductId { get; set; }

        public string Schedule { get; set; }

        public string MessageType { get; } = "iot_2.iotApplicationConfig_1";
    }
}
