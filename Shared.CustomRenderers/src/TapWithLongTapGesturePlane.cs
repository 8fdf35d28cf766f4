/*
 * Provides a view that reports taps and long taps through both a plain event and a bindable
 * command. Each public Invoke method fires its event first, then runs the matching command with
 * the binding context the caller passes in.
 */
using System;
using System.Windows.Input;
using Xamarin.Forms;

namespace Shared.CustomRenderers
{
    public class TapWithLongTapGesturePlane : View
    {

        public static BindableProperty TappedCommandProperty = BindableProperty.Create(propertyName: "TappedCommand", returnType: typeof(ICommand), declaringType: typeof(TapWithLongTapGesturePlane), defaultBindingMode: BindingMode.OneWay);

        public static BindableProperty LongTappedCommandProperty = BindableProperty.Create(propertyName: "LongTappedCommand", returnType: typeof(ICommand), declaringType: typeof(TapWithLongTapGesturePlane), defaultBindingMode: BindingMode.OneWay);

        public ICommand TappedCommand
        {
            get => (ICommand)GetValue(TappedCommandProperty);
            set => SetValue(TappedCommandProperty, value);
        }

        public ICommand LongTappedCommand
        {
            get => (ICommand)GetValue(LongTappedCommandProperty);
            set => SetValue(LongTappedCommandProperty, value);
        }

        public event EventHandler OnTapped;
        public event EventHandler OnLongTapped;

        /// <summary>
        /// Handlers receive null event args and run even when the command is missing or refuses.
        /// The command runs only when it is set and CanExecute returns true for the given binding
        /// context.
        /// </summary>
        public void InvokeOnTapped(object bindingContext)
        {
            OnTapped?.Invoke(this, null);
            if (TappedCommand != null)
            {
                if (TappedCommand.CanExecute(bindingContext))
                {
                    TappedCommand?.Execute(bindingContext);
                }
            }
        }

        /// <summary>
        /// Mirrors InvokeOnTapped for the long-tap event and command.
        /// </summary>
        public void InvokeOnLongTapped(object bindingContext)
        {
            OnLongTapped?.Invoke(this, null);
            if (LongTappedCommand != null)
            {
                if (LongTappedCommand.CanExecute(bindingContext))
                {
                    LongTappedCommand?.Execute(bindingContext);
                }
            }
        }
    }
}
