/*
 * Declares lookups of the current locale as a CultureInfo and a country code.
 */
using System.Globalization;

namespace Welrazo.Interfaces
{
	public interface ILocalization
	{
		CultureInfo GetCurrentLocale();

		string GetCountryCode();
	}
}
