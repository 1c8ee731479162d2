namespace TorleTor
{
    using System;
    using System.Text;

    /// <summary>
    /// Sensor Record Ex.
    /// </summary>
    public class SensorRecordEx
    {
        /// <summary>
        /// Gets or sets Command.
        /// </summary>
        public byte Command { get; set; }

        /// <summary>
        /// Gets or sets NumberOfDataPackets.
        /// </summary>
        public ushort NumberOfDataPackets { get; set; }

        /// <summary>
        /// Gets or sets Index.
        /// </summary>
        public ushort Index { get; set; }

        /// <summary>
        /// Gets or sets SizeOfDataBody.
        /// </summary>
        public uint SizeOfDataBody { get; set; }

        /// <summary>
        /// Gets or sets Flag.
        /// </summary>
        public byte Flag { get; set; }

        /// <summary>
        /// Parse Sensor Record
        /// </summary>
        /// <param name="data">Data.</param>
        /// <returns>Sensor Record Ex.</returns>
        public static SensorRecordEx Parse(string data)
        {
            if (data == null || data == string.Empty)
            {
                throw new InvalidRecordException(data);
            }

            var bytes = Encoding.GetEncoding(1252).GetBytes(data);

            if (bytes[0] != 0x40 || bytes[12] != 0x0a)
            {
                throw new InvalidRecordException(data);
            }

            SensorRecordEx result = new SensorRecordEx();

            result.Command = bytes[1];

            ushort numberOfDataPackets = bytes[2];
            numberOfDataPackets |= (ushort)(bytes[3] << 8);
            result.NumberOfDataPackets = numberOfDataPackets;

            ushort index = bytes[4];
            index |= (ushort)(bytes[5] << 8);
            result.Index = index;

            uint sizeOfDataBody = (uint)bytes[6];
            sizeOfDataBody |= (uint)bytes[7] << 8;
            sizeOfDataBody |= (uint)bytes[8] << 16;
            sizeOfDataBody |= (uint)bytes[9] << 24;
            result.SizeOfDataBody = sizeOfDataBody;

            result.Flag = bytes[10];
            return result;
        }

        /// <summary>
        /// Try Parse Sensor Record.
        /// </summary>
        /// <param name="data">Data.</param>
        /// <param name="result">Result.</param>
        /// <returns>True or False.</returns>
        public static bool TryParse(string data, out SensorRecordEx result)
        {
            result = new SensorRecordEx();
            try
            {
                result = Parse(data);
            }
            catch (Exception)
            {
                result = null;
                return false;
            }

            return true;
        }
    }
}
