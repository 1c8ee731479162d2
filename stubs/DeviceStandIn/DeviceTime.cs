// Part of the device stand-ins: a device's own date and time, set apart from this machine's.
using System;

namespace DeviceStandIn
{
    public class DeviceTime
    {
        private TimeSpan _offset;

        public DateTime Now
        {
            get { return DateTime.Now + _offset; }
            set { _offset = value - DateTime.Now; }
        }
    }
}
