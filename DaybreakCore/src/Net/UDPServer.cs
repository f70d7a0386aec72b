namespace Daybreak.Core.Net
{
    public interface IServerUDP
    {
    }

    /// <summary>
    /// A UDP server known by its name; InterfaceFactory hands it out as an IServerUDP.
    /// </summary>
    public class UDPServer : IServerUDP
    {
        public UDPServer(string name)
        {
            Name = name;
        }

        public string Name;
    }
}
