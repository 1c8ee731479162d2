/*
 * Callback signature passing the sending Device, one AccessControlRecord and an int recordCount.
 */
namespace TorleTor
{
    public delegate void NewRecordRecievedEventHandler(Device sender, AccessControlRecord record, int recordCount);
}
