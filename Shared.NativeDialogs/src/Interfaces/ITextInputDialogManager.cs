namespace Shared.NativeDialogs.Interfaces
{
    /// <summary>
    /// A message dialog with a one-line text entry; it has no custom action button.
    /// </summary>
    public interface ITextInputDialogManager : IMessageDialog
    {
        bool IsNumericInputOnly { get; set; }

        /// <summary>
        /// The text entered, after ShowAsync completes with true; null otherwise.
        /// </summary>
        string TextEntered { get; }
    }
}
