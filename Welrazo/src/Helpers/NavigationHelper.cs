/*
 * Pushes a page only when the current top page is of a different type, so repeated taps do not
 * stack duplicate pages. Each successful push is reported to an analytics logger that is resolved
 * once and then shared by both methods.
 */
using System.Threading.Tasks;
using Welrazo.Analytics.Engine;
using Xamarin.Forms;

namespace Welrazo.Helpers
{
    public static class NavigationHelper
    {
        private static IAnalyticsEventLogger _analyticsEventLogger;

        public static async Task NavigateOnce(this INavigation navigation, Page targetPage)
        {
            // The logger is resolved on first use and cached in the static field, so later
            // navigations reuse it.
            _analyticsEventLogger ??= DependencyResolver.GetAnalyticsEventLogger();
            var navigationStack = navigation.NavigationStack;
            // An empty navigation stack also blocks the push. With a non-empty stack, only the top
            // page's type is compared, so the same type deeper in the stack does not prevent a
            // push.
            if (navigationStack.Count > 0 && navigationStack[navigationStack.Count - 1].GetType() != targetPage.GetType())
            {
                await navigation.PushAsync(targetPage, true);
                _analyticsEventLogger.LogPageNavigation(targetPage.GetType().Name);
            }
        }

        public static async Task NavigateModalOnce(INavigation navigation, Page targetPage)
        {
            _analyticsEventLogger ??= DependencyResolver.GetAnalyticsEventLogger();
            var navigationStack = navigation.NavigationStack;
            var modalStack = navigation.ModalStack;
            // The check reads both the regular navigation stack and the modal stack, so repeated
            // modal pushes of the same page type are blocked by this test.
            if (navigationStack.Count > 0 && navigationStack[navigationStack.Count - 1].GetType() != targetPage.GetType()
                && (modalStack.Count == 0 || modalStack[modalStack.Count - 1].GetType() != targetPage.GetType()))
            {
                await navigation.PushModalAsync(targetPage, true);
                _analyticsEventLogger.LogPageNavigation(targetPage.GetType().Name);
            }
        }
    }
}
