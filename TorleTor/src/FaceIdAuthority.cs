/*
 * Authority levels 0 to 3, rising from no authority to senior administrator.
 */
namespace TorleTor
{
    public enum FaceIdAuthority : int 
    {
        NoAuthority = 0,
        CommonUser = 1,
        CommonAdministrator = 2,
        SeniorAdministrator = 3
    }
}
