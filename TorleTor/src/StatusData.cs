/*
 * Holds a device's status: last key number, record count, an open flag, and three hardware flags
 * that SetStatusData decodes from a status register.
 */
namespace TorleTor
{
    public class StatusData
    {
        private int _lastKeyNo;
        public int LastKeyNo
        {
            get { return _lastKeyNo; }
            set { _lastKeyNo = value; }
        }

        private int _recordCount;
        public int RecordCount
        {
            get { return _recordCount; }
            set { _recordCount = value; }
        }

        private bool _isOpen;
        public bool IsOpen
        {
            get { return _isOpen; }
            set { _isOpen = value; }
        }

        private bool _hasRelayBoard;
        public bool HasRelayBoard
        {
            get { return _hasRelayBoard; }
            set { _hasRelayBoard = value; }
        }

        private bool _hasDoorSensor;
        public bool HasDoorSensor
        {
            get { return _hasDoorSensor; }
            set { _hasDoorSensor = value; }
        }

        private bool _hasAcknowledge;
        public bool HasAcknowledge
        {
            get { return _hasAcknowledge; }
            set { _hasAcknowledge = value; }
        }

        public StatusData(int lastKeyNo, int recordCount, bool isOpen, bool hasRelayBoard, bool hasDoorSensor, bool hasAcknowledge)
        {
            _lastKeyNo = lastKeyNo;
            _recordCount = recordCount;
            _isOpen = isOpen;
            _hasRelayBoard = hasRelayBoard;
            _hasDoorSensor = hasDoorSensor;
            _hasAcknowledge = hasAcknowledge;
        }

        /// <summary>
        /// Leaves every number at 0 and every flag false until set.
        /// </summary>
        public StatusData()
        { }

        /// <summary>
        /// The bits are active-low: a cleared bit means the feature is present. Example: 5 (binary
        /// 101) gives HasRelayBoard false, HasDoorSensor true and HasAcknowledge false. LastKeyNo,
        /// RecordCount and IsOpen are left unchanged.
        /// </summary>
        public void SetStatusData(int statusRegister)
        {
            HasRelayBoard = ((statusRegister & 1) == 0);
            HasDoorSensor = ((statusRegister & 2) == 0);
            HasAcknowledge = ((statusRegister & 4) == 0);
        }

    }
}
