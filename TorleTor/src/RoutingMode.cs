/*
 * Routing roles numbered 0 to 2, so Server comes first and is the default.
 */
namespace TorleTor
{
    public enum RoutingMode:int 
    {
        Server,
        ServerClient,
        Client
    }
}
