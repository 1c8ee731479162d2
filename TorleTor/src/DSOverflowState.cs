/*
 * Two-state overflow flag, 0 for none and 1 for detected.
 */
namespace TorleTor
{
    public enum DSOverflowState : int
    {
        NoOverflow,
        OverflowDetected
    }
}
