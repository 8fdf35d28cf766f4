/*
 * Declares a single call that ends the process hosting the app.
 */
namespace Welrazo.Interfaces
{
    public interface IHostProcessManager
    {
        void TerminateHostProcess();
    }
}
