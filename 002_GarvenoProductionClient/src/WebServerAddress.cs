namespace Garveno.ProductionClient
{
    /// <summary>
    /// One server of the server list: its name, address, the last user name and a description.
    /// </summary>
    public class WebServerAddress
    {
        public string Name { get; set; }

        public string Url { get; set; }

        public string LastUserName { get; set; }

        public string Description { get; set; }
    }
}
