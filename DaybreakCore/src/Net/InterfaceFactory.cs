/*
 * Creates UDP servers, returning a new UDPServer for each name.
 */
namespace Daybreak.Core.Net {

    public class InterfaceFactory {

        public static IServerUDP CreateUDP(string Name) {
            return new Daybreak.Core.Net.UDPServer(Name);
        }
    }
}
