/*
 * Login and password sent to GetAuthorizationToken; the constructor sets both, and the setters
 * stay public.
 */
namespace ApiClient.DTO.Authentication
{
	public class Credentials : DTOBase
	{
		public string Login { get; set; }

		public string Password { get; set; }

		public Credentials(string login, string password)
		{
			Login = login;
			Password = password;
		}
	}
}
