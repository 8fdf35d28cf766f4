/*
 * Stored marker with a name, placed at a bar number within a metronome.
 */
namespace Welrazo.Models
{
  public class MetronomeMarkerModel
  {
    public int Id { get; set; }
    public int BarNumber { get; set; }
    public string Name { get; set; }
  }
}
