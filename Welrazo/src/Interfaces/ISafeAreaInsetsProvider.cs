/*
 * Declares queries for the top and bottom safe area insets as doubles.
 */
namespace Welrazo.Interfaces
{
	public interface ISafeAreaInsetsProvider
	{
		double GetTopSafeAreaInsets();

		double GetBottomSafeAreaInsets();
	}
}
