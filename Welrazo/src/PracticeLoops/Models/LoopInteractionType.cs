/*
 * Kinds of loop interaction, grouped by value: preview and sharing are 0 to 2, free and points
 * acquisition are 3 and 4, and a real-money purchase is 5 when pending or 6 when successful.
 */
namespace Welrazo.PracticeLoops.Models
{
    public enum LoopInteractionType
    {
        LoopPreview = 0,
        LoopShare = 1,
        LoopShareOpen = 2,

        FreeDownload = 3,
        WelrazoPointsPurchase = 4,

        RealMoneyPendingPurchase = 5,
        RealMoneySuccessfulPurchase = 6,
    }
}
