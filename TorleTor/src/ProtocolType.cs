/*
 * Protocol codes are set explicitly from 0 to 5, so RS232 is the default.
 */
namespace TorleTor
{
    public enum ProtocolType : int 
    {
        RS232 = 0,
        RS485 = 1,
        RS485_AccessControl = 2,
        Suprema = 3,
        Bio = 4,
        RS485_GPS = 5,
    }
}
