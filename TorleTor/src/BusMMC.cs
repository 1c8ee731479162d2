/*
 * Turns MMC's raw record string into a BusMMCRecord. GetBusRecord returns null when
 * BusMMCRecord.TryParse fails, and the GetRecord override renders a parsed record with ToString or
 * returns an empty string.
 */
namespace TorleTor
{
    /// <summary>
    /// Summary description for BusMMC.
    /// </summary>
    public class BusMMC : MMC
    {
        public override string GetRecord()
        {
            BusMMCRecord record = GetBusRecord();
            return record == null ? string.Empty : record.ToString();
        }
        public BusMMCRecord GetBusRecord()
        {
            string result = base.GetRecord();
            BusMMCRecord record;
            if (BusMMCRecord.TryParse(result, out record))
            {
                return record;
            }
            return null;
        }
    }
}
