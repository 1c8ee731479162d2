/*
 * Two widths, where B7 is 0 and B8 is 1, not 7 or 8.
 */
namespace TorleTor
{
    public enum BitsPerByteMode :int 
    {
        B7,
        B8,
    }
}
