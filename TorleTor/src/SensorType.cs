/*
 * Sensor model codes run consecutively from 48 to 58 in listed order, and zero, the default, has
 * no member.
 */
namespace TorleTor
{
    public enum SensorType : int
    {
        InfineonFingerTip = 48, 
        AtmelFingerChip = 49, 
        AuthenTecFingerLoc_AF_S2 = 50, 
        OpticalFingerprintSensor = 51, 
        STMicroTouchChip = 52, 
        BMF_BLP_100 = 53, 
        SecondOpticalFingerprintSensor = 54, 
        FujitsuMBF310 = 55,
        ThirdOpticalFingerprintSensor = 56,
        FourthOpticalFingerprintSensor = 57,
        AuthenTecFingerLoc_AFS8600 = 58 
    }
}
