/*
 * Implicit int values start at LoopPreview = 0, so reordering the members changes their numbers.
 */
namespace ApiClient.DTO.WelrazoLoops.Telemetry
{
	public enum InteractionTypeDTO : int
	{
		LoopPreview,
		LoopShare,
		LoopShareOpen,
		FreeDownload,
		WelrazoPointsPurchase,
		RealMoneyPendingPurchase,
		RealMoneySuccessfulPurchase
	}
}
