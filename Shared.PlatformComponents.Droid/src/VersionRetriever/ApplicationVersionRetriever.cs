/*
 * Reads this app's own package info from the PackageManager with no extra flags and returns its
 * version name and version code as a VersionInformation.
 */
using Android.Content.PM;
using DroidContextHolder;
using Shared.PlatformComponents.VersionRetriever.Interfaces;
using Shared.PlatformComponents.VersionRetriever.Models;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.PlatformComponents.Droid.VersionRetriever.ApplicationVersionRetriever))]

namespace Shared.PlatformComponents.Droid.VersionRetriever
{
    public class ApplicationVersionRetriever: IApplicationVersionRetriever
    {
        public VersionInformation GetApplicationVersionInformation()
        {
            PackageInfo pkgInfo = ContextHolder.FormsContext.PackageManager.GetPackageInfo(ContextHolder.FormsContext.PackageName, 0);

            return new VersionInformation()
            {
                VersionName = pkgInfo.VersionName,
                VersionNumber = pkgInfo.VersionCode
            };
        }
    }
}
