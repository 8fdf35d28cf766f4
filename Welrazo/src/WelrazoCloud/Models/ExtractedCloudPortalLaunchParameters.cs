/*
 * Plain data holder pairing an email with an encrypted access token.
 */
using System.Net.Http;

namespace Welrazo.WelrazoCloud.Models
{
	public class ExtractedCloudPortalLaunchParameters
	{
		public string		Email { get; set; }
		public byte[]		EncryptedAccessToken { get; set; }
    }
}
