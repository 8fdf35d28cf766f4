/*
 * Numbering starts at 1, so the type's default value 0 matches no keyboard action.
 */
namespace Welrazo.Enums
{
    public enum HardwareKeyboardAction
    {
        StartStopMetronome = 1, 
        StartStopRecording, 
        Next, 
        Previous,
        TapTempo
    }
}
