/*
 * Declares control of the app's detail area: the current page, the hamburger state, switching tabs
 * by page type, restarting and ending the app.
 */
using System;
using Xamarin.Forms;

namespace Welrazo.ApplicationPages
{
    public interface IDetailsPartNavigator
    {
        Page CurrentPage { get; }

        bool IsHamburgerOpened { get; set; }

        void ChangeTabTo(Type pageType, object navigationParameter = null);

        void RestartDetails();

        void TerminateApp();
    }
}
