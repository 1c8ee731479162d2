/*
 * Duplex modes numbered 0 to 2, so FullDuplex is the default.
 */
namespace TorleTor
{
    public enum SerialInterfaceMode :int 
    {
        FullDuplex, 
        HalfDuplex, 
        Automatic 
    }
}
