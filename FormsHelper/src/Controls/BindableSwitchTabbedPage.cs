/*
 * Adds a bindable command to TabbedPage that runs whenever CurrentPageChanged fires, subscribed in
 * the constructor. The event sender is passed to both CanExecute and Execute. Execute is skipped
 * when no command is bound or CanExecute returns false.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace FormsHelper.Controls
{
    public class BindableSwitchTabbedPage : TabbedPage
    {
        public static BindableProperty TabChangedCommandProperty = BindableProperty.Create(nameof(TabChangedCommand), typeof(ICommand), typeof(BindableListView), null, BindingMode.OneWay);
		public ICommand TabChangedCommand
        {
            get { return (ICommand)GetValue(TabChangedCommandProperty); }
            set { SetValue(TabChangedCommandProperty, value); }
        }

        public BindableSwitchTabbedPage()
        {
            this.CurrentPageChanged += BindableSwitchTabbedPage_CurrentPageChanged;
        }

        private void BindableSwitchTabbedPage_CurrentPageChanged(object sender, EventArgs e)
        {
            if (TabChangedCommand != null && TabChangedCommand.CanExecute(sender))
            {
                TabChangedCommand?.Execute(sender);
            }
        }
    }
}
