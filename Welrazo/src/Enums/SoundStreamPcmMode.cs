/*
 * Chooses the PCM sample format of a sound stream: 16-bit integer or float samples.
 */
namespace Welrazo.Enums
{
    public enum SoundStreamPcmMode
    {
        Pcm16bit, 
        PcmFloat
    }
}
