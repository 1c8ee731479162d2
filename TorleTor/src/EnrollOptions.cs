/*
 * Enroll option codes run 1 to 4, so the default 0 is unnamed.
 */
namespace TorleTor
{
    public enum EnrollOptions
    {
        Add_New = 0x01,
        Auto_ID = 0x02,
        Continue = 0x03,
        Check_ID = 0x04
    }
}
