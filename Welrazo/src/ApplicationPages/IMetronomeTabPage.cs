/*
 * Declares what a metronome tab supplies: a content view, toolbar items, and hooks for appearing,
 * disappearing and size changes.
 */
using System.Collections.Generic;
using Xamarin.Forms;

namespace Welrazo.ApplicationPages
{
    public interface IMetronomeTabPage
    {
        View ContentView { get; }

        IList<ToolbarItem> ToolbarMenu { get; }

        void ExecuteOnAppearing();

        void ExecuteOnDisappearing();

        void ExecuteSizeChanged();
    }
}
