/*
 * Values follow declaration order, not rate: B1200 is 0 and B150 is 8.
 */
namespace TorleTor
{
    public enum BaudrateMode : int
    {
        B1200,
        B2400,
        B4800,
        B9600,
        B19200,
        B38400,
        B57600,
        B115200,
        B150,
        B300,
        B600,
        B28800,
    }
}
