/*
 * Three states, None through CardsOnly, numbered 0 to 2 in declared order.
 */
namespace TorleTor
{
    public enum ClockGetIoImagesState :int 
    {
        None,
        All,
        CardsOnly
    }
}
