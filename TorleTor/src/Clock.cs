namespace TorleTor
{
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Text;
    using System.Threading;
    using System.Windows.Forms;

    /// <summary>
    /// Adds record reading, configuration, bulk uploads and fingerprint-module handling on top of
    /// Device, which supplies the connection, protocol, date type and base connection test.
    /// </summary>
    public class Clock : Device
    {
        /// <summary>
        /// Number of consecutive unparsable replies for the same record that GetRecord tolerates
        /// before it skips that record with NextRecord.
        /// </summary>
        private const int MaxBadRecordRetryCount = 3;
        /// <summary>
        /// Baud rate that the fingerprint sensor is moved to when the PC takes it over;
        /// FindBaudRate also tries it second.
        /// </summary>
        private const int SensorModeBaudrate = 57600;
        /// <summary>
        /// Baud rate that the sensor is returned to on disconnect, and the first rate FindBaudRate
        /// tries.
        /// </summary>
        private const int ClockModeBaudrate = 9600;
        /// <summary>
        /// Age in milliseconds (30 seconds) after which the cached clock date and time is read
        /// again before parsing records.
        /// </summary>
        private const int MustReadDateTimeTickCount = 30000;

        /// <summary>
        /// Largest payload of one image block: 4 header bytes plus 506 payload bytes put the
        /// checksum at byte 510 of a 512-byte block; a block with a smaller payload is the last
        /// one.
        /// </summary>
        private const int MaxImagePacketSize = 506;
        /// <summary>
        /// True while the fingerprint module is switched to the PC; set only after the clock
        /// acknowledges a switch in SwitchFPMBetweenMainboardAndPC.
        /// </summary>
        private bool _pcToFpm;
        /// <summary>
        /// Clock date and time from the last GetDateTime, passed to the record parsers as their
        /// reference date.
        /// </summary>
        private DateTime _lastReadDateTime;
        private bool _isDateTimeRead;
        /// <summary>
        /// Environment.TickCount taken at the last GetDateTime, compared by MustReadDateTime to
        /// decide when the cached date is stale.
        /// </summary>
        private int _lastReadDateTimeTickCount;
        /// <summary>
        /// Counts consecutive parse failures in GetRecord; reset on a parsed record and whenever a
        /// bad record is skipped.
        /// </summary>
        private int _badRecordRetryCount;
        /// <summary>
        /// Connection baud rate saved before the firmware-below-2.7 sensor path changes rates;
        /// nonzero means TestConnection must restore it first.
        /// </summary>
        private int _connectionBaudRate;
        /// <summary>
        /// Firmware version parsed during sensor connection; 0 when it could not be read, which
        /// sends callers down the below-2.7 paths.
        /// </summary>
        private float _firmwareVer;
        /// <summary>
        /// Result of the last ConnectToSensor, reused by DisconnectFromSensor as its tryToConnect
        /// argument.
        /// </summary>
        private bool _isSensorConnected;
        /// <summary>
        /// Whether the clock answered the "ACM?" query with YES; GetRecordImage returns false
        /// without sending anything while this is false.
        /// </summary>
        private bool _clockHasCaptureImageCapability;
        /// <summary>
        /// Selects which records GetRecord also fetches an image for: All, or CardsOnly for records
        /// without a fingerprint.
        /// </summary>
        private ClockGetIoImagesState _getRecordIoImagesState;

        public bool PcToFPM
        {
            get { return _pcToFpm; }
            set { _pcToFpm = value; }
        }

        /// <summary>
        /// Fingerprint sensor sharing this clock's connection; only the four-argument constructor
        /// creates it, and with it null every sensor connect or disconnect call returns false.
        /// </summary>
        public Sensor Sensor { get; set; }

        /// <summary>
        /// When true, the firmware-below-2.7 sensor path also sets the sensor's own baud rate to
        /// the target rate.
        /// </summary>
        public bool ClockSensor265AutoBaudRate { get; set; }

        /// <summary>
        /// Handlers are stored locally and also forwarded to the Sensor present at the moment of
        /// subscribing; a Sensor assigned later does not receive handlers added earlier.
        /// </summary>
        public event ProgressChangedEventHandler ProgressChanged
        {
            add
            {
                this._progressChanged += value;
                if ((this.Sensor != null))
                {
                    this.Sensor.ProgressChanged += value;
                }
            }
            remove
            {
                this._progressChanged -= value;
                if ((this.Sensor != null))
                {
                    this.Sensor.ProgressChanged -= value;
                }
            }
        }

        /// <summary>
        /// Backing event that the ProgressChanged accessors add handlers to and remove them from.
        /// </summary>
        protected event ProgressChangedEventHandler _progressChanged;

        /// <summary>
        /// Builds a clock with no connection, protocol or sensor; they must be supplied through the
        /// base setters before any command is sent.
        /// </summary>
        public Clock()
        {
        }

        /// <summary>
        /// Binds the connection only; no protocol or sensor is set here.
        /// </summary>
        public Clock(Connection connection)
        {
            this.SetConnection(connection);
            Logger.Log("Debug", TraceEventType.Information, 1, ("Create clock instance with this properties in Clock class constructor: " + Environment.NewLine));
        }

        /// <summary>
        /// Binds connection and protocol (with trtNumber as the protocol address) and creates a
        /// Sensor on the same connection with its own protocol type.
        /// </summary>
        public Clock(Connection connection, ProtocolType protocol, int trtNumber, ProtocolType sensorProtocolType)
        {
            this.SetConnection(connection);
            this.SetProtocol(protocol, trtNumber);
            this.Sensor = new Sensor(connection, sensorProtocolType);
            Logger.Log("Debug", TraceEventType.Information, 1, (("Create clock by sensor instance with this properties in " +
                "Clock class constructor: " + Environment.NewLine + "sensorProtocolType: " + sensorProtocolType)));
        }

        /// <summary>
        /// Yields records until the clock reports it is empty, advancing with NextRecord after each
        /// one; an exception from GetRecord leaves the current record in place and ends the
        /// enumeration.
        /// </summary>
        public IEnumerator<Record> GetEnumerator()
        {
            while (!this.IsEmpty())
            {
                yield return this.GetRecord();
                this.NextRecord();
            }
        }

        /// <summary>
        /// Sends "A" and returns true when the stripped reply is exactly "1"; an empty or unframed
        /// reply throws InvalidRecordException instead of being read as "not empty".
        /// </summary>
        public override bool IsEmpty()
        {
            int minPacketSize;
            // RS232 replies are read as at least 1 character, other protocols as at least 6, since
            // they carry framing around the data.
            if (this.Protocol is RS232)
            {
                minPacketSize = 1;
            }
            else
            {
                minPacketSize = 6;
            }
            string res = _connection.SendCommandAndGetResult("A", minPacketSize);
            // Raw reply is kept in LastReadData so GetPCCheck can later parse any PC-check data
            // that arrived mixed with it.
            _connection.LastReadData += res;
            res = Protocol.GetPacketData(res);
            if (string.IsNullOrEmpty(res))
            {
                throw (new InvalidRecordException(""));
            }
            return (res == "1");
        }

        /// <summary>
        /// Returns true when 30 000 ms or more have passed since the last GetDateTime; equal tick
        /// counts give false.
        /// </summary>
        private bool MustReadDateTime()
        {
            bool mustRead = false;
            int tickCount = Environment.TickCount;
            if ((tickCount > this._lastReadDateTimeTickCount))
            {
                if (((tickCount - this._lastReadDateTimeTickCount) >= MustReadDateTimeTickCount))
                {
                    mustRead = true;
                }
            }
            else if ((tickCount < this._lastReadDateTimeTickCount))
            {
                // Handles TickCount wrapping past int.MaxValue: with the last read at int.MaxValue
                // - 10000 and now int.MinValue + 20000, the unchecked difference is 30001, so a
                // read is due.
                if (unchecked(tickCount - this._lastReadDateTimeTickCount) >= MustReadDateTimeTickCount)
                {
                    mustRead = true;
                }
            }
            return mustRead;
        }

        /// <summary>
        /// Sends "I" to move the clock to its next record; the reply is read to the protocol's
        /// minimum size and otherwise ignored.
        /// </summary>
        public override void NextRecord()
        {
            int minPacketSize;
            if (this.Protocol is RS232)
            {
                minPacketSize = 1;
            }
            else
            {
                minPacketSize = 6;
            }
            this._connection.SendCommandAndGetResult("I", minPacketSize);
        }

        /// <summary>
        /// Reads the current record with "C" and parses it; images are attached only when
        /// GetRecordIoImagesState asks for them, and parse failures are counted so a record that
        /// keeps failing is skipped after three tries.
        /// </summary>
        public override Record GetRecord()
        {
            // The parser needs a reference date, so the clock date is fetched on first use and
            // again whenever it is 30 seconds old.
            if ((!this._isDateTimeRead || this.MustReadDateTime()))
            {
                this.GetDateTime();
            }
            // Reply is read up to a carriage return and also appended to LastReadData for
            // GetPCCheck.
            string resData = this._connection.SendCommandAndGetResult("C", "\r");
            this._connection.LastReadData += resData;
            ClockRecord record;
            try
            {
                // ImageData and ReadPointer are reset after parsing so a record without an image
                // carries null and -1.
                record = ClockRecord.Parse(resData, this._lastReadDateTime, this.DateType, false);
                record.ImageData = null;
                record.ReadPointer = -1;
                int readPointer;
                // Fetches an image for every record under All, and only for records whose
                // FingerPrint is false under CardsOnly.
                if (((this.GetRecordIoImagesState == ClockGetIoImagesState.All) || ((this.GetRecordIoImagesState == ClockGetIoImagesState.CardsOnly) && !record.FingerPrint)))
                {
                    // The capability query runs once; CheckClockCaptureImageCapability sets the
                    // flag true again if it got no conclusive answer.
                    if (_mustCheckClockHasCaptureImageCapability)
                    {
                        _mustCheckClockHasCaptureImageCapability = false;
                        CheckClockCaptureImageCapability();
                    }

                    record.ImageData = new MemoryStream();
                    try
                    {
                        // The image address is derived from the clock's read pointer; a pointer of
                        // -1 makes GetRecordImage throw, which lands in the catch below.
                        readPointer = this.GetReadPointer();
                        if (!this.GetRecordImage(readPointer, record.ImageData))
                        {
                            record.ImageData.Close();
                            record.ImageData = null;
                        }
                    }
                    catch (Exception)
                    {
                        // Any failure while fetching the image is swallowed and only drops the
                        // image, so a record is still returned without one.
                        if (record.ImageData != null)
                        {
                            record.ImageData.Close();
                            record.ImageData = null;
                        }
                    }

                }
                // A successfully parsed record ends the run of failures for this position.
                this._badRecordRetryCount = 0;

                Logger.Log("Debug", TraceEventType.Information, 1, "Get Record in Clock class GetRecord method: " + Environment.NewLine + "AbsenceType: " + record.AbsenceType + Environment.NewLine + "DateTime: " + record.DateTime + Environment.NewLine + "FingerPrint: " + record.FingerPrint + Environment.NewLine + "ID: " + record.ID + Environment.NewLine + "IOType: " + record.IOType + Environment.NewLine + "IsLeaveOfAbsence: " + record.IsLeaveOfAbsence + Environment.NewLine + "IsMission: " + record.IsMission + Environment.NewLine);
            }
            catch (InvalidDataInRecordException)
            {
                // Third consecutive failure example: the counter reaches 3, NextRecord sends "I"
                // to skip the record, the counter returns to 0, and the exception is still
                // rethrown to the caller.
                this._badRecordRetryCount++;
                if (this._badRecordRetryCount >= MaxBadRecordRetryCount)
                {
                    this.NextRecord();
                    this._badRecordRetryCount = 0;
                }
                // The exception always propagates; skipping only changes which record the next
                // GetRecord call sees.
                throw;

            }
            catch (InvalidRecordException)
            {
                this._badRecordRetryCount++;
                if (this._badRecordRetryCount >= MaxBadRecordRetryCount)
                {
                    this.NextRecord();
                    this._badRecordRetryCount = 0;
                }
                throw;

            }
            catch (Exception exception)
            {
                // Other failures are logged and rethrown without touching the bad-record counter.
                record = null;

                Logger.Log("Error", TraceEventType.Information, 1, ("Exception generated in Clock class, GetRecord method :" + Environment.NewLine +
                exception.Message));
                throw;
            }
            return record;
        }

        /// <summary>
        /// Reads count records starting at startAddress with "U" commands without moving the normal
        /// read pointer; replies that fail to parse are returned raw in badRecords instead of
        /// stopping the loop.
        /// </summary>
        public List<ClockRecord> Dump(int startAddress, int count, out List<string> badRecords)
        {
            List<ClockRecord> records = new List<ClockRecord>();
            badRecords = new List<string>();
            // Date is read first because every record in the loop is parsed against it.
            this.GetDateTime();
            bool success = false;
            // "AUR=" is sent up to RetryCount times until a reply contains "OK"; with no such
            // reply, or a RetryCount of 0, HardwareException is thrown before any record is read.
            for (int counter = 0; counter < this._connection.RetryCount; counter++)
            {
                string res = this._connection.SendCommandAndGetResult("AUR=" + startAddress, "\r");
                if (res.IndexOf("OK") >= 0)
                {
                    success = true;
                    break;
                }
            }
            if (!success)
            {
                throw (new HardwareException("Error in Setting User Read Pointer"));
            }
            // Flag is cleared here and checked after every record, so a cancel requested during an
            // earlier call does not stop this one.
            _operationCanceled = false;
            for (int i = 0; i < count; i++)
            {
                string resData = this._connection.SendCommandAndGetResult("U", "\r");
                try
                {
                    ClockRecord record = ClockRecord.Parse(resData, this._lastReadDateTime, this.DateType, false);
                    records.Add(record);
                }
                catch (Exception)
                {
                    // Keeps the unparsed reply text for the caller; the loop goes on to the next
                    // record.
                    badRecords.Add(resData);
                }
                // Processes pending window messages between records so the UI stays responsive and
                // a handler that sets the cancel flag can stop the loop.
                Application.DoEvents();
                if (_operationCanceled == true)
                    break;
            }
            return records;
        }

        /// <summary>
        /// Turns "HH:MM" into "HHMM" by dropping the separator, e.g. "07:30" gives "0730"; an empty
        /// string or any length other than 5 gives "FFFF".
        /// </summary>
        private static string FormatTime(string time)
        {
            string res;
            if ((time == string.Empty) || (time.Length != 5))
            {
                res = "FFFF";
            }
            else
            {
                res = (time.Substring(0, 2) + time.Substring(3, 2));
            }

            return res;
        }

        /// <summary>
        /// Overlays two bytes and a ushort in the same memory, so on a little-endian machine
        /// Int16Value equals HighByte * 256 + LowByte, e.g. low 0xFA and high 0x01 give 506.
        /// </summary>
        [StructLayout(LayoutKind.Explicit)]
        internal struct ByteArray
        {
            [FieldOffset(0)]
            public byte LowByte;
            [FieldOffset(1)]
            public byte HighByte;
            [FieldOffset(0)]
            public ushort Int16Value;
            /// <summary>
            /// Int16Value is written last and overwrites both bytes, so the highByte and lowByte
            /// arguments have no lasting effect.
            /// </summary>
            public ByteArray(byte highByte, byte lowByte, ushort int16Value)
            {
                this.HighByte = highByte;
                this.LowByte = lowByte;
                this.Int16Value = int16Value;
            }
        }

        #region PCCheck

        /// <summary>
        /// Collects PC-check records: drains pending input with short timeouts, prepends
        /// LastReadData captured by earlier commands, parses it, and merges the result with records
        /// already stored on the connection for this clock's address.
        /// </summary>
        public PCCheckRecord[] GetPCCheck()
        {
            List<PCCheckRecord> res = null;
            int preReadTimeOut = this._connection.ReadTimeout;
            int preWaitBeforeRead = this._connection.WaitBeforeRead;
            // Short timeout and no initial wait make the read return promptly with whatever is
            // buffered instead of waiting for a full reply.
            this._connection.ReadTimeout = 100;
            this._connection.WaitBeforeRead = 0;
            // LastReadData comes first so data captured during IsEmpty, GetRecord or GetDateTime
            // keeps its order ahead of newer input.
            string resData = (this._connection.LastReadData + this._connection.GetResultWithoutDecoding());
            // Cleared so the same data is not parsed again on the next call; the original timeouts
            // are put back right after.
            this._connection.LastReadData = string.Empty;
            this._connection.ReadTimeout = preReadTimeOut;
            this._connection.WaitBeforeRead = preWaitBeforeRead;


            // The date is checked after draining, so a GetDateTime reply lands in LastReadData and
            // is examined by the next call rather than this one.
            if ((!this._isDateTimeRead || this.MustReadDateTime()))
            {
                this.GetDateTime();
            }
            if (!string.IsNullOrEmpty(resData))
            {
                try
                {
                    res = PCCheckRecord.Parse(this.TRTAdress, resData, this._lastReadDateTime, this.DateType);
                    Logger.Log("Debug", TraceEventType.Information, 1, ("cards recieved in GetPCCheck function :" + res.Count));
                }
                catch (Exception ex)
                {
                    // Parse errors are only logged; res stays null and the method still returns
                    // the stored records.
                    Logger.Log("Error", TraceEventType.Information, 1, ("Exception generated in Clock class, GetPCCheck method :" + Environment.NewLine +
                    ex.Message));
                }
            }
            List<PCCheckRecord> recordList;
            // The connection's PCCheckRecords store holds records for several addresses;
            // GetRecords returns those for this clock's address, and without a store the list
            // starts empty.
            if ((this._connection.PCCheckRecords != null))
            {
                recordList = this._connection.PCCheckRecords.GetRecords(this.TRTAdress);
            }
            else
            {
                recordList = new List<PCCheckRecord>();
            }
            if ((res != null))
            {
                for (int i = 0; (i < res.Count); i++)
                {
                    // Only parsed records whose TRTAddress matches this clock are returned; all
                    // parsed records are still handed to the store below.
                    if ((res[i].TRTAddress == this.TRTAdress))
                    {
                        recordList.Add(res[i]);
                    }
                }
                if ((this._connection.PCCheckRecords != null))
                {
                    // AddRecords receives every parsed record with this clock's address, letting
                    // the store keep records meant for other addresses on the same connection.
                    this._connection.PCCheckRecords.AddRecords(res, this.TRTAdress);
                }
            }
            return recordList.ToArray();

        }

        /// <summary>
        /// Answers a PC-check request: the two message lines are converted, padded to 32 characters
        /// and their halves swapped before being prefixed with an accept, reserve or deny command;
        /// the clock must reply "G".
        /// </summary>
        protected bool SetPcCheck(bool isOk, string message1, string message2, bool isReserve, byte reserveCode)
        {
            message1 = PCCheckFunctions.ReadyMessage(message1);
            message2 = PCCheckFunctions.ReadyMessage(message2);
            string res = (message1 + message2);
            res = PCCheckFunctions.WinToIran(res);
            res = res.PadRight(32, ' ');
            // Swaps halves: a 32-character text ABCD…(first 16) + WXYZ…(last 16) becomes the last
            // 16 followed by the first 16; if the text exceeds 32 characters, the characters
            // between the first and last 16 are dropped.
            res = (res.Substring((res.Length - 16), 16) + res.Substring(0, 16));
            res = PCCheckFunctions.HighLow(res, false);
            // Over RS232 only the single letter "O" or "D" is sent, so the messages and reserve
            // code are not transmitted.
            if (this.Protocol is RS232)
            {
                return this._connection.SendCommandAndCheckResult((isOk ? "O" : "D"), "G");
            }
            if (isOk)
            {
                if (isReserve)
                {
                    // The reserve code is sent as one raw character, not as digits.
                    res = ("OR" + ((char)reserveCode) + res);
                }
                else
                {
                    res = ("OM" + res);
                }
            }
            else
            {
                res = ("DM" + res);
            }
            return this._connection.SendCommandAndCheckResult(res, "G");
        }

        /// <summary>
        /// Plain accept or deny with no reserve code.
        /// </summary>
        public bool SetPCCheck(bool isOK, string message1, string message2)
        {
            return this.SetPcCheck(isOK, message1, message2, false, 0);
        }
        #endregion

        /// <summary>
        /// Uploads the alarm times, on/off switch and duration for one weekday; each command must
        /// be acknowledged with "OK", and the first failure returns false with the earlier commands
        /// already applied.
        /// </summary>
        public bool SendAlarms(bool enableAlarms, Alarms alarms)
        {
            // Day numbers 1 to 7 are accepted; 0 or anything above 7 throws before any command is
            // sent.
            if (((alarms.DayOfWeek == 0) || (alarms.DayOfWeek > 7)))
            {
                throw (new Briraria_OutOfRangeException("Day of week must be in range of 1-7"));
            }
            // "ALAR" puts the clock into alarm-receive mode; nothing is sent if it is not
            // acknowledged.
            if (!this._connection.SendCommandAndCheckResult("ALAR", "OK"))
            {
                return false;
            }
            Logger.Log("Debug", TraceEventType.Information, 1, "Successfully transport clock to 'recieved alarms mode' in SendAlarms method,Clock class");

            string value;
            if (enableAlarms)
            {
                // Pads the caller's Times list in place to 8 entries; empty entries become "FFFF"
                // through FormatTime.
                while (alarms.Times.Count < 8)
                {
                    alarms.Times.Add("");
                }
                for (int time = 1; (time <= 8); time++)
                {
                    value = FormatTime(alarms.Times[(time - 1)]);
                    // Command per slot, e.g. day 3, slot 1, time "07:30" gives "AT31=0730".
                    value = ("AT" + alarms.DayOfWeek.ToString() + time.ToString() + '=' + value);
                    if (!this._connection.SendCommandAndCheckResult(value, "OK"))
                    {
                        return false;
                    }
                    Logger.Log("Debug", TraceEventType.Information, 1, "Successfully send AlarmTime in SendAlarms method,Clock class");
                }
            }
            // "AD<day>=*" enables the day's alarms and "AD<day>=-" disables them; when disabled,
            // no times are sent.
            value = ("AD" + alarms.DayOfWeek.ToString()) + '=';
            if (enableAlarms)
            {
                value = (value + '*');
            }
            else
            {
                value = (value + '-');
            }
            if (!this._connection.SendCommandAndCheckResult(value, "OK"))
            {
                return false;
            }
            Logger.Log("Debug", TraceEventType.Information, 1, "Successfully send DayOfWeek in SendAlarms method,Clock class");

            // Duration is sent as two digits, e.g. 5 becomes "AL=05".
            value = ("AL=" + alarms.Duration.ToString("00"));
            if (!this._connection.SendCommandAndCheckResult(value, "OK"))
            {
                return false;
            }
            Logger.Log("Debug", TraceEventType.Information, 1, "Successfully send Duration in SendAlarms method,Clock class");

            // "AWAL" is sent last, after all alarm values have been accepted.
            value = "AWAL";
            if (!this._connection.SendCommandAndCheckResult(value, "OK"))
            {
                return false;
            }

            Logger.Log("Debug", TraceEventType.Information, 1, "Successfully finished sending alarms in SendAlarms method,Clock class");
            return true;
        }
        /// <summary>
        /// Uploads eight time ranges in one "AR=" command after "ARCS" switches the clock to
        /// range-receive mode; the caller's list is padded in place, and only its first 8 entries
        /// are sent.
        /// </summary>
        public bool SendEnableReaderRanges(List<TimeRangeString> enableReaderRanges)
        {
            if (!this._connection.SendCommandAndCheckResult("ARCS", "OK"))
            {
                return false;
            }
            Logger.Log("Debug", TraceEventType.Information, 1, "Successfully transport clock to 'recieved EnableReaderRanges mode' in SendEnableReaderRanges method,Clock class");
            // One empty range instance is added repeatedly; its empty times format as "FFFFFFFF".
            var maxTimeRangeString = new TimeRangeString(string.Empty, string.Empty);
            while (enableReaderRanges.Count < 8)
            {
                enableReaderRanges.Add(maxTimeRangeString);
            }
            string value = "AR=";
            // Ranges are joined with '-', e.g. 08:00–12:00 followed by seven empty ranges gives
            // "AR=08001200-FFFFFFFF-…-FFFFFFFF".
            for (int range = 1; (range <= 8); range++)
            {
                if ((range > 1))
                {
                    value = (value + '-');
                }
                value = (value + (FormatTime(enableReaderRanges[(range - 1)].BeginTime) + FormatTime(enableReaderRanges[(range - 1)].EndTime)));
            }
            if (!this._connection.SendCommandAndCheckResult(value, "OK"))
            {
                return false;
            }

            Logger.Log("Debug", TraceEventType.Information, 1, "Successfully finished sending EnableReaderRanges in SendEnableReaderRanges method,Clock class");
            return true;
        }
        /// <summary>
        /// Same scheme as SendEnableReaderRanges but with four ranges, "AIOS" to enter the mode and
        /// an "AS=" command.
        /// </summary>
        public bool SendInOutRanges(List<TimeRangeString> inOutRanges)
        {
            if (!this._connection.SendCommandAndCheckResult("AIOS", "OK"))
            {
                return false;
            }
            Logger.Log("Debug", TraceEventType.Information, 1, "Successfully transport clock to 'recieved InOutRanges mode' in SendInOutRanges method,Clock class");
            while (inOutRanges.Count < 4)
            {
                inOutRanges.Add(new TimeRangeString(string.Empty, string.Empty));
            }
            string value = "AS=";
            for (int range = 1; (range <= 4); range++)
            {
                if ((range > 1))
                {
                    value = (value + '-');
                }
                value = (value + (FormatTime(inOutRanges[(range - 1)].BeginTime) + FormatTime(inOutRanges[(range - 1)].EndTime)));
            }
            if (!this._connection.SendCommandAndCheckResult(value, "OK"))
            {
                return false;
            }

            Logger.Log("Debug", TraceEventType.Information, 1, "Successfully finished sending InOutRanges in SendInOutRanges method,Clock class");
            return true;
        }
        /// <summary>
        /// Sends a message shown for one card: after "AMSG", the card number and a 96-character
        /// converted message are sent with a one-byte XOR checksum and ';', then the clock must
        /// answer "N", and after the 0x1A character "F".
        /// </summary>
        public bool SendSpecialMessage(string cardNo, string message)
        {
            if (!this._connection.SendCommandAndCheckResult("AMSG", "OK"))
            {
                return false;
            }
            Logger.Log("Debug", TraceEventType.Information, 1, "Successfully transport clock to 'recieved SpecialMessage mode' in SendSpecialMessage method,Clock class");
            // Card numbers are left-padded with zeros to 8 characters; longer numbers are not
            // shortened.
            cardNo = cardNo.PadLeft(8, '0');
            string res = ("" + cardNo);
            // Message is converted, trimmed, right-aligned in 96 characters and its halves
            // swapped: the last 48 characters come first, then the first 48.
            message = PCCheckFunctions.WinToIran(message.Trim()).Trim().PadLeft(96, ' ');
            message = (message.Substring((message.Length - 48), 48) + message.Substring(0, 48));
            string msg = (cardNo + message);
            byte xorValue = 0;
            char[] msgChar = msg.ToCharArray();
            // The first 8 characters are XORed as four hex byte pairs, e.g. card "00001234"
            // contributes 0x00 ^ 0x00 ^ 0x12 ^ 0x34 = 0x26; a non-hex card character makes Convert
            // throw.
            for (int i = 0; (i < msg.Length); i++)
            {
                if (i < 8)
                {
                    if ((msgChar[i] != '\n') && (msgChar[i] != '\r') && ((i % 2) == 1))
                    {
                        xorValue = (byte)(xorValue ^ Convert.ToInt32((msgChar[i - 1].ToString() + msgChar[i].ToString()), 16));
                    }
                }
                else
                {
                    // Each message character adds its character code truncated to a byte.
                    xorValue = (byte)(xorValue ^ msgChar[i]);
                }
            }
            // HighLow is applied after the checksum, so the checksum covers the message before
            // this transformation.
            message = PCCheckFunctions.HighLow(message, true);
            res = (res + message);
            // The checksum is written in hex without padding (10 gives "a"), and ToUpper applies
            // to the whole command, message included.
            res = (res + xorValue.ToString("x") + ';').ToUpper();
            if (!this._connection.SendCommandWithoutEncoding(res))
            {
                return false;
            }

            // "N" acknowledges the message data; any other reply stops before the 0x1A character
            // is sent.
            if (this._connection.GetResult("N") != "N")
            {
                return false;
            }
            Logger.Log("Debug", TraceEventType.Information, 1, "Successfully finished sending SpecialMessage in SendSpecialMessage method,Clock class");

            // The 0x1A character ends the upload; its send result is not checked, only the "F"
            // reply.
            this._connection.SendCommandWithoutEncoding("\x1a");
            if (this._connection.GetResult("F") != "F")
            {
                return false;
            }

            Logger.Log("Debug", TraceEventType.Information, 1, "Successfully finished sending SpecialMessage in SendSpecialMessage method,Clock class");
            return true;
        }
        /// <summary>
        /// One command, "AEML", acknowledged with "OK".
        /// </summary>
        public bool ClearAllSpecialMessages()
        {
            if (!this._connection.SendCommandAndCheckResult("AEML", "OK"))
            {
                return false;
            }

            Logger.Log("Debug", TraceEventType.Information, 1, "Successfully clear all SpecialMessages in ClearAllSpecialMessages method,Clock class");
            return true;
        }

        /// <summary>
        /// Sends one chunk of card entries with a two-digit XOR checksum and ';', retrying up to
        /// RetryCount times; a reply is accepted when it is non-empty, has no 'R' and contains 'N'
        /// or 'F'.
        /// </summary>
        private bool SendValidCardsBuffer(StringBuilder buffer)
        {
            bool result = false;
            for (int counter = 1; counter <= this._connection.RetryCount; counter++)
            {
                byte xor = 0;
                int i;
                for (i = 0; (i < buffer.Length); i++)
                {
                    // XORs hex byte pairs ending at odd positions, skipping pairs that end in a
                    // line break; e.g. "00001234\n\r" gives 0x12 ^ 0x34 = 0x26 and is sent as
                    // "00001234\n\r26;".
                    if (((buffer[i] != '\n') && (buffer[i] != '\r')) && ((i % 2) == 1))
                    {
                        xor = (byte)(xor ^ Convert.ToByte(Convert.ToInt32(buffer[i - 1] + buffer[i].ToString(), 16)));
                    }
                }
                if (this._connection.SendCommandWithoutEncoding(buffer + String.Format("{0:X2}", xor).ToUpper() + ";"))
                {
                    string strRes;
                    // Reads a reply of at least one character.
                    strRes = this._connection.GetResult(1);
                    if (!string.IsNullOrEmpty(strRes) && (strRes.IndexOf('R') <= -1))
                    {
                        if (((strRes.IndexOf('N') > -1) || (strRes.IndexOf('F') > -1)))
                        {
                            result = true;
                            break;
                        }
                    }
                }
            }
            if (result)
            {
                Logger.Log("Debug", TraceEventType.Information, 1, "Successfully send valid cards buffer in SendValidCards method,Clock class");
            }
            else
            {
                Logger.Log("Debug", TraceEventType.Information, 1, "send valid cards buffer Completed With Error");

            }
            return result;
        }

        /// <summary>
        /// Uploads the list of valid card numbers after "ALST": entries are padded to 8 characters,
        /// joined with "\n\r", sent in chunks through SendValidCardsBuffer, and the upload is
        /// closed with the 0x1A character.
        /// </summary>
        public virtual bool SendValidCards(List<string> validList)
        {
            // Appends the end marker to the caller's list itself, so calling twice with the same
            // list sends two markers.
            validList.Add("EEEEEEEE");
            if (!this._connection.SendCommandAndCheckResult("ALST", "OK"))
            {
                return false;
            }
            Logger.Log("Debug", TraceEventType.Information, 1, "Successfully transport clock to 'recieving valid cards' in SendValidCards method,Clock class");
            StringBuilder buffer = new StringBuilder(256);
            int j = 0;
            for (int i = 0; (i < validList.Count); i++)
            {
                string current = validList[i].PadLeft(8, '0');
                // j counts card characters only, not the two line-break characters; with
                // 8-character entries it reaches 256 on the 32nd card of a chunk, so the buffer
                // sent holds 31 entries and that card starts the next one.
                j += current.Length;
                if (j >= 256)
                {
                    int posNewAdded = 0;
                    // Only entries longer than 8 characters can push j past 256; the part up to
                    // 256 goes into this chunk without a line break and the rest opens the next
                    // chunk.
                    if (j > 256)
                    {
                        posNewAdded = (current.Length - (j - 256));
                        buffer.Append(current.Substring(0, posNewAdded));
                    }
                    if (!this.SendValidCardsBuffer(buffer))
                    {
                        return false;
                    }
                    buffer.Length = 0;
                    if (posNewAdded > 0)
                    {
                        buffer.Append((current.Substring(posNewAdded) + "\n\r"));
                        j = (current.Length - posNewAdded);
                    }
                    else
                    {
                        buffer.Append((current + "\n\r"));
                        j = current.Length;
                    }
                }
                else if ((i == (validList.Count - 1)))
                {
                    // The last entry is appended and sent immediately; if it was instead the entry
                    // that reached 256, it stays in the buffer and is sent by the check after the
                    // loop.
                    buffer.Append((current + "\n\r"));
                    if (!this.SendValidCardsBuffer(buffer))
                    {
                        return false;
                    }
                    buffer.Length = 0;
                    j = 0;
                }
                else
                {
                    buffer.Append((current + "\n\r"));
                }
            }

            // Sends a chunk left over when the final entry started a new buffer.
            if (buffer.Length > 0 && !this.SendValidCardsBuffer(buffer))
            {
                return false;
            }
            // Only the send of the 0x1A character is checked; no reply is read.
            if (!this._connection.SendCommandWithoutEncoding("\x1a"))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Switches the fingerprint module to the PC ("V") or back to the mainboard, records the
        /// new side in _pcToFpm only when the clock replies "G", and always waits 500 ms before
        /// returning.
        /// </summary>
        public bool SwitchFPMBetweenMainboardAndPC(bool toPC)
        {
            bool result = false;
            if (toPC)
            {
                if (_connection.SendCommandAndCheckResult("V", "G"))
                {
                    _pcToFpm = true;
                    result = true;
                }
            }
            else if (this.Protocol is RS485)
            {
                // For RS485 a single "WREL" command is enough.
                if (this._connection.SendCommandAndCheckResult("WREL", "G"))
                {
                    this._pcToFpm = false;
                    result = true;
                }
            }
            else
            {
                // For other protocols "G" and "WREL" are sent without reading replies, then after
                // 200 ms "W" must be answered with "G".
                this._connection.SendCommand("G");
                this._connection.SendCommand("WREL");
                System.Threading.Thread.Sleep(200);
                if (this._connection.SendCommandAndCheckResult("W", "G"))
                {
                    this._pcToFpm = false;
                    result = true;
                }

            }
            // Pause lets the module settle before the next command.
            System.Threading.Thread.Sleep(500);

            if (result)
            {
                if (toPC)
                    Logger.Log("Debug", TraceEventType.Information, 1, "Successfully switch FPM to PC mode in SwitchFPMBetweenMainboardAndPC method,Clock class");
                else
                    Logger.Log("Debug", TraceEventType.Information, 1, "Successfully switch FPM to Mainboard mode in SwitchFPMBetweenMainboardAndPC " +
                        "method,Clock class");
            }
            else
            {
                if (toPC)
                    Logger.Log("Debug", TraceEventType.Information, 1, "Switch FPM to PC mode failed in SwitchFPMBetweenMainboardAndPC method,Clock class");
                else
                    Logger.Log("Debug", TraceEventType.Information, 1, "Switch FPM to Mainboard mode failed in SwitchFPMBetweenMainboardAndPC method,Clock " +
                        "class");
            }
            return result;
        }

        /// <summary>
        /// Tests the clock link, first restoring a baud rate saved by the below-2.7 sensor path; if
        /// the test fails for a reason other than an invalid baud rate, it pulls the fingerprint
        /// module back to the mainboard and tests once more.
        /// </summary>
        public override bool TestConnection(bool connectModemConnection, bool disconnectModemConnection)
        {
            // Restores the connection baud rate saved before the sensor was reconfigured, and
            // clears the saved value so it is used once.
            if (this._connectionBaudRate != 0)
            {
                this._connection.BaudRate = this._connectionBaudRate;
                this._connectionBaudRate = 0;
            }
            bool invalidBaudRate;
            bool result = this.TestConnection(connectModemConnection, disconnectModemConnection, out invalidBaudRate);

            // A failed switch returns false; exceptions from the switch or the second test give
            // false.
            if (((!result && !invalidBaudRate)))
            {
                try
                {
                    if (this.SwitchFPMBetweenMainboardAndPC(false))
                        result = base.TestConnection(connectModemConnection, disconnectModemConnection);
                    else
                        return false;
                }
                catch (Exception)
                {
                    result = false;
                }
            }
            return result;
        }

        /// <summary>
        /// Tries each baud rate in turn and returns the first one at which the clock responds, or
        /// 0; an invalid-baud-rate result ends the search at once with 0.
        /// </summary>
        public int FindBaudRate()
        {
            // Order is clock rate, sensor rate, then 19200, 2400 and 4800.
            int[] baudRates = new int[] { ClockModeBaudrate, SensorModeBaudrate, 19200, 2400, 4800 };
            for (int idx = 0; (idx < baudRates.Length); idx++)
            {
                this._connection.BaudRate = baudRates[idx];
                int retry = 0;
                bool invalidBaudRate;
                bool result = this.TestConnection(false, false, out invalidBaudRate);
                if (result)
                {
                    return baudRates[idx];
                }
                if (invalidBaudRate)
                {
                    return 0;
                }
                // When the plain test fails, the module is pulled back to the mainboard and an "A"
                // query is tried; a call without an exception, whatever its answer, accepts this
                // rate, and RetryCount exceptions move on to the next rate.
                while (true)
                {
                    int newBaudRate;
                    try
                    {
                        this.SwitchFPMBetweenMainboardAndPC(false);
                        this.IsEmpty();
                        newBaudRate = baudRates[idx];
                    }
                    catch
                    {
                        retry++;
                        if (retry == this._connection.RetryCount)
                        {
                            break;
                        }
                        continue;
                    }
                    return newBaudRate;
                }

            }
            return 0;


        }
        /// <summary>
        /// Reads the clock date and time with "E" (reply of at least 18 characters), stores the raw
        /// reply in LastReadData, caches the result for record parsing and sets DateType from the
        /// year range.
        /// </summary>
        public override DateTime GetDateTime()
        {
            string resData = this._connection.SendCommandAndGetResult("E", 18);
            this._connection.LastReadData += resData;
            // The reply is checked as an RS485 packet from index 3, and the data used runs from
            // index 3 without the last two characters; a reply failing the check throws
            // InvalidRecordException.
            if (resData.StartsWith("") && RS485.IsValidPacket(resData.Substring(3, (resData.Length - 4))))
            {
                resData = resData.Substring(3, (resData.Length - 5));
            }
            else
            {
                resData = string.Empty;
            }
            if (string.IsNullOrEmpty(resData))
            {
                throw (new InvalidRecordException(resData));
            }
            // Data layout: year 4 digits, month 2, day 2, day of week 1, hour 2, minute 2; the
            // day-of-week digit is read but not used.
            int year = Convert.ToInt16(resData.Substring(0, 4));
            int month = Convert.ToInt16(resData.Substring(4, 2));
            int day = Convert.ToInt16(resData.Substring(6, 2));
            int dayOfWeek = Convert.ToInt16(resData.Substring(8, 1));
            int hour = Convert.ToInt16(resData.Substring(9, 2));
            int minute = Convert.ToInt16(resData.Substring(11, 2));
            DateTime res;
            // Years 71 to 1499 are Persian calendar years and below 1300 get 1300 added, e.g. a
            // year field of 99 becomes 1399; other years are Gregorian.
            if (((year < 1500) && (year > 70)))
            {
                if ((year < 1300))
                {
                    year += 1300;
                }
                PersianCalendar persianCalendar = new PersianCalendar();
                res = persianCalendar.ToDateTime(year, month, day, hour, minute, 0, 0);
                this.DateType = TorleTor.DateType.Solar;
            }
            else
            {
                res = new DateTime(year, month, day, hour, minute, 0, 0);
                this.DateType = TorleTor.DateType.Christ;
            }
            // Cache and tick count together drive MustReadDateTime; WaitForClockToBeReady also
            // refreshes them as a side effect.
            this._lastReadDateTime = res;
            this._isDateTimeRead = true;
            this._lastReadDateTimeTickCount = Environment.TickCount;
            return res;
        }

        /// <summary>
        /// Requires the clock to answer "G" with "!", then sends "T" + yyyyMMdd + weekday digit +
        /// HHmm and expects a reply containing 'G'; either failure throws HardwareException.
        /// </summary>
        public override void SetDateTime(DateTime dateTime)
        {
            if (!this._connection.SendCommandAndCheckResult("G", "!"))
            {
                throw (new HardwareException("Clock is not ready"));
            }
            // Weekday digit is DayOfWeek + 1, so Sunday is 1 and Saturday is 7; e.g. a Monday at
            // 14:05 ends the command with "21405".
            string res = this._connection.SendCommandAndGetResult(("T" + dateTime.ToString("yyyyMMdd") + (((int)dateTime.DayOfWeek) + 1) + dateTime.ToString("HHmm")), "G");
            if (res.IndexOf('G') == -1)
            {
                throw (new HardwareException("Set date and time failed"));
            }
        }

        /// <summary>
        /// Returns the protocol-stripped reply to "AFV?"; ConnectDisconnectSensor parses it from
        /// its fourth character on.
        /// </summary>
        public string GetFirmwareVersion()
        {
            string res = this._connection.SendCommandAndGetResult("AFV?", "\r");
            return this.Protocol.GetPacketData(res);
        }

        /// <summary>
        /// Returns the reply to "X" without framing: when its first character has code 1,
        /// characters from index 3 are kept minus the last two, otherwise only the last character
        /// is dropped.
        /// </summary>
        public string GetModel()
        {
            string res = this._connection.SendCommandAndGetResult("X", "\r");
            if (!string.IsNullOrEmpty(res))
            {
                if (res[0] == 1)
                {
                    res = res.Substring(3, (res.Length - 5));
                }
                else
                {
                    res = res.Substring(0, (res.Length - 1));
                }
            }
            return res;
        }

        /// <summary>
        /// Returns 8 characters of the "ACFG?" reply, from index 3 when the first character has
        /// code 1, otherwise from index 0; an empty reply is returned unchanged.
        /// </summary>
        public override string GetSerial()
        {
            string res = this._connection.SendCommandAndGetResult("ACFG?", "\r");
            if (!string.IsNullOrEmpty(res))
            {
                if (res[0] == 1)
                {
                    res = res.Substring(3, 8);
                }
                else
                {
                    res = res.Substring(0, 8);
                }
            }

            return res;
        }

        /// <summary>
        /// Sends a read-parameter command, waits for a carriage return and returns the
        /// protocol-stripped data, which the getters compare with fixed words.
        /// </summary>
        private string ReadParameter(string parameter)
        {
            string res = this._connection.SendCommandAndGetResult(parameter, "\r");
            return this.Protocol.GetPacketData(res);
        }

        /// <summary>
        /// Same exchange as ReadParameter, used for commands whose reply is an acknowledgement such
        /// as "BAUD OK".
        /// </summary>
        private string WriteParameter(string parameter)
        {
            string res = this._connection.SendCommandAndGetResult(parameter, "\r");
            return this.Protocol.GetPacketData(res);
        }

        /// <summary>
        /// Returns 0 when the reply does not parse as an integer, so 0 also stands for a failed
        /// read.
        /// </summary>
        private int ReadIntParameter(string parameter)
        {
            int result = 0;
            string res = this.ReadParameter(parameter);
            int.TryParse(res, out result);
            return result;
        }

        public int GetBaudRate()
        {
            return this.ReadIntParameter("RBDR");
        }

        /// <summary>
        /// Rounds the requested rate up to the next supported one and writes it with "WBDR";
        /// returns true only when the clock answers "BAUD OK".
        /// </summary>
        public bool SetBaudRate(int baudrate)
        {
            bool result = false;
            string newBaudRate = "0";
            // Rounding example: 10000 becomes 19200 and is sent as "192"; any rate above 57600
            // stays unmapped, so nothing is written and false is returned.
            if (baudrate <= 2400)
            {
                baudrate = 2400;
            }
            else if (baudrate <= 4800)
            {
                baudrate = 4800;
            }
            else if (baudrate <= 9600)
            {
                baudrate = 9600;
            }
            else if (baudrate <= 19200)
            {
                baudrate = 19200;
            }
            else if (baudrate <= 57600)
            {
                baudrate = 57600;
            }
            switch (baudrate)
            {
                case 2400:
                    newBaudRate = "240";
                    break;
                case 4800:
                    newBaudRate = "480";
                    break;
                case 9600:
                    newBaudRate = "960";
                    break;
                case 19200:
                    newBaudRate = "192";
                    break;
                case 57600:
                    newBaudRate = "576";
                    break;
            }
            int curBaudRate = this.GetBaudRate();
            // No write happens, and false is returned, when the clock already reports the rounded
            // rate.
            if (!((newBaudRate == "0") | (baudrate == curBaudRate)))
            {
                result = (this.WriteParameter("WBDR" + newBaudRate) == "BAUD OK");
                if (result)
                {
                    // Over TCP/IP only the device changes rate, so the code waits 1 s and polls
                    // until the clock answers again.
                    if ((this._connection is TCPIPConnection))
                    {
                        System.Threading.Thread.Sleep(1000);
                        this.WaitForClockToBeReady();
                    }
                    else
                    {
                        // On other connections the local port follows the clock to the new rate.
                        this._connection.BaudRate = baudrate;
                    }
                }
            }

            return result;
        }

        /// <summary>
        /// Polls GetDateTime every 50 ms until it succeeds or ReadTimeout milliseconds pass,
        /// repeating the whole wait up to RetryCount times; returns whether any poll succeeded.
        /// </summary>
        private bool WaitForClockToBeReady()
        {
            bool result = false;
            for (int i = 0; (i < this._connection.RetryCount); i++)
            {
                int startTick = Environment.TickCount;
                while (true)
                {
                    try
                    {
                        this.GetDateTime();
                        result = true;
                        break;
                    }
                    catch
                    {
                    }
                    // Elapsed time is computed with the same tick-wrap handling as
                    // MustReadDateTime; equal ticks count as not timed out.
                    bool timeIsUp = false;
                    int newTick = Environment.TickCount;
                    if ((newTick > startTick))
                    {
                        timeIsUp = ((newTick - startTick) >= this._connection.ReadTimeout);
                    }
                    else if ((newTick < startTick))
                    {
                        timeIsUp = unchecked(newTick - startTick) >= this._connection.ReadTimeout;
                    }
                    if (timeIsUp)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(50);
                }
                if (result)
                {
                    break;
                }
            }

            return result;
        }

        /// <summary>
        /// Any reply other than exactly "RS232", including an empty one, is reported as RS485.
        /// </summary>
        public ProtocolType GetProtocolType()
        {
            if ((this.ReadParameter("RPTL") == "RS232"))
            {
                return TorleTor.ProtocolType.RS232;
            }
            return TorleTor.ProtocolType.RS485;
        }
        /// <summary>
        /// On "INF OK" the local protocol is switched to match, keeping the current RS485 address
        /// or using 1 when the current protocol is not RS485.
        /// </summary>
        public bool SetProtocolType(ProtocolType protocolType)
        {
            string res = this.WriteParameter("WPTL" + ((protocolType == TorleTor.ProtocolType.RS485) ? "485" : "232"));
            if ((res == "INF OK"))
            {
                int address = 1;
                if ((this.Protocol is RS485))
                {
                    address = (this.Protocol as RS485).Address;
                }
                this.SetProtocol(protocolType, address);
                return true;
            }
            return false;
        }

        public int GetTRT()
        {
            return this.ReadIntParameter("RADR");
        }
        /// <summary>
        /// Clamps the address to 1–32 and sends it as two digits, e.g. 5 gives "WADR05"; on "ADR
        /// OK" an RS485 protocol takes the new address.
        /// </summary>
        public bool SetTRT(int trt)
        {
            if (trt < 1)
            {
                trt = 1;
            }
            else if (trt > 32)
            {
                trt = 32;
            }
            string res = this.WriteParameter("WADR" + trt.ToString().PadLeft(2, '0'));
            if ((res == "ADR OK"))
            {
                if ((this.Protocol is RS485))
                {
                    (this.Protocol as RS485).Address = trt;
                }
                return true;
            }
            return false;
        }

        public string GetLanguage()
        {
            return this.ReadParameter("RLNG");
        }
        /// <summary>
        /// Matching is case-insensitive; "english" gives EN, "arabic" gives AR and any other value
        /// gives PE.
        /// </summary>
        public bool SetLanguage(string language)
        {
            language = language.ToLower();
            string lang = "PE";
            if ((language == "english"))
            {
                lang = "EN";
            }
            else if ((language == "arabic"))
            {
                lang = "AR";
            }
            return (this.WriteParameter("WLNG" + lang) == "LNG OK");
        }

        /// <summary>
        /// Any reply other than "SOLAR" is reported as Christ.
        /// </summary>
        public DateType GetCalendarType()
        {
            string res = this.ReadParameter("RCAL");
            if ((res == "SOLAR"))
            {
                return TorleTor.DateType.Solar;
            }
            return TorleTor.DateType.Christ;
        }

        public bool SetCalendarType(DateType dateType)
        {
            string res = this.WriteParameter("WCAL" + ((dateType == TorleTor.DateType.Solar) ? "SO" : "CH"));
            return (res == "CALENDAR OK");
        }

        public bool GetDayLightSaving()
        {
            string res = this.ReadParameter("RDLS");
            return (res == "ENABLE");
        }
        public bool SetDayLightSaving(bool enable)
        {
            string res = this.WriteParameter("WDLS" + (enable ? "Y" : "N"));
            return (res == "DLS OK");
        }

        /// <summary>
        /// "DISABLE" and an empty reply give 0; any other reply is converted as a number and throws
        /// if it is not one.
        /// </summary>
        public int GetReapetCheck()
        {
            string res = this.ReadParameter("RRCK");
            if ((res == "DISABLE"))
            {
                return 0;
            }
            if (!string.IsNullOrEmpty(res))
            {
                return Convert.ToInt32(res);
            }
            return 0;
        }
        /// <summary>
        /// Clamps to 0–30 and sends two digits, e.g. 7 gives "WRCK07".
        /// </summary>
        public bool SetReapetCheck(int reapetCheck)
        {
            if (reapetCheck < 0)
            {
                reapetCheck = 0;
            }
            else if (reapetCheck > 30)
            {
                reapetCheck = 30;
            }
            string res = this.WriteParameter("WRCK" + reapetCheck.ToString().PadLeft(2, '0'));
            return (res == "RPT OK");
        }
        /// <summary>
        /// Reads the same "RRCK" value as GetReapetCheck and reports true for anything but
        /// "DISABLE", including an empty reply.
        /// </summary>
        public bool GetReapetCheckRestaurant()
        {
            string res = this.ReadParameter("RRCK");
            if ((res == "DISABLE"))
            {
                return false;
            }
            return true;
        }
        public bool SetReapetCheckRestaurant(bool enable)
        {
            string res = this.WriteParameter("WRCK" + (enable ? "Y" : "N"));
            return (res == "RPT OK");
        }

        public bool GetValidityCheck()
        {
            string res = this.ReadParameter("RVCK");
            return (res == "YES");
        }

        public bool SetValidityCheck(bool enable)
        {
            string res = this.WriteParameter("WVCK" + (enable ? "Y" : "N"));
            return (res == "VAL OK");
        }

        /// <summary>
        /// Sends "S" and reads the state letter: the whole RS232 reply must be "Y", while framed
        /// replies carry it at index 3.
        /// </summary>
        public bool GetPCCheckState()
        {
            int minPacketSize;
            if (this.Protocol is RS232)
            {
                minPacketSize = 1;
            }
            else
            {
                minPacketSize = 6;
            }
            string res = this._connection.SendCommandAndGetResult("S", minPacketSize);
            if (string.IsNullOrEmpty(res))
            {
                return false;
            }
            if (this.Protocol is RS232)
            {
                return (res == "Y");
            }
            return (res[3] == 'Y');
        }

        /// <summary>
        /// Sends "P" to enable or "Q" to disable; success is a "G" reply, located the same way as
        /// in GetPCCheckState.
        /// </summary>
        public bool SetPCCheckState(bool enable)
        {
            string command = (enable ? "P" : "Q");
            int minPacketSize;
            if (this.Protocol is RS232)
            {
                minPacketSize = 1;
            }
            else
            {
                minPacketSize = 6;
            }
            string res = this._connection.SendCommandAndGetResult(command, minPacketSize);
            if (string.IsNullOrEmpty(res))
            {
                return false;
            }
            if (this.Protocol is RS232)
            {
                return (res == "G");
            }
            return (res[3] == 'G');
        }

        /// <summary>
        /// Unknown replies fall back to SendOnline, the same as "ONLINE".
        /// </summary>
        public PCCheckType GetPCCheckType()
        {
            string res = this.ReadParameter("RPCF");
            if ((res == "ANYWAY"))
            {
                return PCCheckType.RecordAnyway;
            }
            if ((res == "INHIBIT"))
            {
                return PCCheckType.InhibitRecording;
            }
            if ((res == "ONLINE"))
            {
                return PCCheckType.SendOnline;
            }
            return PCCheckType.SendOnline;
        }

        /// <summary>
        /// An enum value outside the three cases sends "WPCF" with no letter.
        /// </summary>
        public bool SetPCCheckType(PCCheckType pcheckType)
        {
            string para = string.Empty;
            switch (pcheckType)
            {
                case PCCheckType.RecordAnyway:
                    para = "R";
                    break;
                case PCCheckType.InhibitRecording:
                    para = "I";
                    break;
                case PCCheckType.SendOnline:
                    para = "O";
                    break;
            }
            string res = this.WriteParameter("WPCF" + para);
            return (res == "PCFAIL OK");
        }

        /// <summary>
        /// Unknown replies fall back to ID35.
        /// </summary>
        public ClockIdFormat GetIdFromat()
        {
            string res = this.ReadParameter("RPXR");
            if ((res == "ID35"))
            {
                return ClockIdFormat.ID35;
            }
            if ((res == "ID6H"))
            {
                return ClockIdFormat.ID6H;
            }
            if ((res == "ID8"))
            {
                return ClockIdFormat.ID8;
            }
            return ClockIdFormat.ID35;
        }

        public bool SetIdFromat(ClockIdFormat clockIdFormat)
        {
            string para = string.Empty;
            switch (clockIdFormat)
            {
                case ClockIdFormat.ID35:
                    para = "35";
                    break;
                case ClockIdFormat.ID6H:
                    para = "6H";
                    break;
                case ClockIdFormat.ID8:
                    para = "8D";
                    break;
            }
            string res = this.WriteParameter("WPXR" + para);
            return (res == "PXRID OK");
        }

        /// <summary>
        /// A stored value of "0" is returned as an empty string.
        /// </summary>
        public string GetSetupPassword()
        {
            string res = this.ReadParameter("RPSW");
            if ((res == "0"))
            {
                return string.Empty;
            }
            return res;
        }

        /// <summary>
        /// Passwords are trimmed; "000000" and anything longer than 6 characters throw
        /// ArgumentException, and an empty password is written as "000000".
        /// </summary>
        public bool SetSetupPassword(string password)
        {
            password = password.Trim();
            if (((password == "000000") || (password.Length > 6)))
            {
                throw (new ArgumentException());
            }
            if (string.IsNullOrEmpty(password))
            {
                password = "000000";
            }
            return this.WriteParameter("WPSW" + password) == "PASS OK";
        }

        public bool GetIndentifyState()
        {
            string res = this.ReadParameter("RIDN");
            return (res == "ENABLE");
        }

        public bool SetIndentifyState(bool enable)
        {
            string res = this.WriteParameter("WIDN" + (enable ? "Y" : "N"));
            return (res == "IDN OK");
        }

        public bool GetVerifyState()
        {
            string res = this.ReadParameter("RVER");
            return (res == "ENABLE");
        }

        public bool SetVerifyState(bool enable)
        {
            string res = this.WriteParameter("WVER" + (enable ? "Y" : "N"));
            return (res == "VER OK");
        }

        public int GetStandbyWait()
        {
            return this.ReadIntParameter("RSTB");
        }

        public bool SetStandbyWait(int wait)
        {
            if (wait < 0)
            {
                wait = 0;
            }
            else if (wait > 20)
            {
                wait = 20;
            }
            string res = this.WriteParameter("WSTB" + wait.ToString().PadLeft(2, '0'));
            return (res == "STB OK");
        }

        public bool GetPrintReceipt()
        {
            string res = this.ReadParameter("RPFS");
            return (res == "YES");
        }

        public bool SetPrintReceipt(bool enable)
        {
            string res = this.WriteParameter("WPFS" + (enable ? "Y" : "N"));
            return (res == "PFS OK");
        }

        /// <summary>
        /// Returns 0 for "NORMAL", 1 for "RESERVE" and -1 for any other reply.
        /// </summary>
        public int GetReserveState()
        {
            string res = this.ReadParameter("RRSV");
            if ((res == "NORMAL"))
            {
                return 0;
            }
            if ((res == "RESERVE"))
            {
                return 1;
            }
            return -1;
        }

        public bool SetReserveState(bool enable)
        {
            string res = this.WriteParameter("WRSV" + (enable ? "Y" : "N"));
            return (res == "RESERVE OK");
        }

        /// <summary>
        /// Returns 0 for "YES", 1 for "NO" and -1 otherwise, so 0 means enabled here.
        /// </summary>
        public int GetPrint1ReceiptState()
        {
            string res = this.ReadParameter("RP1F");
            if ((res == "YES"))
            {
                return 0;
            }
            if ((res == "NO"))
            {
                return 1;
            }
            return -1;
        }

        public bool SetPrint1ReceiptState(bool enable)
        {
            string res = this.WriteParameter("WP1F" + (enable ? "Y" : "N"));
            return (res == "PR1FISH OK");
        }

        /// <summary>
        /// Sends the command without reading a reply; the same holds for Reset.
        /// </summary>
        public void GotoProgramMode()
        {
            this._connection.SendCommand("APRG");
        }

        public void Reset()
        {
            this._connection.SendCommand("WRST");
        }

        public bool GetFreeScanState()
        {
            return (ReadParameter("RFSN") == "ENABLE");
        }

        public bool SetFreeScanState(bool enable)
        {
            string res = this.WriteParameter("WFSN" + (enable ? "Y" : "N"));
            return (res == "FREES OK");
        }

        // FP
        public bool ConnectToSensor()
        {
            // Stores the outcome so that DisconnectFromSensor later retries harder only when this
            // connect succeeded.
            this._isSensorConnected = this.ConnectDisconnectSensor(false);
            return this._isSensorConnected;
        }

        /// <summary>
        /// With tryToConnect the connect path may clear a stale PC flag and search baud rates for
        /// the clock and the sensor.
        /// </summary>
        public bool ConnectToSensor(bool tryToConnect)
        {
            this._isSensorConnected = this.ConnectDisconnectSensor(false, tryToConnect);
            return this._isSensorConnected;
        }

        public bool DisconnectFromSensor()
        {
            return this.ConnectDisconnectSensor(true, this._isSensorConnected);
        }

        /// <summary>
        /// Convenience overload that never searches baud rates.
        /// </summary>
        private bool ConnectDisconnectSensor(bool disconnect)
        {
            return this.ConnectDisconnectSensor(disconnect, false);

        }

        /// <summary>
        /// Connects or disconnects the fingerprint sensor: when the module is already on the PC it
        /// probes the sensor directly; otherwise it brings the clock link up and chooses a path by
        /// firmware version.
        /// </summary>
        private bool ConnectDisconnectSensor(bool disconnect, bool tryToConnect)
        {
            if (this.Sensor == null)
            {
                return false;
            }
            // Disconnect returns the sensor to the clock-mode rate, connect moves it to the
            // sensor-mode rate.
            int newBaudrate = disconnect ? ClockModeBaudrate : SensorModeBaudrate;
            // A working IsBusy probe means the sensor is already reachable, so connecting is done,
            // and disconnecting needs only DisconnectFromSensor.
            if (this.PcToFPM)
            {
                try
                {
                    this.Sensor.IsBusy();
                    if (disconnect)
                    {
                        this.DisconnectFromSensor(newBaudrate);
                    }
                    return true;
                }
                catch
                {
                    // When the probe fails and tryToConnect is set, the PC flag is cleared so the
                    // full path below runs; otherwise the call fails.
                    if (tryToConnect)
                        this.PcToFPM = false;
                    else
                        return false;
                }
            }
            if (!this.PcToFPM)
            {
                bool invalidBaudRate;
                bool result = this.TestConnection(false, false, out invalidBaudRate);
                if (invalidBaudRate)
                {
                    return false;
                }
                // A failed test may mean the module still holds the line, so it is switched back
                // to the mainboard before testing once more.
                if (!result)
                {
                    SwitchFPMBetweenMainboardAndPC(false);
                    result = this.TestConnection(false, false, out invalidBaudRate);
                }
                if (!result)
                {
                    if (tryToConnect)
                    {
                        // Baud search runs only with tryToConnect; 0 from FindBaudRate means no
                        // rate worked.
                        result = !(this.FindBaudRate() == 0);
                    }
                }
                if (result)
                {
                    this._firmwareVer = 0f;
                    string version = this.GetFirmwareVersion();
                    if (!string.IsNullOrEmpty(version))
                    {
                        // The first three characters of the version reply are skipped; text that
                        // does not parse leaves 0.
                        float.TryParse(version.Substring(3, (version.Length - 3)).Trim(), out this._firmwareVer);
                    }
                    // Versions below 2.7, and 0 from an unreadable reply, take the 265 path, which
                    // also manages baud rates; e.g. 2.65 goes there, 2.7 and above go to the 270
                    // path.
                    if ((this._firmwareVer < 2.7f))
                    {
                        return this.ConnectDisconnectClockSensor265(disconnect, tryToConnect, newBaudrate);
                    }
                    return this.ConnectDisconnectClockSensor270(disconnect, newBaudrate);
                }
            }
            return false;
        }

        /// <summary>
        /// Firmware 2.7 or later: disconnect restarts the sensor and returns the module to the
        /// mainboard; connect switches it to the PC, then restarts and configures the sensor
        /// without changing any baud rate.
        /// </summary>
        private bool ConnectDisconnectClockSensor270(bool disconnect, int newBaudrate)
        {
            if (disconnect)
            {
                this.Sensor.Restart();
                if (this.SwitchFPMBetweenMainboardAndPC(false))
                {
                    return true;
                }
                return false;
            }
            if (this.SwitchFPMBetweenMainboardAndPC(true))
            {
                this.Sensor.Restart();
                this.Sensor.Prepare();
                this.Sensor.IsFreeScan = false;
                this.Sensor.EnrollMode = SensorEnrollMode.OneTime;
                this.Sensor.ApplySettings();
                return true;
            }
            return false;
        }

        /// <summary>
        /// Firmware below 2.7: switches the module to the PC, restarts the sensor, optionally
        /// changes its baud rate, then either returns the module to the mainboard or configures the
        /// sensor; a failed switch returns false.
        /// </summary>
        private bool ConnectDisconnectClockSensor265(bool disconnect, bool tryToConnect, int newBaudrate)
        {
            // Saved so the next TestConnection restores the connection to the rate in use before
            // the sensor was reconfigured.
            this._connectionBaudRate = this._connection.BaudRate;
            if (this.SwitchFPMBetweenMainboardAndPC(true))
            {
                try
                {
                    this.Sensor.Restart();
                    if (this.ClockSensor265AutoBaudRate)
                    {
                        this.Sensor.SetBaudRate(newBaudrate);
                    }
                    if (disconnect)
                    {
                        SwitchFPMBetweenMainboardAndPC(false);
                    }
                    else
                    {
                        InitializeSensor265();
                    }
                    return true;
                }
                catch
                {
                    if (!tryToConnect)
                    {
                        return false;
                    }
                    // On failure with tryToConnect, the sensor's current rate is searched; 0 means
                    // it was not found and the call fails.
                    int baudsensor = this.Sensor.FindBaudRate();
                    if (baudsensor == 0)
                    {
                        return false;
                    }
                    this.Sensor.Restart();
                    // The sensor rate is changed only when auto baud rate is on and the found rate
                    // differs from the target.
                    if (this.ClockSensor265AutoBaudRate && baudsensor != newBaudrate)
                    {
                        this.Sensor.SetBaudRate(newBaudrate);
                    }
                    if (disconnect)
                    {
                        SwitchFPMBetweenMainboardAndPC(false);
                    }
                    else
                    {
                        InitializeSensor265();
                    }
                    return true;
                }
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Puts the sensor into the configuration used on connect: free scan off and one-time
        /// enrollment, applied last.
        /// </summary>
        private void InitializeSensor265()
        {
            this.Sensor.Prepare();
            this.Sensor.IsFreeScan = false;
            this.Sensor.EnrollMode = SensorEnrollMode.OneTime;
            this.Sensor.ApplySettings();
        }

        /// <summary>
        /// Disconnect used when the module is already on the PC; the firmware version from the last
        /// connect decides whether the sensor baud rate is reset before switching back.
        /// </summary>
        private void DisconnectFromSensor(int newBaudrate)
        {
            if ((this._firmwareVer < 2.7f))
            {
                this.Sensor.Restart();
                if (this.ClockSensor265AutoBaudRate)
                {
                    this.Sensor.SetBaudRate(newBaudrate);
                }
                SwitchFPMBetweenMainboardAndPC(false);
            }
            else
            {
                this.Sensor.Restart();
                SwitchFPMBetweenMainboardAndPC(false);
            }
        }

        /// <summary>
        /// Starts true so the first record or image request asks the clock once; it is set true
        /// again when the check gets no conclusive answer.
        /// </summary>
        private bool _mustCheckClockHasCaptureImageCapability = true;
        /// <summary>
        /// Asks "ACM?" up to RetryCount times: a reply starting with "YES" marks the clock capable,
        /// a second "I" reply marks it not capable, and any other reply waits 1 s and clears the
        /// input buffer before retrying.
        /// </summary>
        private void CheckClockCaptureImageCapability()
        {
            _clockHasCaptureImageCapability = false;
            int minPacketLen = (this.Protocol is RS232) ? 4 : 8;
            bool retryAgain = true;
            bool capabilityChecked = false;

            Logger.Log("Debug", TraceEventType.Information, 1, ("Checking Clock Capture Image Capability"));
            for (int i = 0; i < _connection.RetryCount; i++)
            {
                string resData = _connection.SendCommandAndGetResult("ACM?", minPacketLen);
                resData = Protocol.GetPacketData(resData);
                resData = resData.ToUpper();
                if (resData.IndexOf("YES") == 0)
                {
                    _clockHasCaptureImageCapability = true;
                    capabilityChecked = true;

                    Logger.Log("Debug", TraceEventType.Information, 1, ("Clock Capture Image Capability = YES"));
                    break;
                }
                else if (resData == "I")
                {
                    // The first "I" reply is retried once without delay before being taken as a
                    // no.
                    if (retryAgain)
                    {
                        retryAgain = false;
                        continue;
                    }
                    else
                    {
                        _clockHasCaptureImageCapability = false;
                        capabilityChecked = true;

                        Logger.Log("Debug", TraceEventType.Information, 1, ("Clock Capture Image Capability = NO"));
                        break;
                    }
                }
                else
                {
                    Thread.Sleep(1000);
                    _connection.ClearInputBuffer();
                    Logger.Log("Debug", TraceEventType.Information, 1, ("Error in Checking Clock Capture Image Capability:" + resData));
                }
            }
            
            // If every try ended in an unclear reply, the check stays pending and the next
            // GetRecord or GetRecordImage repeats it.
            _mustCheckClockHasCaptureImageCapability = !capabilityChecked;
        }

        public ClockGetIoImagesState GetRecordIoImagesState
        {
            get { return _getRecordIoImagesState; }
            set { _getRecordIoImagesState = value; }
        }
        /// <summary>
        /// Queries the clock read pointer with "ARI?" up to RetryCount times; returns the first
        /// reply that parses as an integer, or -1.
        /// </summary>
        public int GetReadPointer()
        {
            Logger.Log("Debug", TraceEventType.Information, 1, ("Getting Clock Read Pointer"));
            int minPacketLen = (this.Protocol is RS232) ? 6 : 10;
            int readPointer = -1;
            for (int i = 0; i < _connection.RetryCount; i++)
            {
                string resData = _connection.SendCommandAndGetResult("ARI?", minPacketLen);
                try
                {
                    readPointer = Convert.ToInt32(Protocol.GetPacketData(resData));

                    Logger.Log("Debug", TraceEventType.Information, 1, ("Clock Read Pointer=" + readPointer));
                }
                catch (Exception)
                {
                    Logger.Log("Debug", TraceEventType.Information, 1, ("Error Getting Clock Read Pointer:" + resData));
                    readPointer = -1;
                    continue;
                }
                break;
            }
            return readPointer;
        }

        /// <summary>
        /// Same as GetReadPointer but queries the write pointer with "AWI?".
        /// </summary>
        public int GetWritePointer()
        {
            Logger.Log("Debug", TraceEventType.Information, 1, ("Getting Clock Write Pointer"));
            int minPacketLen = (this.Protocol is RS232) ? 6 : 10;
            int writePointer = -1;
            for (int i = 0; i < _connection.RetryCount; i++)
            {
                string resData = _connection.SendCommandAndGetResult("AWI?", minPacketLen);
                try
                {
                    writePointer = Convert.ToInt32(Protocol.GetPacketData(resData));

                    Logger.Log("Debug", TraceEventType.Information, 1, ("Clock Write Pointer=" + writePointer));
                }
                catch (Exception)
                {
                    Logger.Log("Debug", TraceEventType.Information, 1, ("Error Getting Clock Write Pointer:" + resData));
                    writePointer = -1;
                    continue;
                }
                break;
            }
            return writePointer;
        }

        /// <summary>
        /// A packet is valid when the byte sum of the 4 header bytes plus packetLen payload bytes,
        /// wrapping at 256, equals the next byte; e.g. for packetLen 506 bytes 0–509 are summed and
        /// compared with byte 510.
        /// </summary>
        private bool IsValidImagePacket(byte[] data, int packetLen)
        {
            if (data == null || packetLen < 0 || packetLen + 4 >= data.Length)
                return false;

            byte checkSum = 0;
            for (int i = 0; i < packetLen + 4; i++)
                checkSum += data[i];

            return checkSum == data[packetLen + 4];
        }

        /// <summary>
        /// Downloads the image stored for a record into data and returns true only when an attempt
        /// ended with no short block and no checksum error; the local flag named success is true
        /// when an attempt failed.
        /// </summary>
        public bool GetRecordImage(int readPointer, MemoryStream data)
        {
            Logger.Log("Debug", TraceEventType.Information, 1, ("Getting Clock Record Image"));
            if (readPointer == -1)
                throw new ArgumentOutOfRangeException("readPointer");
            if (data == null)
                throw new ArgumentNullException("data");

            if (_mustCheckClockHasCaptureImageCapability)
            {
                _mustCheckClockHasCaptureImageCapability = false;
                CheckClockCaptureImageCapability();
            }
            if(!_clockHasCaptureImageCapability)
            {
                Logger.Log("Debug", TraceEventType.Information, 1, ("Clock has not Capture Image Capability->Return"));
                  return false;
            }

            data.Position = 0;
            data.Seek(0, SeekOrigin.Begin);

            // Image address is readPointer * 20 + 20000, sent as six digits, e.g. pointer 5 gives
            // "RDML=020100".
            readPointer = readPointer * 20 + 20000;
            string cmd = "RDML=" + readPointer.ToString().PadLeft(6, '0');

            bool success = true;
            ByteArray packetNumber = new ByteArray(0, 0, 0);
            ByteArray len = new ByteArray(0, 0, 0);
            // Each attempt resends the command and rewrites data from the start; a clean attempt
            // stops the loop, and if every send fails the flag keeps its initial true and false is
            // returned.
            for (int i = 0; i < _connection.RetryCount; i++)
            {
                Logger.Log("Debug", TraceEventType.Information, 1, ("Getting Clock Record Image Try=" + i));
                if (_connection.SendCommand(cmd))
                {
                    data.SetLength(0);
                    bool start = true;
                    success = false;
                    bool checkSumErr = false;
                    while (start)
                    {
                        byte[] resData = null;
                        // The image arrives in 512-byte blocks; each is read without character
                        // decoding.
                        _connection.GetResultWithoutDecoding(out resData, 512);
                        if (resData != null && resData.Length == 512)
                        {
                            // Bytes 0–1 hold the packet number and bytes 2–3 the payload length,
                            // both low byte first.
                            packetNumber.LowByte = resData[0];
                            packetNumber.HighByte = resData[1];
                            len.LowByte = resData[2];
                            len.HighByte = resData[3];

                            bool checkSumOK = IsValidImagePacket(resData, len.Int16Value);

                            // Payload is written even when the checksum fails; lengths that do not
                            // fit the block are not written.
                            if (len.Int16Value + 4 < resData.Length)
                            {
                                data.Write(resData, 4, len.Int16Value);
                            }

                            // A checksum error does not stop reading; it only marks the attempt as
                            // failed once all blocks are in.
                            if (!checkSumOK)
                            {
                                checkSumErr = true;
                                Logger.Log("Debug", TraceEventType.Information, 1, "Getting Clock Record Image Packet Error =" + packetNumber.Int16Value + Environment.NewLine + "Data=" + System.Text.Encoding.GetEncoding(1252).GetString(resData));
                            }
                            else
                            {
                                Logger.Log("Debug", TraceEventType.Information, 1, "Getting Clock Record Image Packet OK =" + packetNumber.Int16Value);
                            }
                        }
                        else
                        {
                            // A missing or short block marks the attempt failed.
                            success = true;
                            if (resData == null)
                            {
                                Logger.Log("Debug", TraceEventType.Information, 1, "Getting Clock Record Image Packet Error : resData is null");
                            }
                            else
                            {
                                Logger.Log("Debug", TraceEventType.Information, 1, "Getting Clock Record Image Packet Error Packet Len=" + resData.Length + Environment.NewLine + "Data=" + System.Text.Encoding.GetEncoding(1252).GetString(resData));
                            }
                        }
                        if (!success)
                        {
                            // A payload shorter than 506 bytes ends the image, e.g. 1200 bytes
                            // arrive as 506, 506 and 188.
                            if (len.Int16Value < MaxImagePacketSize)
                                start = false;
                        }
                        else
                        {
                            // After a short block the code waits 5 s and empties the input buffer
                            // so leftover bytes do not mix into the next attempt.
                            System.Threading.Thread.Sleep(5000);

                            _connection.ClearInputBuffer(true);
                            break;
                        }
                    }
                    // A checksum error counts as a failed attempt, so the outer loop retries.
                    success |= checkSumErr;
                    if (!success)
                        break;
                }
            }
            if (success)
            {
                Logger.Log("Debug", TraceEventType.Information, 1, ("Getting Clock Record Image Completed With Error"));

            }
            else
            {
                Logger.Log("Debug", TraceEventType.Information, 1, ("Getting Clock Record Image Completed Successfully"));
            }
            return !success;
        }
    }
}
