/*
 * Drives a parking card charger over a serial link using single-letter commands. "A" asks whether
 * the device is empty, "C" fetches a record, which ParkometerChargeRecord parses, and "I" moves to
 * the next record.
 */
using System;

namespace TorleTor
{
    public class ParkometerCardCharger : Device
    {
        public ParkometerCardCharger(Connection connection)
        {
            if (!(connection is SerialConnection))
            {
                throw new ArgumentException("connection must be SerialConnection ");
            }

            // Changing BaudRate on a SerialConnection disconnects it, so the new rate is applied
            // when the port is next opened.
            if (connection.BaudRate != 115200)
            {
                connection.BaudRate = 115200;
            }

            SetConnection(connection);
            SetProtocol(ProtocolType.RS232, 0);
        }

        #region Public Methods
        public override bool IsEmpty()
        {
            string result = _connection.SendCommandAndGetResult("A", 1);
            if (string.IsNullOrEmpty(result))
            {
                // A null or empty reply throws rather than counting as empty; only the reply "1"
                // means empty.
                throw new InvalidRecordException("");
            }

            return result == "1";
        }
        #endregion Public Methods

        #region Internal Methods
        public override Record GetRecord()
        {
            string result = _connection.SendCommandAndGetResult("C", 70);

            return ParkometerChargeRecord.Parse(result);
        }

        public override void NextRecord()
        {
            _connection.SendCommandAndGetResult("I", 1);
        }
        #endregion Internal Methods



    }
}
