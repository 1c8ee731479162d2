/*
 * Base class for a device link that sends text commands and collects replies through the abstract
 * Read and Write that subclasses supply. Outgoing commands are either framed by
 * Owner.Protocol.EncodePacket or sent as raw code page 1252 bytes. Incoming bytes accumulate in
 * one shared buffer, pass through the protocol's noise filter, and are decoded before being
 * returned as a 1252 string. Each send or read first calls Connect when Connected is false, then
 * serializes on one of three lock objects. Reading pumps the WinForms message loop, so
 * CancelOperation or AbortRead called from UI handlers can stop a wait in progress.
 */
using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace TorleTor
{
    public abstract class Connection
    {
        /// <summary>
        /// Lock objects for sends, reads and send-then-read. Nothing in this class assigns them,
        /// and lock on a null reference throws ArgumentNullException, so all three must be set
        /// before the first call. Send-then-read holds the third lock while SendCommand and
        /// GetResult take the other two; Monitor allows this even if one object serves for all
        /// three.
        /// </summary>
        protected object _sendCommandLock;
        protected object _getResultLock;
        protected object _sendCommandAndGetResultLock;
        #region جنرال

        /// <summary>
        /// زمان خواب روال برای صبر در خواندن از درگاه پس از ارسال
        /// </summary>
        private const int SleepTime = 100;

        /// <summary>
        /// Read capacity is 204,800 bytes, and GetResult treats a requested length of 0 as this
        /// size.
        /// </summary>
        protected const int ReadBufferSize = 1024 * 200;
        protected  const int WriteBufferSize = 1024*8;
        /// <summary>
        /// One buffer is reused by every GetResult and ClearInputBuffer call, and the next read
        /// overwrites it, so results are copied out before returning.
        /// </summary>
        private byte[] _readBuffer = new byte[ReadBufferSize];

        private Hardware _owner;
        /// <summary>
        /// دستگاهی که از اتصال جاری استفاده می کند
        /// </summary>
        public Hardware Owner
        {
            get { return _owner; }
            set { _owner = value; }
        }

        private bool _initialized;
        /// <summary>
        /// آیا متغیرهای دستگاه مقداردهی شده اند
        /// </summary>
        public bool Initialized
        {
            get { return _initialized; }
            set { _initialized = value; }
        }

        private int _readTimeout;
        /// <summary>
        /// مدت زمان منتظر ماندن برای دریافت داده از دستگاه
        /// </summary>
        public int ReadTimeout
        {
            get { return _readTimeout; }
            set { _readTimeout = value; }
        }

        private int _writeTimeout;
        /// <summary>
        /// مدت زمان منتظر ماندن برای ارسال داده به دستگاه
        /// </summary>
        public int WriteTimeout
        {
            get { return _writeTimeout; }
            set { _writeTimeout = value; }
        }

        private int _waitBeforeRead;
        /// <summary>
        /// مدت زمان صبر قبل از عملیات دریافت از درگاه پس از ارسال
        /// <remarks><para>حداقل مقدار برای هر کانکشن در مشخصات آن تعیین شده</para></remarks>
        /// </summary>
        /// 
        public int WaitBeforeRead
        {
            get { return _waitBeforeRead; }
            set { _waitBeforeRead = value; }
        }

        /// <summary>
        /// پورپرگرس بار جهت نمایش ت رو صفحه
        /// </summary>
        public ProgressBar ProgressBar { get; set; }

        public PCCheckRecords PCCheckRecords
        {
            get
            {
                if (_portData == null) return null;
                return _portData.PCCheckRecords;
            }
        }

        /// <summary>
        /// Returns an empty string and ignores assignments while _portData is null.
        /// </summary>
        public string LastReadData
        {
            get
            {
                if (_portData != null) return _portData.LastReadData;
                return string.Empty;
            }
            set
            {
                if (_portData != null) _portData.LastReadData = value;
            }
        }        

        /// <summary>
        /// Set by CancelOperation and cleared at the start of each GetResult, so a cancel issued
        /// before a read begins is discarded.
        /// </summary>
        protected bool _operationCanceled;
        #endregion

        /// <summary>
        /// Set by AbortRead and cleared at the start of each GetResult. It is checked once per
        /// read-loop pass, and the loop then ends with whatever has already arrived.
        /// </summary>
        private bool _abortRead;
        protected PortData _portData;

        /// <summary>
        /// اقدام به اتصال به دستگاه
        /// </summary>
        public abstract void Connect();
        /// <summary>
        /// آزاد سازی منابع
        /// </summary>
        public abstract void Disconnect();

        public abstract bool Connected { get; }

        protected abstract int Read(byte[] buffer, int offset, int count);
        protected abstract void Write(byte[] buffer, int offset, int count);

        public abstract int RetryCount { get; }

        public abstract bool Initialize();
        public abstract bool FinalizeConnection();

        public abstract int BaudRate { get; set; }

        /// <summary>
        /// Connects on demand before taking the lock, so an empty command still triggers Connect
        /// and then returns false without writing. Encoded commands need Owner and its Protocol to
        /// be set.
        /// </summary>
        private bool SendCommand(string command, bool encodePacket)
        {
            if(!Connected) Connect();
            lock (_sendCommandLock)
            {
                if (string.IsNullOrEmpty(command)) return false;

                byte[] data;
                if(encodePacket) data = Owner.Protocol.EncodePacket(command);
                else data = Encoding.GetEncoding(1252).GetBytes(command);

                Write(data, 0, data.Length);
                Log("Debug", TraceEventType.Information, 1, "Successfully SendCommand =" + command + " : " + GetBytesCode(data));
                return true;
            }
        }
        /// <summary>
        /// Formats each byte as a decimal value prefixed with '#'; for example, {65, 13} gives
        /// "#65#13".
        /// </summary>
        private static string GetBytesCode(byte[] buffer)
        {
            var bfnRetVal = new StringBuilder();
            for (int i = 0; i < buffer.Length; i++)
            {
                bfnRetVal.Append("#" + buffer[i]);
            }

            return bfnRetVal.ToString();
        }

        public bool SendCommand(string command)
        {
            return SendCommand(command, true);
        }

        /// <summary>
        /// Writes one code page 1252 byte per character and bypasses the protocol framing.
        /// </summary>
        public bool SendCommandWithoutEncoding(string command)
        {
            return SendCommand(command, false);
        }

        /// <summary>
        /// Writes raw bytes with no encoding and no logging. Null or empty data returns false after
        /// connecting.
        /// </summary>
        public bool SendData(byte[] data)
        {
            if (!Connected) Connect();
            lock (_sendCommandLock)
            {
                if ((data == null) || (data.Length == 0)) return false;

                Write(data, 0, data.Length);
                return true;
            }
        }

        public void ClearInputBuffer()
        {
            ClearInputBuffer(true);
        }

        /// <summary>
        /// Reads and discards in 100 ms steps until a read returns 0 bytes, so it ends only once
        /// the device falls silent. The UI keeps responding between reads. It takes no lock and
        /// does not connect first; the parameterless overload also disconnects afterwards.
        /// </summary>
        public void ClearInputBuffer(bool disconnect)
        {
            var numBytes = Read(_readBuffer, 0, _readBuffer.Length);
            while (numBytes > 0)
            {
                Application.DoEvents();
                Thread.Sleep(SleepTime);
                numBytes = Read(_readBuffer, 0, _readBuffer.Length);
            }
            if (disconnect) Disconnect();
        }

        public void AbortRead()
        {
            _abortRead = true;
        }

        /// <summary>
        /// Accumulates bytes until resultLength bytes have arrived, the decoded text contains
        /// expectedResult, ReadTimeout ms pass with no new byte, or AbortRead is called.
        /// CancelOperation makes it throw OperationCanceledException instead. If nothing arrived,
        /// it returns an empty string with buffer null.
        /// </summary>
        private string GetResult(out byte[] buffer, int resultLength, string expectedResult, bool decodePacket)
        {
            if (!Connected) Connect();
            lock (_getResultLock)
            {
                _operationCanceled = false;
                _abortRead = false;
                buffer = null;
                // A length of 0 means read until 204,800 bytes, unless a timeout, a match or an
                // abort stops the loop earlier.
                if (resultLength == 0) resultLength = ReadBufferSize;

                //خوندن داده ها تو بافر
                var numBytes = 0;
                // The silence timer is reset on each received chunk, so ReadTimeout limits the gap
                // between bytes, not the total wait.
                var lastRecDate = Environment.TickCount;
                do
                {
                    var newBytesRead = Read(_readBuffer, numBytes, resultLength - numBytes);
                    if (newBytesRead == 0)
                    {
                        var timeout = false;
                        var currentTime = Environment.TickCount;
                        // TickCount wraps from int.MaxValue to int.MinValue, and the unchecked
                        // subtraction still gives elapsed ms: a last time of int.MaxValue - 50 and
                        // a current time of int.MinValue + 49 give 100. Equal values count as not
                        // timed out.
                        if (currentTime > lastRecDate) timeout = (currentTime - lastRecDate) >= ReadTimeout;
                        else if (currentTime < lastRecDate) timeout = unchecked(currentTime - lastRecDate) >= ReadTimeout;

                        if (timeout) break;
                        Thread.Sleep(SleepTime);
                    }
                    else
                    {
                        numBytes += newBytesRead;
                        if (ProgressBar != null)
                        {
                            // The bar's Maximum must be at least the byte count, because WinForms
                            // throws when Value exceeds Maximum.
                            ProgressBar.Value = numBytes;
                        }
                        lastRecDate = Environment.TickCount;
                    }
                    // Lets cancel and abort handlers run during the wait.
                    Application.DoEvents();
                    if(_operationCanceled) throw new OperationCanceledException();
                    // Filters the whole accumulated buffer on every pass. The protocol may shift
                    // data left and shrink numBytes, so the next Read appends after the filtered
                    // data.
                    if (decodePacket) Owner.Protocol.FilterNoises(_readBuffer, ref numBytes);
                    if (numBytes >= resultLength)
                    {
                        break;
                    }
                    if (!string.IsNullOrEmpty(expectedResult))
                    {
                        // The match is tried on a decoded copy, so the raw bytes in _readBuffer
                        // stay intact for further reads and filtering.
                        var decodedBuffer = new byte[numBytes];
                        Array.Copy(_readBuffer, 0, decodedBuffer, 0, numBytes);

                        // A packet that does not decode yet is treated as incomplete: continue
                        // jumps to the abort check and reading goes on.
                        if (decodePacket && !Owner.Protocol.DecodePacket(ref decodedBuffer)) continue;

                        var recdStr = Encoding.GetEncoding(1252).GetString(decodedBuffer);

                        if (recdStr.Contains(expectedResult)) break;
                    }
                } while (!_abortRead);

                if (numBytes == 0) return string.Empty;
                buffer = new byte[numBytes];
                Array.Copy(_readBuffer, buffer, numBytes);

                // Decoding may rewrite or replace buffer. On failure the caller still gets the
                // bytes in buffer, but an empty string.
                if (decodePacket && !Owner.Protocol.DecodePacket(ref buffer)) return string.Empty;
                Log("Debug", TraceEventType.Information, 1, "Successfully read " + numBytes + " byte(s) =" + Encoding.GetEncoding(1252).GetString(buffer, 0, buffer.Length < 50 ? buffer.Length : 50));
                return Encoding.GetEncoding(1252).GetString(buffer);
            }
        }

        /// <summary>
        /// Each decoding overload fills missing arguments with length 0 (read until the buffer is
        /// full) and an empty expected text (no match check).
        /// </summary>
        public string GetResult(out byte[] buffer, int resultLength, string expectedResult)
        {
            return GetResult(out buffer, resultLength, expectedResult, true);
        }
        public string GetResult(out byte[] buffer, int resultLength)
        {
            return GetResult(out buffer, resultLength, string.Empty);
        }
        public string GetResult(out byte[] buffer, string expectedResult)
        {
            return GetResult(out buffer, 0, expectedResult);
        }
        public string GetResult(out byte[] buffer)
        {
            return GetResult(out buffer, 0, string.Empty);
        }
        public string GetResult(int resultLength)
        {
            byte[] buffer;
            return GetResult(out buffer, resultLength);
        }
        public string GetResult(string expectedResult)
        {
            byte[] buffer;
            return GetResult(out buffer, expectedResult);
        }
        public string GetResult()
        {
            byte[] buffer;
            return GetResult(out buffer);
        }

        /// <summary>
        /// These perform the same reads without filtering or decoding and turn the raw bytes into
        /// code page 1252 text.
        /// </summary>
        public string GetResultWithoutDecoding(out byte[] buffer, int resultLength, string expectedResult)
        {
            return GetResult(out buffer, resultLength, expectedResult, false);
        }
        public string GetResultWithoutDecoding(out byte[] buffer, int resultLength)
        {
            return GetResultWithoutDecoding(out buffer, resultLength, string.Empty);
        }
        public string GetResultWithoutDecoding(out byte[] buffer, string expectedResult)
        {
            return GetResultWithoutDecoding(out buffer, 0, expectedResult);
        }
        public string GetResultWithoutDecoding(out byte[] buffer)
        {
            return GetResultWithoutDecoding(out buffer, 0, string.Empty);
        }
        public string GetResultWithoutDecoding(int resultLength)
        {
            byte[] buffer;
            return GetResultWithoutDecoding(out buffer, resultLength);
        }
        public string GetResultWithoutDecoding(string expectedResult)
        {
            byte[] buffer;
            return GetResultWithoutDecoding(out buffer, expectedResult);
        }
        public string GetResultWithoutDecoding()
        {
            byte[] buffer;
            return GetResultWithoutDecoding(out buffer);
        }

        /// <summary>
        /// Each send-then-read overload holds its lock across the send, the WaitBeforeRead pause
        /// and the read, so another send-then-read call cannot slip its command in between. The
        /// reply is always filtered and decoded.
        /// </summary>
        public string SendCommandAndGetResult(string command, out byte[] result, int resultLength, string expectedResult)
        {
            if (!Connected) Connect();
            lock (_sendCommandAndGetResultLock)
            {
                SendCommand(command);
                // Gives the device time to answer; a value of 0 or less skips the pause.
                if (WaitBeforeRead > 0) Thread.Sleep(WaitBeforeRead);
                return GetResult(out result, resultLength, expectedResult);
            }
        }
        public string SendCommandAndGetResult(string command, out byte[] result, int resultLength)
        {
            if (!Connected) Connect();
            lock (_sendCommandAndGetResultLock)
            {
                SendCommand(command);
                if (WaitBeforeRead > 0) Thread.Sleep(WaitBeforeRead);
                return GetResult(out result, resultLength);
            }
        }
        public string SendCommandAndGetResult(string command, out byte[] result, string expectedResult)
        {
            if (!Connected) Connect();
            lock (_sendCommandAndGetResultLock)
            {
                SendCommand(command);
                if (WaitBeforeRead > 0) Thread.Sleep(WaitBeforeRead);
                return GetResult(out result, expectedResult);
            }
        }
        public string SendCommandAndGetResult(string command, out byte[] result)
        {
            if (!Connected) Connect();
            lock (_sendCommandAndGetResultLock)
            {
                SendCommand(command);
                if (WaitBeforeRead > 0) Thread.Sleep(WaitBeforeRead);
                return GetResult(out result);
            }
        }
        public string SendCommandAndGetResult(string command, int resultLength)
        {
            if (!Connected) Connect();
            lock (_sendCommandAndGetResultLock)
            {
                SendCommand(command);
                if (WaitBeforeRead > 0) Thread.Sleep(WaitBeforeRead);
                return GetResult(resultLength);
            }
        }
        public string SendCommandAndGetResult(string command, string expectedResult)
        {
            if (!Connected) Connect();
            lock (_sendCommandAndGetResultLock)
            {
                SendCommand(command);
                if (WaitBeforeRead > 0) Thread.Sleep(WaitBeforeRead);
                return GetResult(expectedResult);
            }
        }
        public string SendCommandAndGetResult(string command)
        {
            if (!Connected) Connect();
            lock (_sendCommandAndGetResultLock)
            {
                SendCommand(command);
                if (WaitBeforeRead > 0) Thread.Sleep(WaitBeforeRead);
                return GetResult();
            }
        }
        /// <summary>
        /// True when the decoded reply contains expectedResult. An empty expectedResult makes
        /// IndexOf return 0, so that case is true even with no reply; null makes IndexOf throw.
        /// </summary>
        public bool SendCommandAndCheckResult(string command, string expectedResult)
        {
            return SendCommandAndGetResult(command, expectedResult).IndexOf(expectedResult) >= 0;
        }

        /// <summary>
        /// Has an effect only while a GetResult loop is running, which then throws
        /// OperationCanceledException on its next pass.
        /// </summary>
        public void CancelOperation()
        {
            _operationCanceled = true;
        }

        protected void Log(string category, TraceEventType severity, int priority, string message)
        {
            Logger.Log(category, severity, priority, message);
        }
    }
}
