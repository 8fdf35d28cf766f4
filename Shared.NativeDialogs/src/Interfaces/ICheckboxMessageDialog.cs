using System.Threading.Tasks;

namespace Shared.NativeDialogs.Interfaces
{
    public interface ICheckboxMessageDialog
    {
        string Title { get; set; }

        string Content { get; set; }

        string CheckboxLabel { get; set; }

        /// <summary>
        /// Completes on Ok with whether the checkbox was ticked; false when the dialog is dismissed.
        /// </summary>
        Task<bool> ShowAsync();
    }
}
