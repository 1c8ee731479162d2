/*
 * UDP is 0 and TCP is 1, so the default selects UDP.
 */
namespace TorleTor
{
    public enum TransportProtocolMode : int 
    {
        UDP, 
        TCP
    }
}
