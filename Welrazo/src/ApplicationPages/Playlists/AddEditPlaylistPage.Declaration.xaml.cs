using FormsHelper;

using SQLite;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Playlists {
	public partial class AddEditPlaylistPage : ContentPage {
	}
}
