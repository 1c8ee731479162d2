/*
 * Declares a card reader type that adds no members to Reader.
 */
using TorleTor.Properties;

namespace TorleTor
{
    public class CardReader : Reader
    {
       
    }
}
