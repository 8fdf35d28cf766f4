/*
 * Result of GetAuthorizationToken, pairing the user's Guid with a token string.
 */
using System;

namespace ApiClient.DTO.Authentication
{
	public class AuthorizationToken : DTOBase
	{
		public Guid UserId { get; set; }

		public string Token { get; set; }
	}
}
