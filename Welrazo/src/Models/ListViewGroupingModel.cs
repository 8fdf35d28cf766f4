/*
 * Observable group for a grouped list view. The collection's items are the group's rows, Key
 * labels the group, and selection and context menu flags are held on the group itself.
 */
using System.Collections.ObjectModel;
using System.ComponentModel;
using Xamarin.Forms;

namespace Welrazo.Models
{
  public class ListViewGroupingModel<TK,T> : ObservableCollection<T>
  {
    private bool _isContextMenuVisible;

    public TK Key { get; private set; }
    public bool IsSelected { get; set; }
    public bool IsContextMenuVisible
    {
      get
      {
        return _isContextMenuVisible;
      }
      set
      {
        _isContextMenuVisible = value;
        // The notice goes through the collection's own PropertyChanged, so bindings to the group
        // refresh. IsSelected raises no notice.
        OnPropertyChanged(new PropertyChangedEventArgs(nameof(IsContextMenuVisible)));
      }
    }

    public ListViewGroupingModel(TK key)
    {
      Key = key;
      IsSelected = false;
      IsContextMenuVisible = false;
    }
  }
}
