/*
 * Holds the state shared by every connection using one physical port. This covers the port object,
 * its name in Data, three lock objects, an initialized flag, a PC check record store and the list
 * of connections using it. SerialConnection keeps one instance per COM name and registers each
 * connection on open. It closes the port when ActiveConnectionsCount drops to zero.
 */
using System;
using System.Collections.Generic;

namespace TorleTor
{
    public class PortData
    {
        #region Fields

        private Object _sendCommandLock;
        private Object _getResultLock;
        private Object _sendCommandAndGetResultLock;
        private Object _port;
        private String _data;
        private bool _initialized;
        /// <summary>
        /// Guarded by _activeConnectionsLock. A connection added twice is counted twice, and Remove
        /// drops one entry per call.
        /// </summary>
        private List<Connection> ActiveConnections = new List<Connection>();
        private Object _activeConnectionsLock = new Object();

        #endregion

        

        #region Properties

        private PCCheckRecords _pcCheckRecords = new PCCheckRecords();

        public PCCheckRecords PCCheckRecords
        {
            get { return _pcCheckRecords; }
        }
        
        public String LastReadData { get; set; }
        
        #endregion

        #region Constructors

        /// <summary>
        /// The lock objects come from the caller, so every connection sharing this port serializes
        /// its sends and reads on the same instances.
        /// </summary>
        public PortData(Object sendCommandLock, Object getResultLock,
                        Object sendCommandAndGetResultLock, Object port, String data, bool initialized)
        {
            _sendCommandLock = sendCommandLock;
            _getResultLock = getResultLock;
            _sendCommandAndGetResultLock = sendCommandAndGetResultLock;
            _port = port;
            _data = data;
            LastReadData = string.Empty;
            _initialized = initialized;
        }
        #endregion

        #region Public Property
        
        public Object SendCommandLock
        {
            get { return _sendCommandLock; }
        }

        public Object GetResultLock
        {
            get { return _getResultLock; }
        }

        public Object SendCommandAndGetResultLock
        {
            get { return _sendCommandAndGetResultLock; }
        }

        public Object Port
        {
            get { return _port; }
        }

        public String Data
        {
            get { return _data; }
        }

        public bool Initialized
        {
            get { return _initialized; }
            set { _initialized = value; }
        }

        #endregion

        public void AddActiveConnections(Connection connection)
        {
            lock (_activeConnectionsLock)
            {
                ActiveConnections.Add(connection);
            }
        }

        public void RemoveActiveConnections(Connection connection)
        {
            lock (_activeConnectionsLock)
            {
                ActiveConnections.Remove(connection);
            }
        }

        /// <summary>
        /// Read without _activeConnectionsLock; SerialConnection.Disconnect checks it while holding
        /// its own list lock.
        /// </summary>
        public int ActiveConnectionsCount
        {
            get { return ActiveConnections.Count; }
        }
    }
}
