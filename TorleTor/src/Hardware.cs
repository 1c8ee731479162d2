using System;
using System.Collections.Generic;

namespace TorleTor
{
    /// <summary>
    /// Encapsulate a Connnection and a Protocol
    /// </summary>
    /// <remarks>
    /// <para>In practice you will always need a Hardware to communicate with a device</para>
    /// </remarks>
    public class Hardware : IDisposable
    {
        #region Fields

        protected Connection _connection;
        private Protocol _protocol;

        #endregion

        #region Properties

        private short _Adress16;


        #endregion Properties
        #region Protected Fields
        protected bool _operationCanceled = false;

        #endregion

        #region IDisposable
        public void Dispose()
        {
            Disconnect();
        }
        #endregion

        #region Public Property
        public Protocol Protocol
        {
            get { return _protocol; }
            set { _protocol = value; }
        }
        #endregion

        /// <summary>
        /// A special 16 bits free field that can identify devices.
        /// </summary>
        public short Adress16
        {
            get { return _Adress16; }
            set { _Adress16 = value; }
        }

        public int TRTAdress
        {
            get
            {
                if (_protocol is RS485 || _protocol is RS485_AccessControl)
                {
                    return (_protocol as RS485).Address;
                }
                else
                {
                    return 1;
                }
            }
            set
            {
                if (_protocol is RS485 || _protocol is RS485_AccessControl)
                {
                    (_protocol as RS485).Address = value;
                }
            }
        }

        private DateType _dateType;
        public DateType DateType
        {
            get { return _dateType; }
            set { _dateType = value; }
        }



        public void SetProtocol(ProtocolType protocol, int trtNumber)
        {
            _protocol = null;
            switch (protocol)
            {
                case ProtocolType.RS232:
                    _protocol = new RS232();
                    break;
                case ProtocolType.RS485:
                    _protocol = new RS485(trtNumber);
                    break;
                case ProtocolType.RS485_AccessControl:
                    _protocol = new RS485_AccessControl(trtNumber);
                    break;
                case ProtocolType.Bio:
                    _protocol = new ProtocolBio();
                    break;
                case ProtocolType.Suprema:
                    _protocol = new ProtocolSuprema();
                    break;
                case ProtocolType.RS485_GPS:
                    _protocol = new RS485_GPS();
                    break;
            }
            if (_protocol != null) _protocol.Owner = this;

        }


        public string SendCommand(string command)
        {
            return _connection.SendCommandAndGetResult(command);
        }

        /// <summary>
        /// Set Connection To Device
        /// </summary>
        /// <param name="connection"></param>
        internal void SetConnection(Connection connection)
        {
            _connection = connection;
            _connection.Owner = this;
        }

        #region IsEmpty
        /// <summary>
        /// Deterimine whether the memory or queue of the device is empty
        /// </summary>
        /// <remarks>
        /// <para>If empty, no records can be gathered from the device, and there is no need to <see cref="NextRecord"/>.</para>
        /// </remarks>
        /// <returns>True if the queue of the device is empty or otherwise false</returns>
        public virtual bool IsEmpty()
        {
            throw new NotSupportedException();
        }

        public virtual string GetSerial()
        {
            throw new NotSupportedException();
        }
        #endregion

        #region TestConnection
        /// <summary>
        /// Perform a set of actions which determine that we can communicate with the device successfully
        /// </summary>
        public bool TestConnection(bool connectModemConnection, bool disconnectModemConnection, out bool isConnectError)
        {
            bool result = true;
            isConnectError = true;
            bool wasConnected = _connection.Connected;

            try
            {
                if (!wasConnected)
                {
                    if (!_connection.Connected)
                    {
                        if (_connection is ModemConnection)
                        {
                            if (connectModemConnection)
                            {
                                _connection.Connect();
                            }
                            else
                            {
                                return false;
                            }
                        }
                        else
                        {
                            _connection.Connect();
                        }
                    }
                }

                isConnectError = false;
                IsEmpty();
            }
            catch (Exception)
            {
                result = false;
            }

            if (!wasConnected)
            {
                if (_connection is ModemConnection)
                {
                    if (disconnectModemConnection)
                    {
                        _connection.Disconnect();
                    }
                }
                else
                {
                    _connection.Disconnect();
                }
            }

            return result;
        }

        public virtual bool TestConnection(bool connectModemConnection, bool disconnectModemConnection)
        {
            bool isConnectError;
            return TestConnection(connectModemConnection, disconnectModemConnection, out isConnectError);
        }

        public bool TestConnection()
        {
            return TestConnection(false, false);
        }
        #endregion

        #region NextRecord
        /// <summary>
        /// Iterate over the content of a device Queue and load them
        /// </summary>
        /// <remarks>
        /// <para> NextRecord should be called after Records have been collected from a device, 
        ///        to release memory in hardwares that capable of such release.
        /// </para>
        /// </remarks>
        public virtual void NextRecord()
        {
            throw new NotSupportedException();
        }
        #endregion



        #region GetRecord
        public virtual Record GetRecord()
        {
            throw new NotSupportedException();
        }
        #endregion

        #region Connect / Disconnect Methods
        /// <summary>
        /// Connects to the remote Hardware device.
        /// </summary>
        /// <exception cref="NoReplyException">Thrown if connection failed. </exception>
        public void Connect()
        {
            _connection.Connect();
        }

        /// <summary>
        /// Determine whether the channel is open.
        /// </summary>
        /// <returns> True if the channel is open.</returns>
        public bool Connected
        {
            get { return _connection.Connected; }
        }

        public void AbortRead()
        {
            _connection.AbortRead();
        }

        /// <summary>
        /// Disconnects from the device.
        /// </summary>
        /// <exception cref="TimeoutException">Thrown if the device did not respond within retries and RetryCount.</exception>
        /// <exception cref="NoReplyException">Thrown if the device did not respond.</exception>
        public void Disconnect()
        {
           _connection.Disconnect();
        }
        #endregion

        #region CancelOperation
        public virtual void CancelOperation()
        {
            _operationCanceled = true;
            _connection.CancelOperation();
        }
        #endregion
        public int RetryCount
        {
            get
            {
                return _connection.RetryCount;
            }
        }
    }
}
