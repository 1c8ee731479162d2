/*
 * An exception that carries the offending raw record text in Data under "RecordRawData".
 */
using System;

namespace TorleTor
{
    public class InvalidDataInRecordException : Exception
    {
        public InvalidDataInRecordException(string RawData)
        {
            Data.Add("RecordRawData", RawData);
        }
    }
}
