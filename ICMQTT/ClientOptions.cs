namespace ICMQTT
{
    /// <summary>
    /// Broker connection of an ICClient; uid and pwd are sent only when given.
    /// </summary>
    public class ClientOptions
    {
        public string clientId { get; set; }
        public string IP { get; set; }
        public int port { get; set; }
        public string uid { get; set; }
        public string pwd { get; set; }
    }
}
