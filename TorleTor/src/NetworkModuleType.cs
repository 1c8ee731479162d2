/*
 * Single member Tibbo has value 0, so it is also the default.
 */
namespace TorleTor
{
    public enum NetworkModuleType
    {
        Tibbo
    }
}
