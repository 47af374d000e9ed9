/*
 * Static MQTT connection settings shared across the process, plus a grouped MQTTConfig for one
 * connection. The static constructor creates HMI_Rubber_MQTT_Config, so its first read returns an
 * instance holding default values (false, null strings, port 0) rather than null.
 */
namespace ControllerLib.Business.Component
{
    public class MQTTSetting
    {
        public static MQTTConfig HMI_Rubber_MQTT_Config { get; set; }
        public static string IP { get; set; }
        public static int port { get; set; }
        public static string pwd { get; set; }
        public static string uid { get; set; }
        public static string SubTopic { get; set; }
        public static string format { get; set; }

        static MQTTSetting()
        {
            HMI_Rubber_MQTT_Config = new MQTTConfig();
        }
    }

    public class MQTTConfig
    {
        public bool IsUse { get; set; }
        public string Path { get; set; }
        public string IP { get; set; }
        public int port { get; set; }
        public string pwd { get; set; }
        public string uid { get; set; }
        public string SubTopic { get; set; }
        public string format { get; set; }
    }
}
