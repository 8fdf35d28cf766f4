using Xamarin.Forms;

namespace FormsHelper.Controls
{
    /// <summary>
    /// The pages' name for a Picker bound through ItemsSource and SelectedItem.
    /// </summary>
    public class BindablePicker : Picker
    {
    }
}
