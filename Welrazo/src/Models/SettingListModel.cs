/*
 * One entry in a settings list, with an id, header, description and icon image.
 */
using Xamarin.Forms;

namespace Welrazo.Models
{
  public class SettingListModel
  {
    public int Id { get; set; }

    public string Header { get; set; }
    public string Description { get; set; }
    public FileImageSource IconImage { get; set; }
  }
}
