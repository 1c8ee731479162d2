/*
 * Picture kinds numbered 0 to 2: Success, Fail, then Card.
 */
namespace TorleTor
{
    public enum FaceIdSecurityPictureType : int
    {
        Success,
        Fail,
        Card
    }
}
