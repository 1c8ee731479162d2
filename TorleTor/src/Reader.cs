/*
 * Declares Reader as a Hardware subtype that adds no members.
 */
using System.IO.Ports;
using System.Net.Sockets;

namespace TorleTor
{
    public class Reader: Hardware
    {
    }

}
