using System;

namespace TorleTor
{
    /// <summary>
    /// Represents a device that it's used to charge tickets.
    /// </summary>
    public class BusTicketCharger : Device
    {
		/// <summary>
		/// Create a new instance of Device class and initiate the protocol
		/// </summary>
		/// <param name="portNumber">The serial port number</param>
        public BusTicketCharger(int portNumber)
        {
            this.SetConnection(ConnectionFactory.CreateSerialConnection(portNumber, 19200, 
                    System.IO.Ports.Parity.None, 10000, 2000,100));
            this.SetProtocol(ProtocolType.RS232, 1);
           
        }

        /// <summary>
        /// Create a new instance of Device class
        /// </summary>
        /// <param name="connection">The Connection instance that contoller use it</param>
        /// 
        public BusTicketCharger(TorleTor.Connection connection)
        {
            this.SetConnection(connection);
        }

		/// <summary>
		/// Is the clock memory empty?
		/// </summary>
		/// <returns>True if the clock is empty, else false</returns>
        public override bool IsEmpty()
        {
            string res = _connection.SendCommandAndGetResult("A");
            if (this.Protocol is RS232)
            {
                return (res == "1");
            }
            else
                return (res[3] == '1');
        }

        /// <summary>
        /// Gets a record from the buscharge clock.
        /// </summary>
        /// <returns>A BusChargeRecord Record from the Controller</returns>
        public override Record GetRecord()
        {
            if (this.IsEmpty()) { throw new Exception("Clock is empty"); }

            string item = _connection.SendCommandAndGetResult("C");
            BusChargeRecord r;
            if (BusChargeRecord.TryParse(item, out r))
                return r;
            else
                return null;
        }

		/// <summary>
		/// Goes to the next record in the clock memory
		/// </summary>
        public override void NextRecord()
        {
            _connection.SendCommand("I");
            byte[] response;
            _connection.GetResult(out response);
        }

		/// <summary>
		/// Gets the clock's date and time
		/// </summary>
		/// <returns>DateTime object that represents the clock's date and time</returns>
        public override DateTime GetDateTime()
        {
            string DTString = _connection.SendCommandAndGetResult("E");
            if (DTString.Length < 16)
                throw new Exception("Invalid DateTime result");

            int year = Convert.ToInt16(DTString.Substring(3, 4));
            int Month = Convert.ToInt16(DTString.Substring(7, 2));
            int Day = Convert.ToInt16(DTString.Substring(9, 2));
            Convert.ToInt16(DTString.Substring(11, 1));
            int H = Convert.ToInt16(DTString.Substring(12, 2));
            int M = Convert.ToInt16(DTString.Substring(14, 2));

            DateTime Dt;

            if (year < 1500 && year > 70)
            {
                if (year < 1300)
                    year += 1300;
                System.Globalization.PersianCalendar pc = new System.Globalization.PersianCalendar();
                Dt = pc.ToDateTime(year, Month, Day, H, M, 0, 0);
            }
            else
                Dt = new DateTime(year, Month, Day, H, M, 0, 0);

            return Dt;
        }

    }
}
