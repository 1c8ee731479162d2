/*
 * Connection status values numbered 0 to 7 in declared order; several names combine two states
 * under one value.
 */
namespace TorleTor
{
    public enum DSDataConnectionStatus : int
    {
        Closed,
        SendingARPOrEstablishingPPPLink,
        BeingEstablished,
        TCPConnectionEstablishedOrBeingClosed,
        UDPConnectionEstablished,
        ResetByRemoteHost,
        LinkServerLoginFailed,
        LinkServerLoginInProgress
    }
}
