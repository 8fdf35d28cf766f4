/*
 * Holds one bar of a horizontal bar chart: a period key string, an integer count and a scale
 * factor that fits bar lengths to the view. The key's length selects its resolution: 10 characters
 * for hours, 8 for days and 6 for months. That resolution drives both a short axis label and a
 * culture-formatted full label. Setters raise change notifications for their own property and for
 * the derived properties that read them.
 */
using System;
using Welrazo.Strings;
using Welrazo.Helpers;
using FormsHelper.Mvvm;

namespace Welrazo.ViewModels.PracticeCharts
{
    public class HorizontalBarChartValueViewModel : ViewModelBase
    {
        /// <summary>
        /// Each length marks a resolution, and the next shorter length doubles as the index where
        /// the finest unit begins.
        /// </summary>
        private const int HoursPeriodResolutionKeyLength = 10;
        private const int DaysPeriodResolutionKeyLength = 8;
        private const int MonthsPeriodResolutionKeyLength = 6;

        private string _key;
        private int _value;
        private double _fitViewScale;

        public string Key
        {
            get
            {
                return _key;
            }
            set
            {
                _key = value;
                OnPropertyChanged("Key");
                OnPropertyChanged("ChartDisplayKey");
            }
        }

        public int Value
        {
            get
            {
                return _value;
            }
            set
            {
                _value = value;
                OnPropertyChanged("Value");
            }
        }

        public double FitViewScale
        {
            get
            {
                return _fitViewScale;
            }
            set
            {
                _fitViewScale = value;
                OnPropertyChanged("FitViewScale");
                // ScaledValue is derived from this field, so bindings must also be told it
                // changed.
                OnPropertyChanged("ScaledValue");
            }
        }

        public double ScaledValue
        {
            get
            {
                // For example, a scale of 0.5 and a value of 40 give a bar length of 20.
                return _fitViewScale * _value;
            }
        }

        public string ChartDisplayKey
        {
            get
            {
                // Each resolution keeps only its last two characters: a 10-character key is cut
                // from index 8, an 8-character key from index 6, and a 6-character key takes
                // indices 4 and 5. Keys of other lengths pass through unchanged, and a null Key
                // throws here.
                if (Key.Length == HoursPeriodResolutionKeyLength)
                {
                    return Key.Substring(DaysPeriodResolutionKeyLength);
                }
                else if (Key.Length == DaysPeriodResolutionKeyLength)
                {
                    return Key.Substring(MonthsPeriodResolutionKeyLength);
                }
                else if (Key.Length == MonthsPeriodResolutionKeyLength)
                {
                    return Key.Substring(4, 2);
                }

                return Key;
            }
        }

        public string LocalizedDisplayKey
        {
            get
            {
                DateTime date = Key.FromPeriodString();

                if (Key.Length == HoursPeriodResolutionKeyLength)
                {
                    string fullDate = date.ToString("D", AppResources.Culture);
                    string start = date.ToString("t", AppResources.Culture);
                    // Adding 59 minutes makes the label span the whole hour, such as 14:00 -
                    // 14:59.
                    string end = date.AddMinutes(59).ToString("t", AppResources.Culture);

                    return $"{fullDate}\n{start} - {end}";
                }
                else if (Key.Length == DaysPeriodResolutionKeyLength)
                {
                    string fullDate = date.ToString("D", AppResources.Culture);
                    return fullDate;
                }
                else if (Key.Length == MonthsPeriodResolutionKeyLength)
                {
                    string fullDate = date.ToString("Y", AppResources.Culture);
                    return fullDate;
                }

                return Key;
            }
        }
        public HorizontalBarChartValueViewModel(string key, int value)
        {
            _key = key;
            _value = value;
            // A starting scale of 1 makes ScaledValue equal Value until a fit scale is assigned.
            _fitViewScale = 1;
        }
    }
}
