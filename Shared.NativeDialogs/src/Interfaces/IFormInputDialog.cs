using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Shared.NativeDialogs.Interfaces
{
    /// <summary>
    /// A form whose inputs edit the properties of Model named by each input.
    /// </summary>
    public interface IFormInputDialog
    {
        string Content { get; set; }

        string Title { get; set; }

        string CancelButtonText { get; set; }

        /// <summary>
        /// The object the inputs write to; it must be set before any input is edited.
        /// </summary>
        INotifyPropertyChanged Model { get; set; }

        /// <summary>
        /// Adds one Xamarin.Forms view to the form, in a row of the given height.
        /// </summary>
        void AddCustomView(View view, int heightRequest);

        void AddDropdownInput(string labelContent, string modelPropertyName, IEnumerable<string> dropdownValues, int defaultSelectedIndex);

        /// <summary>
        /// Adds a number entry, kept within minValue and maxValue when both are given; onChangeAction
        /// receives each new value.
        /// </summary>
        void AddIntInput(string labelContent, string modelPropertyName, int defaultValue, int? minValue, int? maxValue, Action<int> onChangeAction = null);

        void AddTextInput(string labelContent, string modelPropertyName, string defaultValue);

        /// <summary>
        /// Completes with true when Ok is pressed, false when the dialog is cancelled or dismissed.
        /// </summary>
        Task<bool> ShowAsync();
    }
}
