using System;
using System.Diagnostics;
using System.IO.Ports;
using System.Threading;
using System.Windows.Forms;
namespace TorleTor
{
    /// <summary>
    /// Creates Modem Connection With telephone number 
    /// that must valid or modem dial tone event occured.
    /// </summary>
    public class ModemConnection : SerialConnection
    {
        #region Fileds
        private string _telephoneNumber;
        private bool isPulseDialing;
        #endregion
        #region Pulbic methods
        public string TelephoneNumber
        {
            get { return _telephoneNumber; }
            set { _telephoneNumber = value; }
        }
        public bool IsPulseDialing
        {
            get { return isPulseDialing; }
            set { isPulseDialing = value; }
        }
 
        #endregion

        #region Constructor
        public ModemConnection(int portNumber, int baudRate, Parity parity, int readTimeOut, int writeTimeOut)
            : base(portNumber, baudRate, parity, readTimeOut, writeTimeOut)
        {
            Log("Debug", TraceEventType.Information, 1, "Create Modem Connention With This Properties: " +
                Environment.NewLine + "Port Name: " + portNumber + Environment.NewLine +
                        "BaudRate: " + baudRate + Environment.NewLine + "Parity: " + parity + Environment.NewLine +
                        "ReadTimeout: " + this.ReadTimeout + Environment.NewLine + "WriteTimeout: " + this.WriteTimeout + Environment.NewLine);
        }
        #endregion
        /// <summary>
        /// Open a serial port then initialize it 
        /// for one connection that produced when opened the port
        /// </summary>
        public override void Connect()
        {
            if (!base.Connected)
            {
                base.Connect();
            }
            if (!Initialized)
            {
                Initialize();
            }
        }
        /// <summary>
        /// Finalize curent opened ModemConnection and closes it's port
        /// </summary>
        public override void Disconnect()
        {
            if (Initialized)
            {
                FinalizeConnection();
            }
            base.Disconnect();
        }
        /// <summary>
        /// Gets status of connection
        /// </summary>
        public override bool Connected
        {
            get
            {
                return base.Connected && Initialized;
            }
        }
        /// <summary>
        /// Gets count of sending retries before exception rasing
        /// </summary>
        public override int RetryCount
        {
            get { return 5; }
        }
        /// <summary>
        /// Initialize modem connection when curent
        /// connection is modem connection
        /// </summary>
        /// <returns>Status of initiate</returns>
        public override bool Initialize()
        {
            //Is initialized
            if (this.Initialized) return true;
            //Open serial port to work at input
            if (!base.Connected)
            {
                base.Connect();
            }
            this.Initialized = true;

            #region Test modem connection for modem is present
            //Modem test --> AT
            //Sent character must be echoed --> OK
            string cmd = "AT" + '\r';
            SendCommandWithoutEncoding(cmd);
            string result;
            try
            {
                result = GetResultWithoutDecoding("OK");
                if (result.IndexOf("OK") < 0)
                {
                    this.Initialized = false;
                    throw new ModemException("Modem not found!");
                }
            }
            catch (OperationCanceledException)
            {
                this.Initialized = false;
                throw new ModemException("Canceled");
            }
            catch (Exception)
            {
                this.Initialized = false;
                throw;
            }
            #endregion
            #region First command is ATD(telephoe number) --> ATDT for tone dialing and use ATDP for Pluse dialing
            //Dialing
            cmd = "";
            if (IsPulseDialing)
                cmd = "ATDP " + this._telephoneNumber + '\r';
            else
                cmd = "ATDT " + this._telephoneNumber + '\r';
            SendCommandWithoutEncoding(cmd);
            //Give some time for the remote modem to answer
            Thread.Sleep(1000);
            //Wait 2 minutes for connect 
            //if get ok continue else repeat 120 time to read no.CONNECT
            //NO.CONNECT is dial tone responce
            //NO.CARRIER is no.CONNECT responce
            //Clear read buffer
            ClearInputBuffer(false);
            _operationCanceled = false;
            result = string.Empty;
            int initialReadTimeout = this.ReadTimeout;
            this.ReadTimeout = 1000;
            try
            {
                int count = 120000 / ReadTimeout;
                for (int seconds = 0; seconds < count; seconds++)
                {
                    Application.DoEvents();
                    if (_operationCanceled)
                    {
                        this.SendCommandWithoutEncoding("C");
                        break;
                    }
                    result += GetResultWithoutDecoding("\n");
                    if (result.IndexOf("\r\n") >= 0)
                    {
                        break;
                    }
                }
                this.ReadTimeout = initialReadTimeout;
            }
            catch
            {
                this.ReadTimeout = initialReadTimeout;
                this.Initialized = false;
            }
            if (_operationCanceled)
            {
                Log("Error", TraceEventType.Information, 1, "Initialize Modem Connection Canceled");
                this.Initialized = false;
                throw new ModemException("Canceled");
            }
            if (result.IndexOf("CONNECT") > -1)
            {
                Log("Error", TraceEventType.Information, 1, "Successfully Initialize ModemConnection class :" + Environment.NewLine + result);
                this.SetInitializedStateInActiveSerialPortsList(_serialPort.PortName, this.Initialized);
                return true;
            }
            else if (result.IndexOf("NO D") > -1)
            {
                Log("Error", TraceEventType.Information, 1, "Initialize Modem Connection Faild in ModemConnection class:"
                    + Environment.NewLine + result);
                this.Initialized = false;
                throw new ModemException("No Dial Tone");
            }
            else if (result.IndexOf("NO CA") > -1)
            {
                Log("Error", TraceEventType.Information, 1, "Initialize Modem Connection Faild in ModemConnection class:"
                    + Environment.NewLine + result);
                this.Initialized = false;
                throw new ModemException("No Carrier");

            }
            else if (result.IndexOf("BUSY") > -1)
            {
                Log("Error", TraceEventType.Information, 1, "Initialize Modem Connection Faild in ModemConnection class:"
                    + Environment.NewLine + result);
                this.Initialized = false;
                throw new ModemException("Line is busy");
            }
            Log("Error", TraceEventType.Information, 1, "Initialize Modem Connection Faild in ModemConnection class:"
                + Environment.NewLine + "Timeout");
            this.Initialized = false;
            throw new ModemException("Timeout!!");
            #endregion

        }
        /// <summary>
        /// Finalize initialize for device and release connection
        /// </summary>
        /// <returns>Status of finalize</returns>
        public override bool FinalizeConnection()
        {
            if (!this.Initialized)
                return true;
            #region Modem must reset and escap from command mode ,modem command mode
            //Is open
            if (!base.Connected)
            {
                base.Connect();
            }
            //Send for modem disconnect --> "~~~+++ATH0\r\n and then modem command mode
            //if use this ~~~+++ATH0\r\n the modem disconnection next time can not be done
            //+++ : Without Power Reset --> Back to Command Mode
            string cmd = "+++";
            SendCommandWithoutEncoding(cmd);
            //Wait to modem close
            System.Threading.Thread.Sleep(500);
            string firstReadResult = GetResultWithoutDecoding("\n");
            //Result for OK or ERROR or NO CARRIER or CONNECT
            if (firstReadResult.IndexOf("OK") > -1)
            {
                cmd = "ath0" + '\r';
                SendCommandWithoutEncoding(cmd);
                Log("Error", TraceEventType.Information, 1, "Successfully finalize Modem Connection in ModemConnection class,FinalizeConnection method:"
                    + Environment.NewLine + firstReadResult);
                this.Initialized = false;
                this.SetInitializedStateInActiveSerialPortsList(_serialPort.PortName, this.Initialized);
                return true;

            }
            Log("Error", TraceEventType.Information, 1, "Finalize Modem Connection Faild in ModemConnection class,FinalizeConnection method:"
                + Environment.NewLine);

            #endregion
            return false;
        }
    }
}
