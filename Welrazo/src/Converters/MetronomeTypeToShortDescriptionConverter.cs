/*
 * Gives each metronome type a short localized label. For a plain metronome it instead previews its
 * sequences' tempo, reading the MetronomeModel from the MetronomePreviousNextTile passed as the
 * parameter. Any case not matched falls back to value.ToString(), and ConvertBack always throws.
 */
using System;
using System.Globalization;
using Welrazo.CustomControls.Metronomes;
using Welrazo.Enums;
using Welrazo.Models;
using Welrazo.Strings;
using Xamarin.Forms;

namespace Welrazo.Converters
{
    public class MetronomeTypeToShortDescriptionConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (value is MetronomeType t)
            {
                if (t == MetronomeType.AudioTrack)
                {
                    return AppResources.AudioTrack;
                }
                else if (t == MetronomeType.PracticeLoop)
                {
                    return AppResources.Loop;
                }
                else if (t == MetronomeType.AudioTrackMetronome)
                {
                    return AppResources.AudioTrackMetronome;
                }
                else if (t == MetronomeType.Metronome)
                {
                    // A missing tile, model or sequence list skips the preview and falls through
                    // to the type's string form.
                    if (parameter is MetronomePreviousNextTile view)
                    {
                        if (view.BindingContext is MetronomeModel metronome)
                        {
                            if (metronome.MetronomeSequences != null && metronome.MetronomeSequences.Count > 0)
                            {
                                var sequences = metronome.MetronomeSequences;
                                if (sequences.Count == 1)
                                {
                                    return string.Format(AppResources.MetronomeTileSequencesSimplePreview, sequences[0].Tempo);
                                }
                                else if (sequences.Count > 1)
                                {
                                    // The first tempo and the count of the other sequences go into
                                    // the text: three sequences at 120, 140 and 90 bpm give 120
                                    // and 2.
                                    return string.Format(AppResources.MetronomeTileSequencesComplexPreview, sequences[0].Tempo, sequences.Count - 1);
                                }
                            }
                        }
                    }
                }
            }

            // Reached by every unmatched case, including values that aren't a MetronomeType, which
            // return their own string form.
            return value.ToString();
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("MetronomeTypeToShortDescriptionConverter.ConvertBack");
        }
    }
}
