using FormsHelper;
using NativeDialogs.EventArguments;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Playlists
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class AddEditPlaylistPage : ContentPage
    {
    }
}
