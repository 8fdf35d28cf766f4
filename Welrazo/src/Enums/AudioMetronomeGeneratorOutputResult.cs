/*
 * Reports whether rendering produced speech plus metronome, metronome only, an error, or rejected
 * input.
 */
namespace Welrazo.Enums
{
	public enum AudioMetronomeGeneratorOutputResult
	{
		RenderedMetronomeWithUtterance,
		RenderedMetronomeOnly,
		Error,
		InvalidInput
	}
}
