/*
 * Two date kinds, where Solar is 0 and Christ is 1.
 */
namespace TorleTor
{
    public enum DateType
    {
        Solar,
        Christ
    }
}
