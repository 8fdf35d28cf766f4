/*
 * Shows a metronome's 1-based position, such as "3.", in the list that a WrappableGridView
 * parameter holds as its WrapItemsSource. Any other parameter, source type or non-numeric value
 * passes through unchanged, and ConvertBack always throws.
 */
using System;
using System.Globalization;
using System.Linq;
using Welrazo.Models;
using FormsHelper.Controls;
using Xamarin.Forms;

namespace Welrazo.Converters
{
    public class MetronomeIdToOrderNumberConverter : IValueConverter
    {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            if (parameter != null)
            {
                if (parameter is WrappableGridView wrappableGrid)
                {
                    if (wrappableGrid.WrapItemsSource != null)
                    {
                        if (wrappableGrid.WrapItemsSource is System.Collections.Generic.List<MetronomeModel> metronomes)
                        {
                            if (int.TryParse(value.ToString(), out var id))
                            {
                                // IndexOf returns -1 when no metronome has the id, so a missing id
                                // shows as "0."; a match at index 2 shows as "3.".
                                var order = metronomes.IndexOf(metronomes.FirstOrDefault(m => m.Id == id)) + 1;
                                return $"{order}.";
                            }

                        }
                    }
                }
            }

            return value;
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture)
        {
            throw new NotImplementedException("MetronomeIdToOrderNumberConverter.ConvertBack");
        }
    }
}
