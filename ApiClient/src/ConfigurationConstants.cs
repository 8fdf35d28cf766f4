/*
 * Holds library-internal constants; the default HTTP client timeout is ten seconds.
 */
namespace ApiClient
{
	internal static class ConfigurationConstants
	{
		internal const int DefaultHttpClientTimeoutSeconds = 10;
	}
}
