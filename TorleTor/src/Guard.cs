/*
 * Device subtype with no members of its own.
 */
namespace TorleTor
{
    public class Guard : Device
    {
    }
}
