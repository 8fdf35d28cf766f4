/*
 * Where navigation into the loops browser started: cloud login, a loop share, or a pending
 * purchase confirmation.
 */
namespace Welrazo.PracticeLoops.Models
{
    public enum PracticeLoopsBrowserNavigationOrigin
    {
        WelrazoCloudLogin = 0,
        LoopShare = 1,
        PendingPurchaseConfirmation = 2,
    }
}
