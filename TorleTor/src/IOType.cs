/*
 * Exit is 0, so a default IOType is Exit, not None.
 */
namespace TorleTor
{
    public enum IOType
    {
        Exit,
        Enter,
        None
    }
}
