/*
 * Configures GPS units on a shared serial line. Each command method assigns the target address to
 * Adress16, sends a short ASCII command, logs the reply through AddToQueue, and then checks or
 * decodes it. A reply is read as two address characters carrying six bits each, followed by
 * payload from index 2 that excludes the final character. The All variants target broadcast
 * address 4095. FindActiveDevices instead polls the port until it goes quiet and splits the
 * collected bytes into framed replies, one address per valid frame.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Forms;
using System.IO.Ports;
using System.Threading;

namespace TorleTor
{
    public class GPSConfig : Hardware
    {
        /// <summary>
        /// 4095 is the largest 12-bit address, with both six-bit halves at 63; SetDeviceId writes
        /// IDs in three hex digits, which is the same width.
        /// </summary>
        public const short BroadcastAddress = 4095;

        private const string Cmd_Broadcast = "Â";
        private const string Cmd_GetDeviceId = "PRR";
        private const string Cmd_SetDeviceId = "PRS";
        private const string Cmd_GetDeviceDelay = "PRE";
        private const string Cmd_SetDeviceDelay = "PRD";

        private const string Cmd_GetDeviceTag = "PRU";
        private const string Cmd_SetDeviceTag = "PRT";

        
        private const string Cmd_GetDeviceVerion = "PRV";
        private const string Cmd_SetDeviceVersion = "PRL";

        private const string Cmd_ShutdownDevice = "PRO";

        private const string Cmd_RTCReset = "ZERO";
        private const string Cmd_ProgramMode = "WPRO";

        private const string Cmd_ResetDevice = "O";
        private const string Cmd_DeSelectDevice = "D";
        private const string Cmd_DeviceGetRecord = "C";
        private const string Cmd_DeviceNextRecord = "I";
        private const string Cmd_DeviceDisableGPS = "F";

        /// <summary>
        /// Holds a log of the replies seen by the command methods and is filled only through
        /// AddToQueue; nothing in this class dequeues from it.
        /// </summary>
        private Queue<string> _recivedDataQueue;

        public GPSConfig(int portNumber)
        {
            SetConnection(ConnectionFactory.
                CreateSerialConnection(
                portNumber//port Num
                , 9600 // Baud rate
                , System.IO.Ports.Parity.None//Parity
                , 10000 // Read time out (MS)
                , 2000 // Write time out (MS)
                , 100)); // receive threshold

            SetProtocol(ProtocolType.RS485_GPS, 1);

            _recivedDataQueue = new Queue<string>();
        }

        /// <summary>
        /// Returns the addresses in the order their frames arrived; each valid frame adds one
        /// entry, so the same address can appear more than once.
        /// </summary>
        public short[] FindActiveDevices(int MaxRetryCount)
        {
            string receivedStr, response;
            int receiveCount = 0;
            int loopMax = 10 * MaxRetryCount;

            Adress16 = BroadcastAddress;

            // Reads and discards anything already waiting so that stale bytes do not mix into the
            // broadcast replies.
            receivedStr = _connection.GetResultWithoutDecoding();
            _connection.SendCommand(Cmd_Broadcast);

            response = string.Empty;

            // Polls every 100 ms and stops only after loopMax empty reads in a row, since any data
            // resets the count; MaxRetryCount 3 means about three seconds of silence. DoEvents
            // lets the window process messages while it waits.
            do
            {
                Thread.Sleep(100);
                Application.DoEvents();
                receivedStr = _connection.GetResultWithoutDecoding();
                if (receivedStr != null && receivedStr != string.Empty)
                {
                    response += receivedStr;
                    receiveCount = 0;
                }
                else
                    receiveCount++;

            } while (receiveCount != loopMax);

            // Parse response
            short[] result = new short[0];
            byte rCpar, rApar, rCh, rApc;
            short rAdr;
            int st = 0;
            int end;

            rApar = 0; rApc = 0; rCh = 0;
            rCpar = (byte)st;
            // Windows-1252 gives one byte per character, so byte index i lines up with character i
            // of response for the Substring below.
            byte[] responseBytes = System.Text.Encoding.GetEncoding(1252).GetBytes(response);
            for (int i = 0; i < response.Length; i++)
            {
                rCh = responseBytes[i];

                // The top two bits classify each byte: 00 opens a frame with the high six address
                // bits, 01 carries the low six bits, 11 is a check byte, and 10 is ignored.
                if ((rCh & 0xc0) == 0xc0)
                {
                    // rCpar holds the XOR of the frame's bytes so far; with its top bits forced to
                    // 11 it must equal this byte for the frame to count.
                    rCpar = (byte)((rCpar & 0b00111111) | 0b11000000);
                    if (rCpar == rCh)
                    {
                        // A high part of 2 and a low part of 5 give address 2 * 64 + 5 = 133.
                        rAdr = (short)((rApar << 6) + rApc);

                        Array.Resize(ref result, result.Length + 1);
                        result[result.Length - 1] = rAdr;

                        end = i - st;
                        // The logged text runs from the frame start up to, but not including, the
                        // check byte.
                        AddToQueue(response.Substring(st, end));
                    }
                }
                else if ((rCh & 0b11000000) == 0)
                {
                    // The reset runs before the XOR at the end of the loop, so this start byte is
                    // the first one folded in.
                    rCpar = 0;
                    rApar = (byte)(rCh & 0b00111111);
                    st = i;
                }
                else if ((rCh & 0b01000000) == 0b01000000)
                {
                    rApc = (byte)(rCh & 0b00111111);
                }

                rCpar = (byte)(rCpar ^ rCh);
            }


            return result;

        }

        /// <summary>
        /// A reply passes only when it has more than three characters and the character after the
        /// two address characters is the expected letter; null fails.
        /// </summary>
        bool IsResponseOK(string strRes, char OKChar)
        {
            if (strRes == null || strRes.Length <= 3 || strRes[2] != OKChar)
                return false;
            else
                return true;
        }

        /// <summary>
        /// Returns 0 both for a missing or short reply and for a payload that is not hex, so a
        /// result of 0 may also mean a failed read.
        /// </summary>
        public short GetDeviceId(short DeviceAddress)
        {
            Adress16 = DeviceAddress;

            string tmpStr = _connection.SendCommandAndGetResult(Cmd_GetDeviceId);

            AddToQueue(tmpStr);

            short r;
            if (tmpStr != null && tmpStr.Length > 3)
            {
                try
                {
                    // The payload runs from index 2 up to the last character and is parsed as hex;
                    // base-16 Convert accepts the 0x prefix.
                    r = Convert.ToInt16("0x" +
                        tmpStr.Substring(2,
                        tmpStr.Length - 3), 16);
                }
                catch
                {
                    r = 0;
                }
            }
            else
            {
                return 0;
            }
            return r;
        }

        public short GetAllDevicesId()
        {
            return GetDeviceId(BroadcastAddress);
        }

        public bool SetDeviceId(short DeviceAddress, short NewDeviceId)
        {
            Adress16 = DeviceAddress;

            // The new ID goes out as three upper-case hex digits, so 100 becomes 064.
            string tmpStr = _connection.SendCommandAndGetResult(
                            Cmd_SetDeviceId +
                            string.Format("{0:X3}", NewDeviceId).ToUpper());

            AddToQueue(tmpStr);

            return IsResponseOK(tmpStr, 'O');
        }

        public void SetAllDevicesId(short NewDeviceId)
        {
            SetDeviceId(BroadcastAddress, NewDeviceId);
        }

        public bool ResetDevice(short DeviceAddress)
        {
            Adress16 = DeviceAddress;

            string tmpStr = _connection.SendCommandAndGetResult(Cmd_ResetDevice);
            
            AddToQueue(tmpStr);

            return IsResponseOK(tmpStr, 'O');
        }

        public void ResetAllDevices()
        {
            ResetDevice(BroadcastAddress);
        }

        public short GetDeviceDelay(short DeviceAddress)
        {
            Adress16 = DeviceAddress;

            string tmpStr = _connection.SendCommandAndGetResult(Cmd_GetDeviceDelay);
            
            AddToQueue(tmpStr);

            short r;
            if (tmpStr != null && tmpStr.Length > 3)
            {
                try
                {
                    r = Convert.ToInt16("0x" +
                        tmpStr.Substring(2,
                        tmpStr.Length - 3), 16);
                }
                catch
                {
                    r = 0;
                }
            }
            else
            {
                return 0;
            }
            return r;
        }

        public short GetAllDevicesDelay()
        {
            return GetDeviceDelay(BroadcastAddress);
        }

        public bool SetDeviceDelay(short DeviceAddress, short NewDeviceDelay)
        {
            Adress16 = DeviceAddress;
            string tmpStr = _connection.SendCommandAndGetResult(
                            Cmd_SetDeviceDelay +
                            string.Format("{0:X2}", NewDeviceDelay).ToUpper());

            AddToQueue(tmpStr);

            return IsResponseOK(tmpStr, 'O');
        }

        public void SetAllDevicesDelay(short NewDeviceDelay)
        {
            SetDeviceDelay(BroadcastAddress, NewDeviceDelay);
        }

        /// <summary>
        /// No reply is read or logged for a shutdown.
        /// </summary>
        public void ShutdownDevice(short DeviceAddress)
        {
            Adress16 = DeviceAddress;
            _connection.SendCommand(Cmd_ShutdownDevice);
        }

        public void ShutdownAllDevices()
        {
            ShutdownDevice(BroadcastAddress);
        }

        public string GetDeviceTag(short DeviceAddress)
        {
            Adress16 = DeviceAddress;

            string tmpStr = _connection.SendCommandAndGetResult(Cmd_GetDeviceTag);

            AddToQueue(tmpStr);

            string r;
            if (tmpStr != null && tmpStr.Length > 3)
            {
                try
                {
                    int st, nd;
                    // The reply holds two hex digits and then four, joined in decimal as first *
                    // 100000 + rest, so "0C8707" reads back as 1234567.
                    st = Convert.ToInt32("0x" + tmpStr.Substring(2, 2), 16);
                    nd = Convert.ToInt32("0x" + tmpStr.Substring(4, 4), 16);

                    r = (st * 100000 + nd).ToString();
                }
                catch
                {
                    r = string.Empty;
                }
            }
            else
            {
                return string.Empty;
            }
            return r;
        }

        public string GetAllDevicesTag()
        {
            return GetDeviceTag(BroadcastAddress);
        }

        public bool SetDeviceTag(short DeviceAddress, int NewDeviceTag)
        {
            Adress16 = DeviceAddress;
            int st, nd;
            // Splits the decimal tag the way GetDeviceTag rebuilds it: 1234567 gives 12 and 34567,
            // sent as 0C and 8707.
            st = NewDeviceTag / 100000;
            nd = NewDeviceTag % 100000;
            // The command holds two hex digits of the first part and four of the rest.
            if (st > 0xFF || nd > 0xFFFF) return false;

            string tmpStr = _connection.SendCommandAndGetResult(
                            Cmd_SetDeviceTag +
                            string.Format("{0:X2}", st).ToUpper() +
                            string.Format("{0:X4}", nd).ToUpper());

            AddToQueue(tmpStr);

            return IsResponseOK(tmpStr, 'O');
        }

        public void SetAllDevicesTag(int NewDeviceTag)
        {
            SetDeviceTag(BroadcastAddress, NewDeviceTag);
        }

        public short GetDeviceVersion(short DeviceAddress)
        {
            Adress16 = DeviceAddress;
            
            string tmpStr = _connection.SendCommandAndGetResult(Cmd_GetDeviceVerion);

            AddToQueue(tmpStr);

            short r;
            if (tmpStr != null && tmpStr.Length > 3)
            {
                try
                {
                    r = Convert.ToInt16("0x" +
                        tmpStr.Substring(2,
                        tmpStr.Length - 3), 16);
                }
                catch
                {
                    r = 0;
                }
            }
            else
            {
                return 0;
            }
            return r;
        }

        public short GetAllDevicesVersion()
        {
            return GetDeviceVersion(BroadcastAddress);
        }

        public bool SetDeviceVersion(short DeviceAddress, short NewDeviceVersion)
        {
            Adress16 = DeviceAddress;
            string tmpStr = _connection.SendCommandAndGetResult(
                            Cmd_SetDeviceVersion +
                            string.Format("{0:X2}", NewDeviceVersion).ToUpper());

            AddToQueue(tmpStr);

            return IsResponseOK(tmpStr, 'L');
        }

        public void SetAllDevicesVersion(short NewDeviceVersion)
        {
            SetDeviceVersion(BroadcastAddress, NewDeviceVersion);
        }

        public bool RTCReset(short DeviceAddress)
        {
            Adress16 = DeviceAddress;
            string tmpStr = _connection.SendCommandAndGetResult(Cmd_RTCReset);

            AddToQueue(tmpStr);

            return IsResponseOK(tmpStr, 'Z');
        }

        public void RTCResetAll()
        {
            RTCReset(BroadcastAddress);
        }

        public bool Deselect(short DeviceAddress)
        {
            Adress16 = DeviceAddress;
            string tmpStr = _connection.SendCommandAndGetResult(Cmd_DeSelectDevice);

            AddToQueue(tmpStr);

            return IsResponseOK(tmpStr, 'G');
        }

        public void DeselectAll()
        {
            Deselect(BroadcastAddress);
        }

        public GPSRecord ReadRecord(short DeviceAddress)
        {
            GPSRecord clkRec = null;

            Adress16 = DeviceAddress;
            string tmpStr = _connection.SendCommandAndGetResult(Cmd_DeviceGetRecord);
            
            AddToQueue(tmpStr);
                        
            // A reply letter N means no record is available, so null is returned before any
            // parsing.
            if (IsResponseOK(tmpStr, 'N'))
                return null;

            if (tmpStr != null && tmpStr.Length > 3)
            {
                if (GPSRecord.TryParse("" +
                    tmpStr.Substring(3, tmpStr.Length - 4), out clkRec))
                    return clkRec;
                else
                    return null;
            }
            return null;
        }

        public GPSRecord AllDeviceReadRecord()
        {
            return ReadRecord(BroadcastAddress);
        }

        /// <summary>
        /// Advances only when a record was parsed, so a reply that fails to parse does not move the
        /// device past it.
        /// </summary>
        public GPSRecord GetRecord(short DeviceAddress)
        {
            GPSRecord r = ReadRecord(DeviceAddress);

            if (r != null)
                DeviceNextRecord(DeviceAddress);

            return r;
        }

        public GPSRecord AllDeviceGetRecord()
        {
            return GetRecord(BroadcastAddress);
        }

        public bool DeviceNextRecord(short DeviceAddress)
        {

            Adress16 = DeviceAddress;
            string tmpStr = _connection.SendCommandAndGetResult(Cmd_DeviceNextRecord);

            AddToQueue(tmpStr);            
            
            // Either O or N counts as success, so a device with no further record still returns
            // true.
            return IsResponseOK(tmpStr, 'O') ||
                IsResponseOK(tmpStr, 'N');
        }

        /// <summary>
        /// Unlike the other broadcast variants, this one sends without reading or logging a reply.
        /// </summary>
        public void AllDeviceNextRecord()
        {
            Adress16 = BroadcastAddress;
            _connection.SendCommand(Cmd_DeviceNextRecord);
        }

        public bool DeviceProgramMode(short DeviceAddress)
        {
            Adress16 = DeviceAddress;

            string tmpStr = _connection.SendCommandAndGetResult(Cmd_ProgramMode);

            AddToQueue(tmpStr);

            return IsResponseOK(tmpStr, 'W');
        }

        public void AllDevicesProgramMode()
        {
            DeviceProgramMode(BroadcastAddress);
        }

        public bool DeviceDisableGPS(short DeviceAddress)
        {
            Adress16 = DeviceAddress;

            string tmpStr = _connection.SendCommandAndGetResult(Cmd_DeviceDisableGPS);
            
            AddToQueue(tmpStr);
            
            return IsResponseOK(tmpStr, 'O');
        }

        public void AllDevicesDisableGPS()
        {
            DeviceDisableGPS(BroadcastAddress);
        }

        /// <summary>
        /// Setting this to null turns logging off, because AddToQueue then returns at once.
        /// </summary>
        public Queue<string> RecivedDataQueue
        {
            get { return _recivedDataQueue; }
            set { _recivedDataQueue = value; }
        }

        /// <summary>
        /// Entries read "A:address D:payload", with the address rebuilt from the low six bits of
        /// the first two characters; bits 63 and 63 give 4095. Strings shorter than three
        /// characters throw and are logged as "E:" plus the raw text.
        /// </summary>
        void AddToQueue(string strData)
        {
            if (RecivedDataQueue == null)
                return;

            if (strData == null || strData == string.Empty)
                return;

            try
            {
                byte a = (byte)(strData[0] & 0b00111111);
                byte b = (byte)(strData[1] & 0b00111111);
                
                short address = (short)((a << 6) + b);

                RecivedDataQueue.Enqueue("A:" + address.ToString() + " D:" +
                    strData.Substring(2, strData.Length - 3));
            }
            catch
            {
                RecivedDataQueue.Enqueue("E:" + strData);
            }
        }

    }
}
