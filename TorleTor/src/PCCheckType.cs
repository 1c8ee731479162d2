/*
 * Three modes numbered 0 to 2, so RecordAnyway is the default.
 */
namespace TorleTor
{
    public enum PCCheckType: int
    {
        RecordAnyway,
        InhibitRecording,
        SendOnline,
    }
}
