/*
 * A single points total, used both to read points and to post pending ones.
 */
namespace ApiClient.DTO.WelrazoCloudBackups
{
	public class WelrazoPointsDTO : DTOBase
	{
		public int CloudUserWelrazoPoints { get; set; }
	}
}
