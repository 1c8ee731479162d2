namespace TorleTor
{
    /// <summary>
    /// A user enrolled in the fingerprint module, as Sensor.GetUserIDList reads it.
    /// </summary>
    public class SensorUser
    {
        public int UserId { get; set; }

        public byte SecurityLevel { get; set; }

        public byte Duress { get; set; }

        public byte AuthenticationMode { get; set; }

        public byte AdministrationLevel { get; set; }

        public byte SubID { get; set; }
    }
}
