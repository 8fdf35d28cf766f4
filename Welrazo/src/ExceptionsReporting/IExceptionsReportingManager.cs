/*
 * Declares one asynchronous call that sends pending exception reports when there are any.
 */
using System.Threading.Tasks;

namespace Welrazo.ExceptionsReporting
{
    public interface IExceptionsReportingManager
    {
        Task SendExceptionsIfPresent();
    }
}
