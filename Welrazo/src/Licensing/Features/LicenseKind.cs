/*
 * License tiers with explicit integer values: Free is 0 and the four premium tiers are 1 to 4.
 */
namespace Welrazo.Licensing.Features
{
    public enum LicenseKind
    {
        Free = 0,
        WelrazoPremiumBasic = 1,
        WelrazoPremiumPro = 2,
        WelrazoPremiumTime = 3,
        WelrazoPremiumUltimate = 4,
    }
}
