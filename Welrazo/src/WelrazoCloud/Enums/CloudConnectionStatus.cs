/*
 * Outcomes of trying to connect; UserLoggedIn is value 0, the type's default.
 */
namespace Welrazo.WelrazoCloud.Enums
{
    public enum CloudConnectionStatus
    {
        UserLoggedIn, 
        UserLoggedInButMissingBackup, 
        MissingWelrazoCloudAccountOrTokenExpired, 
        ConnectionFailed
    }
}
