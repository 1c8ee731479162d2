namespace TorleTor
{
    /// <summary>
    /// ID35 is 0, ID6H is 1, ID8 is 2 by declaration order.
    /// </summary>
    public enum ClockIdFormat:int 
    {
        ID35,//Id 3+5
        ID6H,//Id 6+Hexadecimal
        ID8//Id 8
    }
}
