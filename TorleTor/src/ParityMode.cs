/*
 * Parity settings numbered 0 to 4 in declared order, with Off as 0.
 */
namespace TorleTor
{
    public enum ParityMode : int
    {
       Off,
       Even,
       Odd,
       Mark,
       Space
    }
}
