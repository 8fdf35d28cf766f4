/*
 * Stored playlist with its metronomes. TrackCount is a separately stored number and is not
 * computed from the list.
 */
using System.Collections.Generic;

namespace Welrazo.Models
{
  public class PlaylistModel
  {
    public int Id { get; set; }
    public string Name { get; set; }
    public int TrackCount { get; set; }
    public List<MetronomeModel> Metronomes { get; set; }
  }
}
