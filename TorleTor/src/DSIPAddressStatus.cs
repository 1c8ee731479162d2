/*
 * How an IP address was set, with 0 meaning not yet obtained.
 */
namespace TorleTor
{
    public enum DSIPAddressStatus :int
    {
        NotObtainedYet ,
        ObtainedViaDHCP ,
        FixedSetManually
    }
}
