/*
 * Reads a record through the MMC base and returns it either as a parsed GPSRecord or as that
 * record's text form.
 */
namespace TorleTor
{
    /// <summary>
    ///     کلاسی واسط با تاکید بر کارت حافظه استاندارد همراه GPS
    /// </summary>
    public class GPSMMC : MMC
    {
        #region Overrides of MMC

        /// <summary>
        /// When the raw record does not parse as a GPSRecord, this returns an empty string instead
        /// of null.
        /// </summary>
        public override string GetRecord()
        {
            var record = GetGPSRecord();

            if (record != null)
            {
                return record.ToString();
            }
            return string.Empty;
        }

        #endregion

        #region Methods

        public GPSRecord GetGPSRecord()
        {
            var s = base.GetRecord();

            GPSRecord record;
            // A failed parse gives null instead of throwing.
            if (GPSRecord.TryParse(s, out record))
            {
                return record;
            }
            return null;
        }

        #endregion
    }
}
