/*
 * Declares a single call that returns the app's version number and name as VersionInformation.
 */
using Shared.PlatformComponents.VersionRetriever.Models;

namespace Shared.PlatformComponents.VersionRetriever.Interfaces
{
    public interface IApplicationVersionRetriever
    {
        VersionInformation GetApplicationVersionInformation();
    }
}
