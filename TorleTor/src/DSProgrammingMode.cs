/*
 * Programming channel modes numbered 0 to 3, with 0 meaning none.
 */
namespace TorleTor
{
    public enum DSProgrammingMode : int
    {
        None ,
        Serial,
        OutOfBandUDP,
        InbandTCPOrCommandPhaseTCP,
    }
}
