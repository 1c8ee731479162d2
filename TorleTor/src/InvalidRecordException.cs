using System;

namespace TorleTor
{
    /// <summary>
    /// Raised when an invalid record has been parsed.
    /// </summary>
    public class InvalidRecordException : Exception
	{
		public InvalidRecordException(string RawData) : base()
		{
			Data.Add("RecordRawData",RawData);
		}
	}
}
