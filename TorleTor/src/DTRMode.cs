/*
 * Two DTR line modes, Idle as 0 and ConnectionStatus as 1.
 */
namespace TorleTor
{
    public enum DTRMode: int
    {
        Idle ,
        ConnectionStatus  
    }
}
