/*
 * Exception that hands the caller the array of records it was created with.
 */
using System;

namespace TorleTor
{
    public class MoreThanOneRecordException  : Exception
    {

        public Record[] records;
        public MoreThanOneRecordException(Record[] records)
        {
            this.records = records;
        }
    }

}
