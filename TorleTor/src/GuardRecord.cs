/*
 * Declares a Record subtype with no members of its own.
 */
namespace TorleTor
{
    public class GuardRecord : Record
    {
    }




}
