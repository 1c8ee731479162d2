/*
 * Image format codes 48 to 50, plus Unknown as 0, the default.
 */
namespace TorleTor
{
    public enum ImageFormat
    {
        Gray = 48, Binary = 49, Gray4Bit = 50, Unknown = 0
    }
}
