/*
 * Enroll modes have explicit codes 48 to 50 and 65 to 66, so the default 0 is unnamed.
 */
namespace TorleTor
{
    public enum SensorEnrollMode : int
    {
        OneTime = 48,
        TwoTime = 49,
        TwoTimeWith2Request = 50,
        TwoTemplates = 65,
        TwoTemplatesWith2Request = 66
    }
}
