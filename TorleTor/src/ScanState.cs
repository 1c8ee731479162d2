/*
 * Scan result codes are set explicitly from 0x61 upward, and none is zero, so a default ScanState
 * matches no name.
 */
namespace TorleTor
{
    public enum ScanState
    {
        Success = 0x61,
        Scan_Success = 0x62,
        Scan_Fail = 0x63,
        Not_Found = 0x69,
        Not_Matched = 0x6a,
        Try_Again = 0x6b,
        Time_Out = 0x6c,
        Mem_Full = 0x6d,
        Exist_ID = 0x6e,
        Finger_Limit = 0x72,
        Continue = 0x74,
        Unsupported = 0x75,
        Invalid_ID = 0x76,
        Timeout_Match = 0x7a,
        Busy = 0x80,
        Canceled = 0x81,
        Data_Error = 0x82,
        Data_Ok = 0x83,
        Exist_Finger = 0x86,
        Duress_Finger = 0x91,
        Locked = 0xA1,
        /// <summary>
        /// Values do not follow listed order: 0x90 falls below Locked, and 148 is 0x94.
        /// </summary>
        Rejected_Id = 0x90,
        Entrance_Limit = 148

    }
}
