/*
 * A Record subtype that adds no members of its own and inherits ID, DateTime and RawData.
 */
namespace TorleTor
{
    public class CardReaderRecord : Record
    {
    }
}
