namespace Welrazo.Timing
{
    /// <summary>
    /// Marks a player that lights the metronome diodes: it sends the played tick number (or -1 to
    /// turn them off) through MessagingCenter under "MetronomeDiodeLit", with itself as sender.
    /// </summary>
    public interface IMetronomeDiodeLighter
    {
    }
}
