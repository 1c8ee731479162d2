/*
 * Store of PC check records kept under one lock. AddRecords appends a batch, and GetRecords
 * removes and returns the records for one TRT address.
 */
using System;
using System.Collections.Generic;

namespace TorleTor
{
    /// <summary>
    /// List of PC Checks Record 
    /// </summary>
    public class PCCheckRecords
    {
        #region Fields

        private List<PCCheckRecord> _records = new List<PCCheckRecord>();
        private Object _recordsLock = new Object();
        #endregion

        /// <summary>
        /// An excludeTRTAddress of 0 keeps every record; any other value drops the records from
        /// that address.
        /// </summary>
        public void AddRecords(List<PCCheckRecord> records, int excludeTRTAddress)
        {
            lock (_recordsLock)
            {
                for (int index = 0; index < records.Count; index++)
                {
                    if (excludeTRTAddress == 0 || (excludeTRTAddress != 0 && records[index].TRTAddress != excludeTRTAddress))
                    {
                        _records.Add(records[index]);
                    }
                }
            }
        }

        public List<PCCheckRecord> GetRecords(int trtAddress)
        {
            var eventsLog = new List<PCCheckRecord>();

            lock (_recordsLock)
            {
                // Walks backwards so RemoveAt never shifts an unvisited entry; as a result, the
                // returned list is in reverse order of insertion.
                for (int index = _records.Count - 1; index >= 0; index--)
                {
                    if (_records[index].TRTAddress == trtAddress)
                    {
                        eventsLog.Add(_records[index]);
                        _records.RemoveAt(index);
                    }
                }
            }

            return eventsLog;
        }
    }
}
