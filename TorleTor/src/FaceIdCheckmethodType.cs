/*
 * Bit flags that combine, for example Card | Face = 3, with None as 0.
 */
using System;

namespace TorleTor
{
    [Flags]
    public enum FaceIdCheckmethodType : int
    {
        None = 0x00,
        Card = 0x01,
        Face = 0x02,
        Photo = 0x04
    }
}
