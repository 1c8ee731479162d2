/*
 * Drives a fingerprint module over a Connection by building hex command strings (a 2-character
 * code, an 8-character Param, an 8-character Size and a flag) and parsing each fixed-length reply
 * with SensorRecord.Parse. Simple commands send one request and read one header. Bulk reads of
 * user lists, templates and images use one of two paths: a plain path that reads a single block
 * ending in DataEndByte, or an extended path, SendCommandAndGetResultExtended, that pulls
 * checksummed packets and answers each one with an accept or reject flag. On serial connections
 * the plain path is tried first, and after its first failure this instance uses the extended path
 * from then on. Prepare should run before extended transfers, because LoadVersion sets the
 * firmware version that their cancel check compares.
 */
using System;
using System.Collections.Generic;
using System.Text;
using System.Windows.Forms;
using System.Drawing;

namespace TorleTor
{
    /// <summary>
    /// Derives from Reader: _connection and _operationCanceled are not declared here, so they come
    /// from that base. The constructor and Prepare set up the state the other members rely on.
    /// </summary>
    public class Sensor : Reader
    {
        /// <summary>
        /// Length passed to every read of a reply header; SensorRecord.Parse and
        /// SensorRecordEx.Parse consume results of this length.
        /// </summary>
        private const int SensorPacketSize = 13;
        /// <summary>
        /// The user-input timeout in seconds that Prepare sets.
        /// </summary>
        private const int DefaultUserInputTimeout = 10;
        /// <summary>
        /// The byte that must end every raw data block sent or received.
        /// </summary>
        private const byte DataEndByte = 10;
        /// <summary>
        /// Default maxPacketSize for extended transfers when the caller gives none; it is appended
        /// after the code and Param of the command.
        /// </summary>
        private const int ExCommandPacketSize = 512;
        /// <summary>
        /// Set by a failed plain-mode read in GetUserTemplates or GetFingerPrintImage and never
        /// cleared, so this instance stays on the extended path for every later call.
        /// </summary>
        private bool _useExtendedMode = false;
        /// <summary>
        /// True only while SendCommandAndGetResultWithUserInputTimeout runs; CancelOperation checks
        /// it to decide whether to abort the pending connection read.
        /// </summary>
        private bool _isInSendCommandAndGetResultWithUserInputTimeout = false;
        /// <summary>
        /// Stays null until LoadVersion gets a Success reply; SendCommandAndGetResultExtended
        /// compares it with "1.8" once a cancel is pending.
        /// </summary>
        private string _firmwareVer = null;
        private SensorType _sensorType;
        private string _sensorVersion;
        /// <summary>
        /// _imageFormat, _isFreeScan and _enrollMode are only local choices until ApplySettings
        /// sends them to the module.
        /// </summary>
        private ImageFormat _imageFormat = TorleTor.ImageFormat.Binary;
        private bool _isFreeScan = false;
        private SensorEnrollMode _enrollMode = SensorEnrollMode.OneTime;
        /// <summary>
        /// Seconds that GetUserInputTimeout adds to the read timeout; it starts at 30 and changes
        /// only when the module accepts SetUserInputTimeout.
        /// </summary>
        private int _userInputTimeout = 30;

        public event System.ComponentModel.ProgressChangedEventHandler ProgressChanged;

        #region Built-in
        public Sensor(Connection connection, ProtocolType protocolType)
        {
            // Takes the connection from ConnectionFactory and registers this sensor as its Owner
            // before the protocol is selected.
            _connection = ConnectionFactory.CreateConnection(connection);
            _connection.Owner = this;
            SetProtocol(protocolType, 1);
        }
        #endregion

        /// <summary>
        /// Sends a command whose reply waits for a finger, so the read timeout is raised to
        /// GetUserInputTimeout for the call and restored on both success and failure.
        /// CancelOperation can abort the wait while it runs.
        /// </summary>
        private byte[] SendCommandAndGetResultWithUserInputTimeout(string command, int resultLength)
        {
            try
            {
                // Set before the connection call so a CancelOperation issued during the wait
                // reaches _connection.CancelOperation; the finally block clears it even when the
                // call throws.
                _isInSendCommandAndGetResultWithUserInputTimeout = true;
                // Saved so the caller's timeout comes back afterward. For example, ReadTimeout
                // 2000 and _userInputTimeout 10 give 12000 ms during the wait.
                int initialReadTimeOut = _connection.ReadTimeout;
                _connection.ReadTimeout = GetUserInputTimeout();
                byte[] data;
                try
                {
                    _connection.SendCommandAndGetResult(command, out data, resultLength);
                    _connection.ReadTimeout = initialReadTimeOut;
                }
                catch (Exception ex)
                {
                    // Restored before the cancel exchange below, so those follow-up reads use the
                    // normal timeout rather than the long one.
                    _connection.ReadTimeout = initialReadTimeOut;
                    // After a cancel, command 60 is sent and its reply is read. When that reply
                    // says Canceled, a second header is read too. This takes those replies off the
                    // connection so the next command does not read them.
                    if (ex is OperationCanceledException)
                    {
                        //operation canceled

                        string result2 = _connection.SendCommandAndGetResult("60" +
                            "00000000" + //Param
                            "00000000" + //Size
                            "00", //DataPart
                            SensorPacketSize);

                        SensorRecord sensorRecord2 = SensorRecord.Parse(result2);
                        if (sensorRecord2.ScanState == ScanState.Canceled)
                        {
                            result2 = _connection.GetResult(SensorPacketSize);
                            sensorRecord2 = SensorRecord.Parse(result2);
                            if (sensorRecord2.ScanState == ScanState.Success)
                            {
                                throw;
                            }
                        }
                    }
                    // Every path rethrows the original exception. If the cancel exchange itself
                    // throws, that newer exception propagates instead.
                    throw;
                }
                return data;
            }
            finally
            {
                _isInSendCommandAndGetResultWithUserInputTimeout = false;
            }
        }

        /// <summary>
        /// Runs one extended transfer. It sends the command with the packet size and flag appended
        /// and reads a header whose Size describes the data. It then reads packets, each made of a
        /// SensorRecordEx header, a body and a 4-byte checksum, and answers 83 to accept or 82 to
        /// reject each one. One retries counter is shared by both loops, so RetryCount bounds all
        /// failures in one call together.
        /// </summary>
        private byte[] SendCommandAndGetResultExtended(string command, int maxPacketSize, int flag, ProgressBar progressBar, bool CalculateDataSizeInExMode, out int ExModePacketSize)
        {
            // command already holds the code and Param. For example, maxPacketSize 512 appends
            // "00020000" and flag 1 appends "01".
            string commandEx = command + Format(maxPacketSize) + FormatFlag(flag);
            int retries = 0;
            ExModePacketSize = 0;
            byte[] data = null;
            uint dataChecksum;
            uint calculatedChecksum;
            string ackNackPacket;

            // Declared outside the loops, so the progress bar Maximum is taken from the first
            // packet header only, even after the whole command is resent.
            bool enterProgMode = true;
            // Cleared at the start so a cancel left over from an earlier operation does not stop
            // this transfer.
            _operationCanceled = false;
            while (true)
            {
                try
                {
                    //Send the command with the packet size
                    string result = _connection.SendCommandAndGetResult(commandEx, SensorPacketSize);
                    SensorRecord sensorRecord = SensorRecord.Parse(result);
                    if (sensorRecord.ScanState == ScanState.Success)
                    {
                        // A Success header with Size 0 means there is no data, and null is
                        // returned before any packet is read.
                        if (sensorRecord.Size == 0) return null;

                        if (progressBar != null)
                        {
                            progressBar.Value = 0;
                            progressBar.Minimum = 0;
                        }

                        // In this mode Size packs the packet count in its upper 16 bits and the
                        // per-packet length in the lower 16. For example, Size 0x00030200 gives 3
                        // packets of 512 bytes and a 1536-byte buffer. ExModePacketSize hands that
                        // length back so callers can split the data.
                        if (CalculateDataSizeInExMode)
                        {
                            ExModePacketSize = sensorRecord.Size & 0xFFFF;
                            data = new byte[(sensorRecord.Size >> 16) * ExModePacketSize];
                        }
                        else
                        {
                            // Otherwise Size is the total byte count, and packets are appended
                            // until NumberOfDataPackets have arrived.
                            data = new byte[sensorRecord.Size];
                        }

                        int dataOffset = 0;
                        int packetNum = 0;
                        SensorRecordEx sensorRecordEx = null;
                        while (true)
                        {
                            try
                            {
                                result = _connection.GetResult(SensorPacketSize);
                                sensorRecordEx = SensorRecordEx.Parse(result);
                                if (enterProgMode && progressBar != null)
                                {
                                    progressBar.Maximum = sensorRecordEx.NumberOfDataPackets;
                                    enterProgMode = false;
                                }

                                // Starting with unequal values means a short body or a short
                                // checksum read counts as a mismatch, so the packet is rejected.
                                dataChecksum = 1;
                                calculatedChecksum = 2;
                                byte[] dataPart;
                                _connection.GetResult(out dataPart, (int)sensorRecordEx.SizeOfDataBody);
                                if (dataPart.Length == sensorRecordEx.SizeOfDataBody)
                                {
                                    byte[] checksum;
                                    _connection.GetResult(out checksum, 4);
                                    if (checksum.Length == 4)
                                    {
                                        // The checksum arrives little-endian, with byte 0 as the
                                        // lowest.
                                        dataChecksum = ((uint)checksum[0]) |
                                                       ((uint)checksum[1] << 8) |
                                                       ((uint)checksum[2] << 16) |
                                                       ((uint)checksum[3] << 24);

                                        // The calculated value is the plain sum of the body bytes
                                        // and wraps past uint.MaxValue in the default unchecked
                                        // context.
                                        calculatedChecksum = 0;
                                        for (int i = 0; i < sensorRecordEx.SizeOfDataBody; i++)
                                        {
                                            calculatedChecksum += dataPart[i];
                                        }
                                    }
                                }
                                // Lets pending window messages run between packets, so UI events
                                // such as a CancelOperation call can be handled during a long
                                // transfer.
                                Application.DoEvents();

                                // The cancel check applies only when the firmware string compares
                                // at or above "1.8"; on older firmware a cancel is ignored and the
                                // transfer runs to the end. _firmwareVer must already be loaded
                                // when a cancel is pending.
                                if (dataChecksum != calculatedChecksum || (_operationCanceled && (_firmwareVer.CompareTo("1.8") >= 0)))
                                {
                                    ackNackPacket = "82";
                                }
                                else
                                {
                                    ackNackPacket = "83";
                                }
                                // The answer reuses command (code and Param) with a zero Size and
                                // the accept or reject flag. It is sent before either exception
                                // below, so the module gets an answer for every packet it sent.
                                _connection.SendCommand(
                                    command + //CMD and Param
                                        "00000000" + //Size
                                        ackNackPacket); //Flag: 83 accepts the packet, 82 rejects it

                                if (_operationCanceled && (_firmwareVer.CompareTo("1.8") >= 0))
                                {
                                    throw new OperationCanceledException();
                                }

                                if (ackNackPacket == "82")
                                {
                                    // A rejected packet leaves the inner loop through the rethrow
                                    // below and lands in the outer catch. There the input buffer
                                    // is cleared and the whole command is sent again if retries
                                    // remain.
                                    throw new InvalidRecordException(String.Empty);
                                }

                                // Packets are appended in arrival order at the running offset.
                                dataPart.CopyTo(data, dataOffset);
                                dataOffset += dataPart.Length;
                                packetNum++;
                                if (progressBar != null)
                                {
                                    progressBar.Value = packetNum;
                                }
                                // The count is compared with the most recent header's
                                // NumberOfDataPackets.
                                if (packetNum == sensorRecordEx.NumberOfDataPackets)
                                {
                                    break;
                                }
                            }
                            catch (InvalidRecordException)
                            {
                                throw;
                            }
                            catch (OperationCanceledException)
                            {
                                throw;
                            }
                            catch
                            {
                                // Other failures, such as a read timeout, count one retry and go
                                // on to read the next packet header without resending the command.
                                ++retries;
                                if (retries >= _connection.RetryCount)
                                {
                                    throw new InvalidDataInRecordException("");
                                }
                            }
                        }
                        return data;
                    }
                    else
                    {
                        // A first header that is not Success becomes an exception here, so the
                        // outer catch retries the command.
                        throw new InvalidDataInRecordException("");
                    }
                }
                catch (OperationCanceledException)
                {
                    throw;
                }
                catch
                {
                    // Catches header parse failures, a first header that is not Success, and
                    // rejected packets. Below RetryCount it clears the input buffer and sends the
                    // command again from the start; a fresh buffer is then allocated, so data read
                    // before the failure is discarded.
                    ++retries;
                    if (retries < _connection.RetryCount)
                    {
                        _connection.ClearInputBuffer();
                    }
                    else
                    {
                        throw new InvalidDataInRecordException("");
                    }
                }
            }
        }

        /// <summary>
        /// Plain-mode user list (command 18). The reply header's Param is the user count, and the
        /// block that follows holds 4 bytes per user plus the end byte.
        /// </summary>
        private List<int> GetUserIDs()
        {
            string command = "18" + //CMD
                         "00000000" + //Param
                         "00000000" + //Size
                         "00"; //DataPart

            string result = _connection.SendCommandAndGetResult(command, SensorPacketSize);
            SensorRecord sensorRecord = SensorRecord.Parse(result);

            byte[] data;
            // Reads Param * 4 + 1 bytes. For example, Param 3 reads 13 bytes, which become 12 once
            // the end byte is dropped; Param 0 reads only the end byte and gives an empty list.
            _connection.GetResult(out data, (sensorRecord.Param * 4) + 1);
            if (data[data.Length - 1] != DataEndByte)
            {
                // A block without the end byte is reported with its bytes decoded as code page
                // 1252 text in the exception message.
                throw new InvalidRecordException(Encoding.GetEncoding(1252).GetString(data));
            }
            Array.Resize(ref data, data.Length - 1);

            List<int> users = new List<int>(sensorRecord.Param * 4);
            // Each ID is read through ReverseBytesOrderAndConvertToHexString, given the index of
            // the group's last byte (i + 3). The resulting text goes to Convert.ToInt32 without a
            // base, so it is parsed as decimal.
            for (int i = 0; i < data.Length - 1; i += 4)
            {
                users.Add(Convert.ToInt32(SensorRecord.ReverseBytesOrderAndConvertToHexString(data, i + 3)));
            }

            return users;
        }

        /// <summary>
        /// Extended user list (command 86). Each user takes 8 bytes: the ID in bytes 0 to 3 and
        /// packed settings in bytes 4 and 5. A reply with Size 0 gives an empty list, not null.
        /// </summary>
        private List<SensorUser> GetUserIDsEx(int maxPacketSize, ProgressBar progressBar)
        {
            int ExModePacketSize;
            byte[] data = SendCommandAndGetResultExtended("86" + "00000000", maxPacketSize, 00, progressBar, false, out ExModePacketSize);
            if (data == null)
                return new List<SensorUser>();

            List<SensorUser> users = new List<SensorUser>(data.Length / 8);
            for (int i = 0; i < data.Length - 1; i += 8)
            {
                SensorUser user = new SensorUser ();
                user.UserId = Convert.ToInt32(SensorRecord.ReverseBytesOrderAndConvertToHexString(data, i + 3));

                // Byte 4 splits into nibbles, so 0x35 gives SecurityLevel 3 and Duress 5.
                byte temp = data[i + 4];
                user.SecurityLevel = (byte)(temp >> 4);
                user.Duress = (byte)(temp & 0x0F);

                // Byte 5 holds the top 2 bits, the next 2 bits and the low 4 bits. For example,
                // 0xA7 (1010 0111) gives AuthenticationMode 2, AdministrationLevel 2 and SubID 7.
                temp = data[i + 5];
                user.AuthenticationMode =(byte)(temp >> 6);
                temp &= 0x3F;
                user.AdministrationLevel = (byte)(temp >> 4);
                user.SubID = (byte)(temp & 0x0F);

                users.Add(user);
            }

            return users;
        }

        /// <summary>
        /// The overloads fill in ExCommandPacketSize for the packet size and null for the progress
        /// bar.
        /// </summary>
        private List<SensorUser> GetUserIDsEx(int maxPacketSize)
        {
            return GetUserIDsEx(maxPacketSize, null);
        }

        private List<SensorUser> GetUserIDsEx(ProgressBar progressBar)
        {
            return GetUserIDsEx(ExCommandPacketSize, progressBar);
        }

        private List<SensorUser> GetUserIDsEx()
        {
            return GetUserIDsEx(ExCommandPacketSize);
        }

        /// <summary>
        /// Plain-mode template read (command 14). Each template arrives as Size bytes of the
        /// current header plus the end byte, and another header follows until one reports Success.
        /// Returns null when the first header says Not_Found, whereas the extended path returns an
        /// empty list.
        /// </summary>
        private List<byte[]> GetTemplates(int id)
        {
            string command = "14" + //CMD
                             FormatID(id) + //Param
                             "00000000" + //Size
                             "00"; //DataPart

            string result = _connection.SendCommandAndGetResult(command, SensorPacketSize);
            SensorRecord sensorRecord = SensorRecord.Parse(result);

            if (sensorRecord.ScanState != ScanState.Not_Found)
            {
                List<byte[]> templates = new List<byte[]>();
                while (true)
                {
                    byte[] tempData;
                    _connection.GetResult(out tempData, sensorRecord.Size + 1);
                    if (tempData[tempData.Length - 1] != DataEndByte)
                    {
                        throw new InvalidRecordException(Encoding.GetEncoding(1252).GetString(tempData));
                    }
                    Array.Resize(ref tempData, tempData.Length - 1);
                    templates.Add(tempData);
                    // Any state other than Success is taken to mean more templates follow, so the
                    // next header is read.
                    if (sensorRecord.ScanState == ScanState.Success)
                    {
                        break;
                    }

                    result = _connection.GetResult(SensorPacketSize);
                    sensorRecord = SensorRecord.Parse(result);
                }

                return templates;
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Extended template read (command 89). The data comes back as equal packets of
        /// ExModePacketSize bytes, and each packet becomes one template; for example, 1536 bytes
        /// with a packet size of 512 give three templates.
        /// </summary>
        private List<byte[]> GetTemplatesEx(int id, int maxPacketSize, int flag, ProgressBar progressBar)
        {
            int ExModePacketSize;
            byte[] data = SendCommandAndGetResultExtended("89" + FormatID(id), maxPacketSize, flag, progressBar, true, out ExModePacketSize);
            List<byte[]> templates = new List<byte[]>();
            if (data != null)
            {
                int index = 0;
                // A null reply leaves the list empty. The split relies on the buffer length being
                // count times packet length, as SendCommandAndGetResultExtended allocates it in
                // this mode.
                while (index < data.Length - 1)
                {
                    byte[] template = new byte[ExModePacketSize];
                    Array.Copy(data, index, template, 0, ExModePacketSize);
                    templates.Add(template);
                    index += ExModePacketSize;
                }
            }

            return templates;
        }

        /// <summary>
        /// The overloads default the flag to 0, the packet size to ExCommandPacketSize and the
        /// progress bar to null.
        /// </summary>
        private List<byte[]> GetTemplatesEx(int id, int maxPacketSize)
        {
            return GetTemplatesEx(id, maxPacketSize, 0, null);
        }

        private List<byte[]> GetTemplatesEx(int id, ProgressBar progressBar)
        {
            return GetTemplatesEx(id, ExCommandPacketSize, 0, progressBar);
        }

        private List<byte[]> GetTemplatesEx(int id)
        {
            return GetTemplatesEx(id, ExCommandPacketSize);
        }

        /// <summary>
        /// Plain-mode image read (command 20). The header's Size is the image length, and Size + 1
        /// bytes are read so the end byte is included. Returns null on any state other than
        /// Success.
        /// </summary>
        private byte[] GetImage(ProgressBar progressBar)
        {
            string command = "20" + //CMD
                         "00000000" + //Param
                         "00000000" + //Size
                         "00"; //DataPart

            try
            {
                string result = _connection.SendCommandAndGetResult(command, SensorPacketSize);
                SensorRecord sensorRecord = SensorRecord.Parse(result);
                if (sensorRecord.ScanState == ScanState.Success)
                {
                    if (progressBar != null)
                    {
                        progressBar.Value = 0;
                        progressBar.Minimum = 0;
                        // Maximum counts the end byte too. The bar is handed to the connection for
                        // the GetResult read, and the finally block detaches it even on failure.
                        progressBar.Maximum = sensorRecord.Size + 1;
                        _connection.ProgressBar = progressBar;
                    }

                    byte[] data;
                    _connection.GetResult(out data, sensorRecord.Size + 1);
                    if (data[data.Length - 1] != DataEndByte)
                    {
                        throw new InvalidRecordException(Encoding.GetEncoding(1252).GetString(data));
                    }
                    Array.Resize(ref data, data.Length - 1);
                    return data;
                }
                else
                {
                    return null;
                }
            }
            finally
            {
                _connection.ProgressBar = null;
            }
        }

        private byte[] GetImage()
        {
            return GetImage(null);
        }

        /// <summary>
        /// Extended image read (command 84), with Size used as a total byte count. Returns null
        /// when the module sends no data.
        /// </summary>
        private byte[] GetImageEx(int maxPacketSize, ProgressBar progressBar)
        {
            int ExModePacketSize;
            return SendCommandAndGetResultExtended("84" + "00000000", maxPacketSize, 00, progressBar, false, out ExModePacketSize);
        }

        private byte[] GetImageEx(int maxPacketSize)
        {
            return GetImageEx(maxPacketSize, null);
        }

        private byte[] GetImageEx(ProgressBar progressBar)
        {
            return GetImageEx(ExCommandPacketSize, progressBar);
        }

        private byte[] GetImageEx()
        {
            return GetImageEx(ExCommandPacketSize);
        }

        /// <summary>
        /// Turns a hex string into bytes, two characters per byte, in order; "04010000" becomes 4,
        /// 1, 0, 0.
        /// </summary>
        private byte[] ConvertLittleEndianToDecimalByteArray(string value)
        {
            //Valid only if value.length is even
            byte[] output = new byte[value.Length / 2];
            int index = 0;
            for (int i = 0; i < value.Length - 1; i += 2)
            {
                output[index] = Convert.ToByte(value.Substring(i, 2), 16);
                ++index;
            }
            return output;
        }

        /// <summary>
        /// Builds the image block that the module accepts. It has a 28-byte header of seven 4-byte
        /// little-endian fields, then the pixels, then an end byte equal to 10. For example, an 8×2
        /// binary image gives 16/8 + 29 = 31 bytes.
        /// </summary>
        private byte[] ConvertToImageData(Bitmap bitmap, ImageFormat imageFormat)
        {
            // Each buffer holds the pixel bytes plus 29: 28 header bytes and the end byte at the
            // last index.
            int imageSize = bitmap.Width * bitmap.Height;
            byte[] imageData;
            switch (imageFormat)
            {
                case ImageFormat.Binary:
                    imageData = new byte[imageSize / 8 + 29];
                    break;
                case ImageFormat.Gray:
                    imageData = new byte[imageSize + 29];
                    break;
                case ImageFormat.Gray4Bit:
                    imageData = new byte[imageSize / 2 + 29];
                    break;
                default:
                    imageData = new byte[imageSize + 29];
                    break;
            }

            //Make image header info
            byte[] tempBytes = new byte[4];
            string tempString;
            // Each header field goes through Format and back to bytes, giving 4 little-endian
            // bytes. Width 260 becomes hex "104", then "04010000", then bytes 4, 1, 0, 0.
            tempString = Format(bitmap.Width); //16-bit unsigned binary, liittle-endian - width of image
            tempBytes = ConvertLittleEndianToDecimalByteArray(tempString);
            Array.Copy(tempBytes, 0, imageData, 0, 4);
            tempString = Format(bitmap.Height); //16-bit unsigned binary, liittle-endian - height of image
            tempBytes = ConvertLittleEndianToDecimalByteArray(tempString);
            Array.Copy(tempBytes, 0, imageData, 4, 4);
            tempString = Format(0); //16-bit unsigned binary, lIttle-endian - horizontal resolution
            tempBytes = ConvertLittleEndianToDecimalByteArray(tempString);
            Array.Copy(tempBytes, 0, imageData, 8, 4);
            tempString = Format(0); //16-bit unsigned binary, lIttle-endian - vertical resolution
            tempBytes = ConvertLittleEndianToDecimalByteArray(tempString);
            Array.Copy(tempBytes, 0, imageData, 12, 4);
            // The format field stores the enum value minus 48; ConvertToBitmap adds 48 back when
            // it reads the field.
            tempString = Format(((int)imageFormat) - 48); //1-octet unsigned binary, (1: binary, 2:gray - scale, 4: gray - scale 4bit) -format
            tempBytes = ConvertLittleEndianToDecimalByteArray(tempString);
            Array.Copy(tempBytes, 0, imageData, 16, 4);
            tempString = Format(imageSize); //32-bit unsigned binary, littLe-endian - size of image
            tempBytes = ConvertLittleEndianToDecimalByteArray(tempString);
            Array.Copy(tempBytes, 0, imageData, 20, 4);
            tempString = Format(0); //16-bit unsigned binary, lIttle-endian - compression type
            tempBytes = ConvertLittleEndianToDecimalByteArray(tempString);
            Array.Copy(tempBytes, 0, imageData, 24, 4);

            //Make image information
            int pos = 28;
            switch (imageFormat)
            {
                // Binary packs 8 pixels per byte, leftmost pixel in the highest bit, with black as
                // 1 and any other color as 0. The width must be a multiple of 8, or GetPixel is
                // asked for a column past the edge and throws.
                case ImageFormat.Binary:
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        for (int x = 0; x < bitmap.Width; x += 8)
                        {
                            byte eightPixels = 0;
                            for (int i = 0; i < 8; i++)
                            {
                                eightPixels <<= 1;
                                if (bitmap.GetPixel(x + i, y).ToArgb() == Color.Black.ToArgb())
                                {
                                    eightPixels |= 1;
                                }
                            }
                            imageData[pos] = eightPixels;
                            ++pos;
                        }
                    }
                    break;
                case ImageFormat.Gray:
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        for (int x = 0; x < bitmap.Width; x++)
                        {
                            // Gray keeps only the blue channel of each pixel.
                            imageData[pos] = bitmap.GetPixel(x, y).B;
                            ++pos;
                        }
                    }
                    break;
                // 4-bit gray puts the upper nibble of the left pixel's blue value in the high half
                // of the byte and that of the right pixel in the low half. With an odd width the
                // last column is left out.
                case ImageFormat.Gray4Bit:
                    for (int y = 0; y < bitmap.Height; y++)
                    {
                        int k = 0;
                        for (int x = 0; x < bitmap.Width / 2; x++)
                        {
                            Color color1 = bitmap.GetPixel(k, y);
                            byte pixcel = (byte)(color1.B & 0xF0);
                            pixcel |= (byte)((bitmap.GetPixel(k + 1, y).B & 0xF0) >> 4);
                            imageData[pos] = pixcel;
                            k += 2;
                            ++pos;
                        }
                    }
                    break;
            }
            // Every format ends with DataEndByte; EnrollByImage sends Length - 1 as Size, so this
            // byte is not counted.
            imageData[imageData.Length - 1] = DataEndByte;
            return imageData;
        }

        private string MakeLittleEndian(string s)
        {
            return MakeLittleEndian(s, 4);
        }

        /// <summary>
        /// Pads s with zeros to length * 2 characters, then emits its character pairs from last to
        /// first. For example, "1a2b" with length 4 becomes "00001a2b" and then "2b1a0000". Longer
        /// input is not cut down to length.
        /// </summary>
        private string MakeLittleEndian(string s, int length)
        {
            s = s.PadLeft(length * 2, '0');
            string retvalue = string.Empty;
            for (int i = s.Length - 1; i > 0; i -= 2)
            {
                retvalue += s.Substring(i - 1, 2);
            }
            return retvalue;
        }

        /// <summary>
        /// Hex value as a 4-byte little-endian field: 512 gives "00020000".
        /// </summary>
        private string Format(int input)
        {
            return MakeLittleEndian(Convert.ToString(input, 16));
        }

        /// <summary>
        /// Hex value as one byte: 110 gives "6e". Values above 255 produce more than two
        /// characters.
        /// </summary>
        private string FormatFlag(int input)
        {
            return MakeLittleEndian(Convert.ToString(input, 16), 1);
        }

        /// <summary>
        /// Uses the decimal digits of the ID as hex digits: 12 gives "12000000", while Format(12)
        /// gives "0c000000".
        /// </summary>
        private string FormatID(int input)
        {
            return MakeLittleEndian(input.ToString());
        }

        /// <summary>
        /// Writes a parameter and, only when the module reports Success, sends command 02 so the
        /// value is saved. The save reply's state is not checked, so true only means the write
        /// succeeded.
        /// </summary>
        private bool SaveParameter(int id, int value)
        {
            if (WriteParameter(id, value) == ScanState.Success)
            {
                SaveSystemParameters();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Parameter write (command 01). The value goes in the Size field and the parameter ID in
        /// the flag position.
        /// </summary>
        private ScanState WriteParameter(int id, int value)
        {
            string command = "01" + //CMD
                             "00000000" + //Param
                             Format(value) + //Size
                             FormatFlag(id); //DataPart

            string result = _connection.SendCommandAndGetResult(command, SensorPacketSize);
            SensorRecord sensorRecord = SensorRecord.Parse(result);
            return sensorRecord.ScanState;
        }

        /// <summary>
        /// Command 02 carries a two-byte zero flag field, unlike the single "00" in most other
        /// commands.
        /// </summary>
        private ScanState SaveSystemParameters()
        {
            string command = "02" + //CMD
                             "00000000" + //Param
                             "00000000" + //Size
                             "0000"; //DataPart

            string result = _connection.SendCommandAndGetResult(command, SensorPacketSize);
            SensorRecord sensorRecord = SensorRecord.Parse(result);
            return sensorRecord.ScanState;
        }

        /// <summary>
        /// Parameter read (command 03). The value comes back in the header's Size. The reply state
        /// is not checked, so a failed read returns whatever Size was parsed.
        /// </summary>
        private int ReadParameter(int id)
        {
            string command = "03" + //CMD
                             "00000000" + //Param
                             "00000000" + //Size
                             FormatFlag(id); //DataPart

            string result = _connection.SendCommandAndGetResult(command, SensorPacketSize);
            SensorRecord sensorRecord = SensorRecord.Parse(result);

            return sensorRecord.Size;
        }

        /// <summary>
        /// With checkResult, the reply must report Scan_Success, a different state from the Success
        /// other commands check. Without it, the command is only sent and true comes back at once.
        /// </summary>
        private bool ResetModule(bool checkResult)
        {
            string command = "D0" + //CMD
                             "00000000" + //Param
                             "00000000" + //Size
                             "0000"; //DataPart
            if (checkResult)
            {
                string result = _connection.SendCommandAndGetResult(command, SensorPacketSize);
                SensorRecord sensorRecord = SensorRecord.Parse(result);

                return (sensorRecord.ScanState == ScanState.Scan_Success);
            }
            else
            {
                _connection.SendCommand(command);
                return true;
            }
        }

        /// <summary>
        /// Polls IsBusy every 50 ms until one call returns without throwing, giving up after
        /// ReadTimeout milliseconds per round and RetryCount rounds. Any reply counts as ready,
        /// whatever IsBusy returns. Returns false when no round succeeds.
        /// </summary>
        private bool WaitForSensorToBeReady()
        {
            bool ready = false;
            for (int i = 0; i < _connection.RetryCount; i++)
            {
                int startTickCount = Environment.TickCount;
                while (true)
                {
                    try
                    {
                        IsBusy();
                        ready = true;
                        break;
                    }
                    catch {}

                    bool timeout = false;
                    int currentTickCount = Environment.TickCount;
                    // Environment.TickCount wraps from int.MaxValue to int.MinValue, and the
                    // unchecked difference still gives elapsed milliseconds. For example, start
                    // int.MaxValue - 10 and now int.MinValue + 39 give 50. Equal counts leave
                    // timeout false.
                    if (currentTickCount > startTickCount)
                    {
                        timeout = (currentTickCount - startTickCount) >= _connection.ReadTimeout;
                    }
                    else if (currentTickCount < startTickCount)
                    {
                        timeout = unchecked(currentTickCount - startTickCount) >= _connection.ReadTimeout;
                    }
                    if (timeout)
                    {
                        break;
                    }
                    System.Threading.Thread.Sleep(50);
                }

                if (ready)
                {
                    break;
                }
            }
            return ready;
        }

        /// <summary>
        /// Milliseconds: the user wait in seconds plus the current read timeout, so the time
        /// allowed for the finger comes on top of the normal transfer time.
        /// </summary>
        private int GetUserInputTimeout()
        {
            return _userInputTimeout * 1000 + _connection.ReadTimeout;
        }

        /// <summary>
        /// Casts parameter 104 to SensorType without a range check.
        /// </summary>
        private void LoadSensorType()
        {
            _sensorType = (SensorType)this.ReadParameter(104);
        }

        /// <summary>
        /// Reads parameter 110 and builds the version text from single characters of the raw reply
        /// string, not from the parsed record. result[9] and result[6] pick two-digit codes, and
        /// result[8] and result[7] form the firmware version. For example, 'B', 'C', '1' and '8' at
        /// indexes 9, 6, 8 and 7 give a name ending in "3520 V1.8" and _firmwareVer "1.8". Letters
        /// outside the switch cases add nothing.
        /// </summary>
        private void LoadVersion()
        {
            string command = "03" + //CMD
                             "00000000" + //Param
                             "00000000" + //Size
                             FormatFlag(110); //DataPart

            string result = _connection.SendCommandAndGetResult(command, SensorPacketSize);
            SensorRecord sensorRecord = SensorRecord.Parse(result);

            if (sensorRecord.ScanState == ScanState.Success)
            {
                string sensorVersion = "SFM";
                switch (result[9])
                {
                    case 'A':
                        sensorVersion += "30";
                        break;
                    case 'B':
                        sensorVersion += "35";
                        break;
                }
                switch (result[6])
                {
                    case 'A':
                        sensorVersion += "00";
                        break;
                    case 'B':
                        sensorVersion += "10";
                        break;
                    case 'C':
                        sensorVersion += "20";
                        break;
                    case 'D':
                        sensorVersion += "30";
                        break;
                    case 'E':
                        sensorVersion += "40";
                        break;
                    case 'F':
                        sensorVersion += "50";
                        break;
                }
                _firmwareVer = result[8] + "." + result[7];
                sensorVersion += " V" + _firmwareVer;

                _sensorVersion = sensorVersion;
            }
            else
            {
                // A failed read leaves _firmwareVer as it was, which is null if it was never
                // loaded.
                _sensorVersion = string.Empty;
            }
        }
        /// <summary>
        /// Sets the flag that extended transfers check between packets. Only a wait inside
        /// SendCommandAndGetResultWithUserInputTimeout is also cut off at the connection;
        /// EnrollByImage's long read does not set that state, so it is not interrupted.
        /// </summary>
        public override void CancelOperation()
        {
            _operationCanceled = true;
            if (_isInSendCommandAndGetResultWithUserInputTimeout)
            {
                _connection.CancelOperation();
            }
        }
        /// <summary>
        /// Command 04. A reply that is not Success clears the input buffer and asks once more.
        /// Returns whether the last reply's Param equals 52. Read failures throw, and
        /// WaitForSensorToBeReady and FindBaudRate treat that as no answer.
        /// </summary>
        public bool IsBusy()
        {
            string command = "04" + //CMD
                             "00000000" + //Param
                             "00000000" + //Size
                             "0000"; //DataPart

            string result = _connection.SendCommandAndGetResult(command, SensorPacketSize);
            SensorRecord sensorRecord = SensorRecord.Parse(result);
            if (sensorRecord.ScanState != ScanState.Success)
            {
                _connection.ClearInputBuffer();
                result = _connection.SendCommandAndGetResult(command, SensorPacketSize);
                sensorRecord = SensorRecord.Parse(result);
            }
            return (sensorRecord.Param == 52);
        }

        /// <summary>
        /// The enroll option picks the flag; unknown options send "00". The reply waits for a
        /// finger, so the user-input timeout and the cancel handling apply.
        /// </summary>
        public SensorRecord EnrollByScan(int id, EnrollOptions enrollOption)
        {
            string param = string.Empty;
            switch (enrollOption)
            {
                case EnrollOptions.Add_New:
                    param = "71"; break;
                case EnrollOptions.Auto_ID:
                    param = "79"; break;
                case EnrollOptions.Continue:
                    param = "74"; break;
                case EnrollOptions.Check_ID:
                    param = "70"; break;
                default:
                    param = "00"; break;
            }

            string s = FormatID(id);
            string command = "05" + //CMD
                             s + //Param
                             "00000000" + //Size
                             param; //DataPart

            return SensorRecord.Parse(SendCommandAndGetResultWithUserInputTimeout(command, SensorPacketSize));
        }

        public SensorRecord EnrollByImage(int id, EnrollOptions enrollOption, Bitmap bitmap, ImageFormat imageFormat)
        {
            byte[] imageData = ConvertToImageData(bitmap, imageFormat);
            return EnrollByImage(id, enrollOption, imageData);
        }

        /// <summary>
        /// Only the result read gets the user-input timeout here, and CancelOperation cannot abort
        /// it. imageData must already end with DataEndByte, as ConvertToImageData produces, because
        /// Size is sent as Length - 1.
        /// </summary>
        public SensorRecord EnrollByImage(int id, EnrollOptions enrollOption, byte[] imageData)
        {
            string param = string.Empty;
            switch (enrollOption)
            {
                case EnrollOptions.Add_New:
                    param = "71"; break;
                case EnrollOptions.Auto_ID:
                    param = "79"; break;
                case EnrollOptions.Continue:
                    param = "74"; break;
                case EnrollOptions.Check_ID:
                    param = "70"; break;
                default:
                    param = "00"; break;
            }

            string s = FormatID(id);
            string command = "06" + //CMD
                             s + //Param
                             Format(imageData.Length - 1) + //Size
                             param; //DataPart

            _connection.SendCommand(command);
            _connection.SendData(imageData);

            int initialReadTimeOut = _connection.ReadTimeout;
            _connection.ReadTimeout = GetUserInputTimeout();
            byte[] data;
            try
            {
                _connection.GetResult(out data, SensorPacketSize);
                _connection.ReadTimeout = initialReadTimeOut;
            }
            catch
            {
                _connection.ReadTimeout = initialReadTimeOut;
                throw;
            }

            return SensorRecord.Parse(data);
        }

        /// <summary>
        /// Identify and Verify both wait for a finger through
        /// SendCommandAndGetResultWithUserInputTimeout.
        /// </summary>
        public SensorRecord Identify()
        {
            string command = "11" + //CMD
                             "00000000" + //Param
                             "00000000" + //Size
                             "00"; //DataPart

            return SensorRecord.Parse(SendCommandAndGetResultWithUserInputTimeout(command, SensorPacketSize));
        }

        public SensorRecord Verify(int id)
        {
            string s = FormatID(id);
            string command = "08" +   //CMD
                             s + //Param
                             "00000000" + //Size
                             "00"; //DataPart

            return SensorRecord.Parse(SendCommandAndGetResultWithUserInputTimeout(command, SensorPacketSize));
        }

        /// <summary>
        /// Unlike Identify, this reply is read with the normal read timeout.
        /// </summary>
        public SensorRecord DeleteByScan()
        {
            string command = "1E" + //CMD
                             "00000000" + //Param
                             "00000000" + //Size
                             "00"; //DataPart

            string result = _connection.SendCommandAndGetResult(command, SensorPacketSize);
            return SensorRecord.Parse(result);
        }

        /// <summary>
        /// The ID is packed with FormatID, its decimal digits, as in the other ID commands.
        /// </summary>
        public SensorRecord DeleteByID(int id)
        {
            string s = FormatID(id);
            string command = "16" + //CMD
                             s + //Param
                             "00000000" + //Size
                             "00"; //DataPart

            string result = _connection.SendCommandAndGetResult(command, SensorPacketSize);
            return SensorRecord.Parse(result);
        }

        /// <summary>
        /// Sends the ID as Param, the index through Format in the Size field, and flag 70; index 2
        /// gives Size "02000000".
        /// </summary>
        public SensorRecord DeleteTemplate(int id, int index)
        {
            string sID = FormatID(id);
            string sIndex = Format(index);
            string command = "16" + //CMD
                              sID + //Param
                              sIndex + //Size
                              "70"; // Size upper 16 bits - index, datapart - flag

            string result = _connection.SendCommandAndGetResult(command, SensorPacketSize);
            return SensorRecord.Parse(result);
        }

        /// <summary>
        /// Verifies the template against the ID first. On Success it deletes, using the verify
        /// reply's Size as the index; any other verify result is returned unchanged.
        /// </summary>
        public SensorRecord DeleteTemplate(int id, byte[] template)
        {
            SensorRecord sensorRecord = VerifybyTemplate(id, template);
            if (sensorRecord.ScanState == ScanState.Success)
            {
                sensorRecord = DeleteTemplate(id, sensorRecord.Size);
                return sensorRecord;
            }
            else
            {
                return sensorRecord;
            }
        }

        public SensorRecord DeleteAllTemplates()
        {
            string command = "17" + //CMD
                             "00000000" + //Param
                             "00000000" + //Size
                             "00"; //DataPart

            string result = _connection.SendCommandAndGetResult(command, SensorPacketSize);
            return SensorRecord.Parse(result);
        }

        /// <summary>
        /// Always uses the extended user list, whatever the connection type.
        /// </summary>
        public List<SensorUser> GetUserIDList(ProgressBar progressBar)
        {
            return GetUserIDsEx(progressBar);
        }

        public List<SensorUser> GetUserIDList()
        {
            return GetUserIDList(null);
        }

        /// <summary>
        /// Serial connections try the plain transfer first; on any exception the sensor switches to
        /// the extended transfer for this call and every later one. Other connections always use
        /// the extended transfer. Not_Found gives null on the plain path and an empty list on the
        /// extended one.
        /// </summary>
        public List<byte[]> GetUserTemplates(int id, ProgressBar progressBar)
        {
            if ((_connection is SerialConnection) && !_useExtendedMode)
            {
                try
                {
                    return GetTemplates(id);
                }
                catch
                {
                    _useExtendedMode = true;
                }
            }

            return GetTemplatesEx(id, progressBar);
        }

        public List<byte[]> GetUserTemplates(int id)
        {
            return GetUserTemplates(id, null);
        }

        /// <summary>
        /// Parameters 115 and 116 are read through ReadParameter, so the reply state is not
        /// checked.
        /// </summary>
        public int GetEnrolledFingerprintTemplatesCount()
        {
            return this.ReadParameter(115);
        }

        public int GetAvailableFingerprintTemplatesCount()
        {
            return this.ReadParameter(116);
        }

        /// <summary>
        /// Not_Found means 0 templates, Exist_ID carries the count in Size, and any other state
        /// returns -1.
        /// </summary>
        public int GetUserTemplatesCount(int id)
        {
            string s = FormatID(id);
            string command = "19" + //CMD
                             s + //Param
                             "00000000" + //Size
                             "00"; //DataPart

            string result = _connection.SendCommandAndGetResult(command, SensorPacketSize);
            SensorRecord sensorRecord = SensorRecord.Parse(result);
            if (sensorRecord.ScanState == ScanState.Not_Found)
            {
                return 0;
            }
            else if (sensorRecord.ScanState == ScanState.Exist_ID)
            {
                return sensorRecord.Size;
            }
            else
            {
                return -1;
            }
        }

        /// <summary>
        /// Size is the template length before the end byte is added.
        /// </summary>
        public SensorRecord EnrollByTemplate(int id, byte[] template, EnrollOptions enrollOption)
        {
            string param = string.Empty;
            switch (enrollOption)
            {
                case EnrollOptions.Add_New:
                    param = "71"; break;
                case EnrollOptions.Auto_ID:
                    param = "79"; break;
                case EnrollOptions.Continue:
                    param = "74"; break;
                case EnrollOptions.Check_ID:
                    param = "70"; break;
                default:
                    param = "00"; break;
            }

            string s = FormatID(id);
            string s2 = Format(template.Length);
            string command = "07" + //CMD
                             s + //Param
                             s2 + //Size
                             param; //DataPart

            // Append 0x0A to the end

            Array.Resize(ref template, template.Length + 1);
            // Array.Resize puts a new array into the local parameter, so the caller's template
            // array keeps its original length.
            template[template.Length - 1] = DataEndByte;

            _connection.SendCommand(command);
            _connection.SendData(template);

            // The result is read with the normal read timeout, not the user-input timeout.
            string result = _connection.GetResult(SensorPacketSize);
            return SensorRecord.Parse(result);
        }

        /// <summary>
        /// Uses the same fallback as GetUserTemplates: the plain path on serial until it fails
        /// once, then the extended path. Returns null when either path returns null; exceptions
        /// from the extended path reach the caller.
        /// </summary>
        public byte[] GetFingerPrintImage(ProgressBar progressBar)
        {
            bool success = false;
            byte[] data = null;

            if ((_connection is SerialConnection) && !_useExtendedMode)
            {
                try
                {
                    data = GetImage(progressBar);
                    success = true;
                }
                catch
                {
                    _useExtendedMode = true;
                }
            }

            if (!success)
            {
                data = GetImageEx(progressBar);
                success = true;
            }

            if (success && data != null)
            {
                return data;
            }
            else
            {
                return null;
            }
        }

        public byte[] GetFingerPrintImage()
        {
            return GetFingerPrintImage(null);
        }

        /// <summary>
        /// Reads parameter 108 directly from the module; the ImageFormat property is not updated.
        /// </summary>
        public ImageFormat GetImageFormat()
        {
            return (ImageFormat)ReadParameter(108);
        }

        /// <summary>
        /// Writes without SaveParameter, so no save command follows.
        /// </summary>
        public bool SetImageFormat(ImageFormat format)
        {
            return WriteParameter(108, (int)format) == ScanState.Success;
        }

        /// <summary>
        /// Rounds the requested rate down to a supported one: 100000 gives 57600 with flag 0x34,
        /// and anything below 19200 gives 9600. Once the module accepts and saves the setting, it
        /// is reset without waiting for a reply. The local port then switches to the new rate and
        /// the sensor is polled until it answers. True comes back even when that poll fails.
        /// </summary>
        public bool SetBaudRate(int baudRate)
        {
            int flag = 0x31;
            if (baudRate >= 115200)
            {
                baudRate = 115200; flag = 0x35;
            }
            else if (baudRate >= 57600)
            {
                baudRate = 57600; flag = 0x34;
            }
            else if (baudRate >= 38400)
            {
                baudRate = 38400; flag = 0x33;
            }
            else if (baudRate >= 19200)
            {
                baudRate = 19200; flag = 0x32;
            }
            else
            {
                baudRate = 9600; flag = 0x31;
            }

            if (SaveParameter(113, flag))
            {
                ResetModule(false);
                _connection.BaudRate = baudRate;
                WaitForSensorToBeReady();
                return true;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Resets with a checked reply, waits for the sensor to answer and pauses 100 ms; the
        /// results of the reset and the wait are ignored.
        /// </summary>
        public void Restart()
        {
            ResetModule(true);
            WaitForSensorToBeReady();
            System.Threading.Thread.Sleep(100);
        }

        /// <summary>
        /// Tries each rate in this order, giving each up to RetryCount IsBusy calls. The first call
        /// that returns without an exception leaves the connection at that rate and returns it.
        /// Returns 0 when none answers, with the connection left at the last rate tried.
        /// </summary>
        public int FindBaudRate()
        {
            int[] baudrates = { 57600, 9600, 115200, 38400, 19200 };
            for (int i = 0; i < baudrates.Length; i++)
            {
                _connection.BaudRate = baudrates[i];
                int cnt = 0;
                while (true)
                {
                    try
                    {
                        IsBusy();
                        return baudrates[i];
                    }
                    catch
                    {
                        cnt++;
                        if (cnt == _connection.RetryCount)
                        {
                            break;
                        }
                    }
                }
            }
            return 0;
        }

        /// <summary>
        /// Accepts 1 to 20 seconds. The module gets the value plus 48 through parameter 98, without
        /// a save, so 10 is sent as 58. The local timeout changes only on Success; out-of-range
        /// input returns false without contacting the module.
        /// </summary>
        public bool SetUserInputTimeout(int timeOut)
        {
            if (timeOut >= 1 && timeOut <= 20)
            {
                if (WriteParameter(98, timeOut + 48) == ScanState.Success)
                {
                    _userInputTimeout = timeOut;
                    return true;
                }
                else return false;
            }
            else
            {
                return false;
            }
        }

        /// <summary>
        /// Written and saved through SaveParameter, unlike the free-scan, enroll-mode and
        /// image-format setters.
        /// </summary>
        public bool SetRotateImageState(bool rotateImage)
        {
            int param = rotateImage ? 0x31 : 0x30;
            return SaveParameter(119, param);
        }

        /// <summary>
        /// Size is the template length without the end byte. The caller's array is not lengthened,
        /// because Array.Resize gives the local parameter a new array.
        /// </summary>
        public SensorRecord VerifybyTemplate(int id, byte[] template)
        {
            string s = FormatID(id);

            // Append 0x0A to the end

            Array.Resize(ref template, template.Length + 1);
            template[template.Length - 1] = DataEndByte;

            string command = "10" + //CMD
                              s + //Param
                              Format(template.Length - 1) + //Size
                              "00"; //DataPart

            _connection.SendCommand(command);
            _connection.SendData(template);

            string result = _connection.GetResult(SensorPacketSize);
            return SensorRecord.Parse(result);
        }

        /// <summary>
        /// Rounds up to the next 15-degree step: 40 gives 0x33 and 90 gives 0x36. Values of 15 or
        /// less, and values above 90, keep 0x31.
        /// </summary>
        public bool SetRotation(int degree)
        {
            int param = 0x31;
            if (degree <= 15) param = 0x31;
            else if (degree <= 30) param = 0x32;
            else if (degree <= 45) param = 0x33;
            else if (degree <= 60) param = 0x34;
            else if (degree <= 75) param = 0x35;
            else if (degree <= 90) param = 0x36;
            return SaveParameter(120, param);
        }

        /// <summary>
        /// Reads parameter 132; any value other than 0x31 means false.
        /// </summary>
        public bool GetFreeScanState()
        {
            int state = this.ReadParameter(132);
            return (state == 0x31);
        }

        public bool SetFreeScanState(bool enable)
        {
            int state = enable ? 0x31 : 0x30;
            return (WriteParameter(132, state) == ScanState.Success);
        }

        public SensorEnrollMode GetEnrollMode()
        {
            return (SensorEnrollMode)this.ReadParameter(101);
        }

        public bool SetEnrollMode(SensorEnrollMode enrollMode)
        {
            return (WriteParameter(101, (int)enrollMode) == ScanState.Success);
        }

        #region IReader Members

        public override bool IsEmpty()
        {
            return (this.GetEnrolledFingerprintTemplatesCount() == 0);
        }
        #endregion

        /// <summary>
        /// Order matters: LoadVersion sets _firmwareVer, which extended transfers need for their
        /// cancel check. SetUserInputTimeout sends 10 seconds; if the module refuses,
        /// _userInputTimeout keeps its previous value.
        /// </summary>
        public void Prepare()
        {
            this.LoadVersion();
            this.LoadSensorType();
            this.SetUserInputTimeout(DefaultUserInputTimeout);
        }

        /// <summary>
        /// Sends the three local settings to the module without saving them, and ignores each
        /// write's result.
        /// </summary>
        public void ApplySettings()
        {
            this.SetImageFormat(this.ImageFormat);
            this.SetFreeScanState(IsFreeScan);
            this.SetEnrollMode(EnrollMode);
        }

        #region Properties
        public SensorType SensorType
        {
            get { return _sensorType; }
        }

        public string SensorVersion
        {
            get { return _sensorVersion; }
        }

        /// <summary>
        /// A new value does not reach the module until ApplySettings runs.
        /// </summary>
        public ImageFormat ImageFormat
        {
            get { return _imageFormat; }
            set { _imageFormat = value; }
        }

        public bool IsFreeScan
        {
            get { return _isFreeScan; }
            set { _isFreeScan = value; }
        }

        public SensorEnrollMode EnrollMode
        {
            get { return _enrollMode; }
            set { _enrollMode = value; }
        }
        #endregion

        #region ExtendedMode
        /// <summary>
        /// Packs templateIndex into the upper 16 bits and the packet size into the lower 16, then
        /// passes that as maxPacketSize with flag 1; index 2 and size 512 give 0x00020200. Returns
        /// the first template. If the module sends no data, the list is empty and indexing it
        /// throws ArgumentOutOfRangeException.
        /// </summary>
        public byte[] GetUserTemplate(int id, int templateIndex, int maxPacketSize, ProgressBar progressBar)
        {
            templateIndex = templateIndex << 16;
            int flag = templateIndex + maxPacketSize;
            return GetTemplatesEx(id, flag, 00000001, progressBar)[0];
        }

        public byte[] GetUserTemplate(int id, int templateIndex, int maxPacketSize)
        {
            return GetUserTemplate(id, templateIndex, maxPacketSize, null);
        }

        public byte[] GetUserTemplate(int id, int templateIndex, ProgressBar progressBar)
        {
            return GetUserTemplate(id, templateIndex, ExCommandPacketSize, progressBar);
        }

        public byte[] GetUserTemplate(int id, int templateIndex)
        {
            return GetUserTemplate(id, templateIndex, null);
        }
        #endregion

        public static Bitmap ConvertToBitmap(byte[] image)
        {
            ImageFormat imageFormat;
            return ConvertToBitmap(image, out imageFormat);
        }

        /// <summary>
        /// Reads the 28-byte header that ConvertToImageData writes, passing the index of each
        /// 4-byte field's last byte, then draws pixels from offset 28. Format 0 is 256-level gray,
        /// 1 is packed binary and 2 is 4-bit gray; any other value leaves the new bitmap undrawn.
        /// </summary>
        public static Bitmap ConvertToBitmap(byte[] image, out ImageFormat imageFormat)
        {
            Bitmap bitmap = null;
            imageFormat = ImageFormat.Binary;

            try
            {
                int width = Convert.ToInt32(SensorRecord.ReverseBytesOrderAndConvertToHexString(image, 3), 16);
                int height = Convert.ToInt32(SensorRecord.ReverseBytesOrderAndConvertToHexString(image, 7), 16);
                int hRes = Convert.ToInt32(SensorRecord.ReverseBytesOrderAndConvertToHexString(image, 11), 16);
                int wRes = Convert.ToInt32(SensorRecord.ReverseBytesOrderAndConvertToHexString(image, 15), 16);
                int format = Convert.ToInt32(SensorRecord.ReverseBytesOrderAndConvertToHexString(image, 19), 16);
                int imgSize = Convert.ToInt32(SensorRecord.ReverseBytesOrderAndConvertToHexString(image, 23), 16);
                int compType = Convert.ToInt32(SensorRecord.ReverseBytesOrderAndConvertToHexString(image, 27), 16);
                // Set from the header before the bitmap is built, so it is filled even when
                // drawing fails later.
                imageFormat = (ImageFormat)(format + 48);

                bitmap = new Bitmap(width, height);

                switch (format)
                {
                    case 0x00: //FORMAT_256GRAY
                        for (int i = 0; i < height; i++)
                        {
                            for (int j = 0; j < width; j++)
                            {
                                // The byte at 28 + row * width + column becomes a gray pixel with
                                // that value in all three channels.
                                bitmap.SetPixel(j, i, Color.FromArgb(image[i * width + j + 28], image[i * width + j + 28], image[i * width + j + 28]));
                            }
                        }
                        break;
                    case 0x01: //FORMAT_BINARY
                        // Bits are unpacked starting from the lowest bit of each byte, and a set
                        // bit becomes white (255), a clear one black. imgSize is the pixel count,
                        // so imgSize / 8 bytes are read.
                        byte[] convImg = new byte[imgSize];
                        int y = 0;
                        for (int x = 0; x < imgSize / 8; x++)
                        {
                            byte temp = image[x + 28];
                            for (int i = 0; i < 8; i++)
                            {
                                convImg[y] = (((temp >> i) & 1) == 1) ? (byte)255 : (byte)0;
                                y++;
                            }
                        }
                        int pos = 0;
                        for (int i = 0; i < height; i++)
                        {
                            for (int j = 0; j < width; j++)
                            {
                                bitmap.SetPixel(j, i, Color.FromArgb(convImg[pos], convImg[pos], convImg[pos]));
                                pos++;
                            }
                        }
                        break;
                    case 0x02: //FORMAT_ANSI 16GRAY
                        // Each byte gives two pixels: the high nibble kept in place for the left
                        // one and the low nibble shifted up for the right one, so 0x5A gives gray
                        // levels 0x50 and 0xA0.
                        int position = 28;
                        for (int i = 0; i < height; i++)
                        {
                            int k = 0;
                            for (int j = 0; j < width / 2; j++)
                            {
                                byte temp = (byte)(image[position] & 0xF0);
                                bitmap.SetPixel(k, i, Color.FromArgb(temp, temp, temp));
                                temp = (byte)(image[position] & 0x0F);
                                temp <<= 4;
                                bitmap.SetPixel(k + 1, i, Color.FromArgb(temp, temp, temp));

                                k += 2;
                                position++;

                            }
                        }
                        break;
                }
            }
            catch (Exception ex)
            {
                // Once the Bitmap exists, any drawing error returns it partly drawn. Only a
                // failure in the header or in the Bitmap constructor is wrapped in
                // InvalidSensorImageException.
                if (bitmap != null)
                {
                    return bitmap;
                }
                else
                {
                    throw new InvalidSensorImageException("Error in ConvertToBitmap", ex);
                }
            }
            return bitmap;
        }
    }
}
