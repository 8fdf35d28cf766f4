/*
 * Panning choice; Center is 0 and therefore the default value.
 */
namespace ApiClient.DTO.Enums
{
	public enum SoundBalance
	{
		Center,
		Left,
		Right
	}
}
