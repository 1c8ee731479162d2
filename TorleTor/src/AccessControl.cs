/*
 * Drives an access-control unit by sending short letter commands with fixed-width digit fields
 * over the inherited connection, then parsing fixed-width digit replies. Most commands pass the
 * reply to CheckIsValidRecord, which turns device error codes into exceptions. Reading records is
 * stateful. GetRecord fetches up to two records per "H" reply and keeps the second in
 * _secondRecord. NextRecord sends "M" only once that buffer is empty, and RecordCount tracks how
 * many remain. StartDumping runs this loop on the calling thread, raising NewRecordRecieved for
 * each record until the count reaches zero or StopDumping clears the flag.
 */
using System;
using System.Threading;

namespace TorleTor
{
	/// <summary>
	/// Summary description for AccessControl.
	/// </summary>
	public class AccessControl : Device
	{
        /// <summary>
        /// Set by StartDumping and cleared by StopDumping; DumpProc checks it only between records,
        /// so a stop takes effect after the record in progress.
        /// </summary>
        private bool _continueDumping;
        /// <summary>
        /// Second record of a two-record "H" reply, held until the next GetRecord returns it; while
        /// it is non-null, NextRecord skips sending "M".
        /// </summary>
        private AccessControlRecord _secondRecord;

		public AccessControl(Connection connection, byte address)
		{
			SetConnection(connection);
			SetProtocol(ProtocolType.RS485_AccessControl, address);

            PrepareConnection();
        }

        public AccessControl(Connection connection, ProtocolType protocol, byte address)
        {
            SetConnection(connection);
            SetProtocol(protocol, address);

            PrepareConnection();
        }

        #region Init
        /// <summary>
        /// Any exception from Connect or the one-second pause is swallowed, so construction
        /// succeeds even when Connect throws.
        /// </summary>
        private void PrepareConnection()
        {
            try
            {
                _connection.Connect();
                Thread.Sleep(1000);
            }
            catch
            {
            }
        }
        #endregion

        #region Public Properties
        /// <summary>
        /// Get the number of remaing access control records in the device
        /// </summary>
        public int RecordCount { get; set; }
        #endregion
        #region Public Events
        public event NewRecordRecievedEventHandler NewRecordRecieved;
		#endregion

        /// <summary>
        /// True only when, after NUL characters are trimmed from both ends, the string is non-empty
        /// and every character is numeric: "012\0\0" passes, while "" and "1a" fail.
        /// </summary>
        private bool IsNumber(string s)
		{
			s = s.Trim(new char [] {'\0'});
			int i = 0;
			for(int j = 0; j < s.Length; j++)
			{
                if (!char.IsNumber(s, j))
				{
					break;
				}
				i ++;
			}
			if(i == s.Length & i != 0)
			{
				return true;
			}
			return false;
		}

		public override bool IsEmpty()
		{
            StatusData statusData = GetStatus();
            return statusData.RecordCount == 0;
		}

		public int WriteKey(AccessControlKey key)
		{
			string startTime;
			string endTime;

			// Nine characters when the day-of-week value is one digit: month 3, day-of-week 2, day
			// 5 and 08:30 give "032050830". ReadKey later reads such a start and end pair back as
			// one 18-character range.
			startTime = key.DateRange.Start.Month.ToString("00") +
                ((byte)key.DayOfWeekRange.Start) +
				key.DateRange.Start.Date.Day.ToString("00") +
				key.TimeRange.Start.Hour.ToString("00") +
				key.TimeRange.Start.Minute.ToString("00");

			endTime = key.DateRange.End.Month.ToString("00") +
                ((byte)key.DayOfWeekRange.End) +
				key.DateRange.End.Date.Day.ToString("00") +
				key.TimeRange.End.Hour.ToString("00") +
				key.TimeRange.End.Minute.ToString("00");

            // The command is "A", the 8-digit ID and the two time fields. A null or empty reply
            // gives -1; otherwise the reply goes to Convert.ToInt32 without the IsNumber check
            // that WriteKey(int) makes.
            string reply = _connection.SendCommandAndGetResult("A" + key.ID.ToString("00000000") + startTime + endTime, 8);
			int no = -1;
			if(reply != null && reply != "")
			{
				no = Convert.ToInt32(reply);
			}
			return no;
		}

		public int WriteKey(int id)
		{
            // Writes the key with a fixed pair of fields, nine '0' characters then nine '?'
            // characters, so ID 42 sends "A00000042000000000?????????".
            string reply = _connection.SendCommandAndGetResult("A" + id.ToString("00000000") + "000000000?????????", 8);
			int no = -1;
			// A reply that is null, empty or not all digits gives -1 instead of reaching
			// Convert.ToInt32.
			if(reply != null && reply != "" && IsNumber(reply))
			{
				no = Convert.ToInt32(reply);
			}
			return no;
		}

		public AccessControlKey ReadKey(int keyNo)
		{
			string reply = _connection.SendCommandAndGetResult("B" + keyNo.ToString("000"), 31);
            AccessControlKey key = new AccessControlKey();
			// A single-character reply (its NUL padding aside) is an error code. CheckIsValidRecord throws for codes 1 to
			// 3, otherwise an empty key is returned.
			if(reply.Trim('\0').Length == 1)
			{
				// rs485 error or invalid key is sent
				CheckIsValidRecord(reply);
			}
			else
			{
                // Chars 0–7 hold the ID and chars 8–25 hold the two 9-character time fields in
                // WriteKey's layout.
                key.ID = Convert.ToInt32(ConvertAccessID(reply.Substring(0, 8)));
               
                key.SetDateTimeRange(reply.Substring(8, 18));
			}
            return key;
		}

		/// <summary>
		/// Any numeric reply other than 1, 2 or 3, for example "0" or "5", returns normally; a
		/// numeric reply above 32767 makes Convert.ToInt16 throw OverflowException.
		/// </summary>
		private void CheckIsValidRecord(string reply)
		{
			if(reply == null)
			{
				throw new NullResult();
			}
			reply = reply.Trim(new char[]{'\0'});
			if(!IsNumber(reply))
			{
				throw new InvalidateResult();
			}
			switch(Convert.ToInt16(reply))
			{
				case 1:
					throw new ParityError();
				case 2:
					throw new CheckSumError();
				case 3:
					throw new UnknownError();
			}
		}

		public void SetAddress(int newAddress)
		{
			// The address is sent as at least three digits, so 7 becomes "E007".
			string reply = _connection.SendCommandAndGetResult("E" + newAddress.ToString("000"), 6);
			CheckIsValidRecord(reply);
		}

		public void DeleteKey(int keyNo)
		{
			// Uses the same 3-digit key-number format as ReadKey's "B" command.
			string reply = _connection.SendCommandAndGetResult("J" + keyNo.ToString("000"), 6);
			CheckIsValidRecord(reply);
		}

        public void DeleteAllKeys()
        {
            string reply =  _connection.SendCommandAndGetResult("C", 6);
            CheckIsValidRecord(reply);
        }

        public void ChangePassword(int id, int password)
		{
			// The password is padded on the right with '?' to four characters, so 12 becomes
			// "12??" and -1 becomes "????"; passwords of more than four digits are sent unpadded.
			string pass = password.ToString();
			if(password == -1)
			{
				pass = "????";
			}
			else
			{
				for(int i = 0; i < 4 - password.ToString().Length; i++)
				{
					pass += "?";
				}
			}
			string reply = _connection.SendCommandAndGetResult("K" + id.ToString("00000000") + pass, 6);
			CheckIsValidRecord(reply);
		}

		/// <summary>
		/// Sends "M" only when no buffered second record remains, so one "M" follows each "H"
		/// fetch, after its last record has been handed out. RecordCount drops by one on every
		/// call.
		/// </summary>
		public override void NextRecord()
		{
            if (_secondRecord == null)
            {
                string reply = _connection.SendCommandAndGetResult("M", 6);
                CheckIsValidRecord(reply);
            }
            --RecordCount;
        }

        public StatusData GetStatus()
        {
            // Reply layout is three digits each for the last key number, the record count and the
            // status register, so "012005247" gives 12, 5 and 247.
            string reply = _connection.SendCommandAndGetResult("D", 14);
            StatusData data = new StatusData();

            // Error replies go to CheckIsValidRecord; if it does not throw, the StatusData is
            // returned with none of its fields set here.
            if (reply.Trim('\0').Length == 1 | !IsNumber(reply))
            {
                CheckIsValidRecord(reply);
            }
            else
            {
                data.LastKeyNo = Convert.ToInt32(reply.Substring(0, 3));
                data.RecordCount = Convert.ToInt32(reply.Substring(3, 3));
                int statusdata = Convert.ToInt32(reply.Substring(6, 3));
                data.SetStatusData(statusdata);
            }
            return data;
        }

        public void SetStatus(bool hasRelayBoard, bool hasDoorSensor, bool hasAcknowledge)
        {
            // Starts with bits 0–7 set (255) and then sets bit 8, giving 511; each feature that is
            // present clears its bit. A relay board and a door sensor without acknowledge give 511
            // - 1 - 2 = 508, sent as "I00508".
            int statusReg = Convert.ToInt32("0000011111111", 2);

            statusReg = statusReg | (1 << 8);
            if (hasRelayBoard)
            {
                statusReg = statusReg & ~(1 << 0);
            }

            if (hasDoorSensor)
            {
                statusReg = statusReg & ~(1 << 1);
            }

            if (hasAcknowledge)
            {
                statusReg = statusReg & ~(1 << 2);
            }

            string reply = _connection.SendCommandAndGetResult("I" + statusReg.ToString("00000"), 6);
            CheckIsValidRecord(reply);
        }

		public override DateTime GetDateTime()
		{
            // Reply chars 0–1 are the month and 2–3 the day; char 4 is skipped (it is where
            // SetDateTime puts the day-of-week digit). Chars 5–6 are the hour and 7–8 the minute,
            // so "031520830" gives month 3, day 15, 08:30. A null or empty reply throws
            // MemoryFullException before any parsing.
            string reply = _connection.SendCommandAndGetResult("G", 14);
			if(reply == null || reply == "")
			{
				throw new MemoryFullException();
            }

            Int16 mm = Convert.ToInt16(reply.Substring(0, 2));
            Int16 dd = Convert.ToInt16(reply.Substring(2, 2));
            Int16 hh = Convert.ToInt16(reply.Substring(5, 2));
            Int16 mn = Convert.ToInt16(reply.Substring(7, 2));

            // The year comes from the local clock and seconds are zero.
            return new DateTime(DateTime.Now.Year, mm, dd, hh, mn, 0, 0);
		}

		public override void SetDateTime(DateTime dateTime)
		{
			string mm = dateTime.Month.ToString("00");
			string dd = dateTime.Day.ToString("00");
			// dateTime.DayOfWeek is always one of the seven named days, so the -1 fallback of
			// ConvertToPersianDayOfWeek is not reached here.
			string dw = ConvertToPersianDayOfWeek(dateTime.DayOfWeek).ToString();
			string hh = dateTime.Hour.ToString("00");
			string mn = dateTime.Minute.ToString("00");
            // Sends month, day, day-of-week digit, hour and minute; the year and seconds are not
            // sent.
            string reply = _connection.SendCommandAndGetResult("F" + mm + dd + dw + hh + mn, 6);
			CheckIsValidRecord(reply);
		}

        private short ConvertToPersianDayOfWeek(System.DayOfWeek dayOfWeek)
        {
            switch (dayOfWeek)
            {
                case System.DayOfWeek.Friday:
                    return (short)DayOfWeekPersian.Friday;
                case System.DayOfWeek.Monday:
                    return (short)DayOfWeekPersian.Monday;
                case System.DayOfWeek.Saturday:
                    return (short)DayOfWeekPersian.Saturday;
                case System.DayOfWeek.Sunday:
                    return (short)DayOfWeekPersian.Sunday;
                case System.DayOfWeek.Thursday:
                    return (short)DayOfWeekPersian.Thursday;
                case System.DayOfWeek.Tuesday:
                    return (short)DayOfWeekPersian.Tuesday;
                case System.DayOfWeek.Wednesday:
                    return (short)DayOfWeekPersian.Wednesday;
            }
            return -1;
        }

        /// <summary>
        /// The reply is a 3-digit count followed by up to two 19-character records at offsets 3 and
        /// 22. A count of 2 returns the first record, sets RecordCount to 2 and buffers the second.
        /// A count of 0 returns an empty record and leaves RecordCount unchanged. A record that
        /// fails to parse comes back with its raw text in BadRecord.
        /// </summary>
        public override Record GetRecord()
		{
            AccessControlRecord ret = new AccessControlRecord();

            if (_secondRecord == null)
            {
                string reply = _connection.SendCommandAndGetResult("H", 48);

                int numRec = Convert.ToInt32(reply.Substring(0, 3));
                if (numRec > 0)
                {
                    if (!AccessControlRecord.TryParse(reply.Substring(3, 19), out ret))
                    {
                        ret = new AccessControlRecord();
                        ret.BadRecord = reply.Substring(3, 19);
                    }
                    RecordCount = numRec;
                }

                if (numRec > 1 && !AccessControlRecord.TryParse(reply.Substring(22, 19), out _secondRecord))
                {
                    _secondRecord = new AccessControlRecord();
                    _secondRecord.BadRecord = reply.Substring(22, 19);
                }
            }
            else
            {
                // Hands out the buffered record without a device round trip and clears the buffer,
                // so NextRecord sends "M" again.
                ret = _secondRecord;
                _secondRecord = null;
            }
			return ret;
		}

        /// <summary>
        /// Runs the whole dump on the calling thread before returning. The status is written back
        /// with hasAcknowledge false, keeping the relay board and door sensor flags. Returns false
        /// without dumping when the count is zero.
        /// </summary>
        public bool StartDumping()
        {
            StatusData statusData = GetStatus();
            RecordCount = statusData.RecordCount;
            SetStatus(statusData.HasRelayBoard, statusData.HasDoorSensor, false);
            _continueDumping = true;
            bool result;
            if (RecordCount > 0)
            {
                result = true;
                DumpProc();
            }
            else
            {
                result = false;
            }
            return result;
        }

        private void DumpProc()
        {
            while (RecordCount > 0 & _continueDumping)
            {
                // NextRecord runs before the event, so handlers receive the count left after this
                // record. Calling StopDumping from a handler ends the loop before the next fetch.
                AccessControlRecord accessControlRecord = (AccessControlRecord)this.GetRecord();
                if (accessControlRecord != null)
                {
                    NextRecord();
                    OnNewRecordRecieved(accessControlRecord);
                }
            }
        }

        private void OnNewRecordRecieved(AccessControlRecord accessControlRecord)
        {
            if (this.NewRecordRecieved != null)
            {
                this.NewRecordRecieved(this, accessControlRecord, RecordCount);
            }
        }

        public void StopDumping()
		{
			_continueDumping = false;
        }

        /// <summary>
        /// Sums each character's offset from '0' times its power of ten, so "00001234" gives
        /// "1234". A non-digit also counts: ':' adds 10 at its place, so "0000012:" gives "130".
        /// Any length other than 8 gives an empty string.
        /// </summary>
        public static string ConvertAccessID(string id)
        {
            long pow = 1;
            long value = 0;
            if (id.Length != 8)
            {
                return string.Empty;
            }
            for (int i = id.Length - 1; i >= 0; i--)
            {
                value = value + (((byte)id[i]) - 48) * pow;
                pow = pow * 10;
            }
            return value.ToString();
        }
	}
}
