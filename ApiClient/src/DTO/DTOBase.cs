/*
 * Empty abstract base shared by the data-transfer classes in this client.
 */
namespace ApiClient.DTO
{
    public abstract class DTOBase
    {}
}
