/*
 * Byte-backed reward kinds; values start at 1, so a zero value matches no member.
 */
namespace ApiClient.DTO.Enums
{
	public enum PromoCodeRewardType : byte
	{
		AdFreeTime = 1,
		WelrazoPoints = 2,
	}
}
