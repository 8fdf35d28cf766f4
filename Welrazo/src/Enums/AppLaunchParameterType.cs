/*
 * Lists the kinds of parameter the app can be launched with.
 */
namespace Welrazo.Enums
{
    public enum AppLaunchParameterType
    {
        WelrazoCloud, 
        PromoCode, 
        FileStream, 
        LoopShare
    }
}
