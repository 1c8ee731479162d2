/*
 * An entry identified by ID and timestamp; the raw source line is kept alongside but takes no part
 * in equality or hashing.
 */
namespace TorleTor
{
    using System;
    public class Record
    {
        private long _id;
        private DateTime _dateTime;
        /// <summary>
        /// خط خام رکورد
        /// </summary>
        public string RawData { get; set; }
        public long ID
        {
            get { return _id; }
            set { _id = value; }
        }
        public DateTime DateTime
        {
            get { return _dateTime; }
            set { _dateTime = value; }
        }
        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj)) return false;
            if (ReferenceEquals(this, obj)) return true;
            // Because the type must match exactly, subclass instances such as CardReaderRecord are
            // never equal through this overload, while Equals(Record) compares them by ID and
            // DateTime.
            if (obj.GetType() != typeof (Record)) return false;
            return Equals((Record) obj);
        }
        public bool Equals(Record other)
        {
            if (ReferenceEquals(null, other)) return false;
            if (ReferenceEquals(this, other)) return true;
            return other._id == _id && other._dateTime.Equals(_dateTime);
        }
        public override int GetHashCode()
        {
            unchecked
            {
                // Unchecked lets the product wrap instead of throwing. Equal records hash alike
                // because both this method and Equals use only ID and DateTime.
                return (_id.GetHashCode()*397) ^ _dateTime.GetHashCode();
            }
        }
    }
}
