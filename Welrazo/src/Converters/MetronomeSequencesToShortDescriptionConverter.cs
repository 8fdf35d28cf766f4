/*
 * Turns a list of metronome sequences into a short localized tile caption for binding: an empty
 * list yields the audio-track label, one sequence its tempo, and several the first tempo plus how
 * many others follow.
 */
using System;
using System.Globalization;
using System.Collections.Generic;

using Xamarin.Forms;

using Welrazo.Strings;
using Welrazo.Models;

namespace Welrazo.Converters
{
	public class MetronomeSequencesToShortDescriptionConverter : IValueConverter
	{
		public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
		{
			List<MetronomeSequenceModel> l_SequencesList = value as List<MetronomeSequenceModel>;
			if ( l_SequencesList != null )
			{
				if (l_SequencesList.Count == 0)
				{
					return AppResources.AudioTrack;
				}
				else if (l_SequencesList.Count == 1)
				{
					return string.Format( AppResources.MetronomeTileSequencesSimplePreview, l_SequencesList[ 0 ].Tempo );
				}
				else if (l_SequencesList.Count > 1)
				{
					// With four sequences this passes the first tempo and 3.
					int l_RestSequencesCount = l_SequencesList.Count - 1;
                    return string.Format( AppResources.MetronomeTileSequencesComplexPreview, l_SequencesList[ 0 ].Tempo, l_RestSequencesCount );
                }
			}
			// Anything that is not such a list, null included, is returned unchanged.
			return value;
		}
		public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
		{
			throw new NotImplementedException( "MetronomeSequencesToShortDescriptionConverter.ConvertBack" );
		}
    }
}
