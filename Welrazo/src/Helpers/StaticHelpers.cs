/*
 * Gathers small helpers used across the app: clamping metronome settings, building and editing
 * beat patterns, picking theme- and platform-specific file names, showing or hiding the banner-ad
 * area, and JSON/XML (de)serialization. Beat patterns are strings of digits 0 to 3, one digit per
 * beat. CreateStandardBeatPattern, IsBeatPatternCorrect, ChangeSelectedDiode and
 * IsBeatPatternMuted all work on that same encoding. Several helpers read the shared StaticValues
 * settings, so their results depend on the current application state.
 */
using System;
using System.Linq;
using System.Text;
using System.Text.Json;
using Xamarin.Forms;
using System.Xml;
using System.Xml.Serialization;
using System.IO;
using Welrazo.ApplicationPages;
using Welrazo.ApplicationPages.Settings;
using Welrazo.Enums;
using Welrazo.Strings;
using Welrazo.ViewModels;
using Welrazo.ExceptionsReporting;
using Welrazo.Licensing.Features;
using Shared.CameraControl.Models;
using Shared.FilePicker.Models;

namespace Welrazo.Helpers
{
    // This is a helper class for various functions
    public static class StaticHelpers
    {
        /// <summary>
        /// Some entries like percentage counters, ...
        /// </summary>
        /// <param name="entry">A Xamarin.Forms.Entry which will be sanitized</param>
        public static void RemoveEntryDotsAndCommas(Entry entry)
        {
            // Only the part before the first comma or dot is kept. For example, "12.5" becomes
            // "12", and ".5" leaves an empty string, which is then replaced with "0".
            if (entry != null && !string.IsNullOrEmpty(entry.Text))
            {
                string[] tempEntryTextValue = entry.Text.Split(new[] {',', '.'});
                entry.Text = tempEntryTextValue[0];
                
                if (string.IsNullOrEmpty(entry.Text))
                {
                    entry.Text = 0.ToString();
                }
            }
        }

        public static DirectoryBrowserUri GetRecordingDirectoryUriInfo()
        {
            // Returns null when no recording location is stored. Otherwise the stored URI fields
            // are copied one by one into the file picker's URI type.
            RecordingStoreUri recordingUri = StaticValues.Settings.RecordingPathUri;
            DirectoryBrowserUri resultUri = null;

            if (recordingUri != null)
            {
                resultUri = new DirectoryBrowserUri
                {
                    Authority = recordingUri.Authority, 
                    EncodedAuthority = recordingUri.EncodedAuthority, 
                    EncodedFragment = recordingUri.EncodedFragment, 
                    EncodedPath = recordingUri.EncodedPath, 
                    Path = recordingUri.Path, 
                    Scheme = recordingUri.Scheme
                };
            }

            return resultUri;
        }

        /// <param name="tempo">Metronome tempo</param>
        public static void CorrectMaximumMinimumTempoValues(ref int tempo)
        {
            // The upper bound is applied first, then the lower bound. For example, 500 becomes 400
            // and 10 becomes 30.
            tempo = tempo > 400 ? 400 : tempo;
            tempo = tempo < 30 ? 30 : tempo;
        }
        
        public static void CorrectMaximumMinimumMeterNumeratorValues(ref int bars)
        {
            bars = bars > 24 ? 24 : bars;
            bars = bars < 1 ? 1 : bars;
        }
        
        public static void CorrectMeterDenominatorValues(ref int barBase)
        {
            // Only these multiples of 4 are accepted, matching the cases in
            // CalculateHelperNotesCount. Any other value, including 0 or negative numbers, falls
            // back to 8.
            var correctValues = new[] { 4, 8, 12, 16, 20, 24 };
            if (!correctValues.Contains(barBase))
            {
                barBase = 8;
            }
        }
        
        public static void CorrectMaximumMinimumLoopsValues(ref int loops)
        {
            // The value 99999 bypasses the clamp entirely. Any other value is limited to 1..999.
            if (loops != 99999)
            {
                loops = loops > 999 ? 999 : loops;
                loops = loops < 1 ? 1 : loops;
            }
        }

        /// <param name="value">Value to correct</param>
        /// <param name="min">Minimal value to use</param>
        /// <param name="max">Maximal value to use</param>
        public static void CorrectMaximumMinimumCustomValues(ref int value, int min, int max)
        {
            value = value > max ? max : value;
            value = value < min ? min : value;
        }

        public static bool IsTempoInRange(int tempo)
        {
            // This uses the same 30..400 bounds as CorrectMaximumMinimumTempoValues, and both ends
            // count as in range.
            return !(tempo < 30 || tempo > 400);
        }

        public static bool IsIntNearby(int currentValue, int requestedValue, int tolerance)
        {
            // The comparison is inclusive. For example, 118 and 120 with tolerance 2 count as
            // nearby.
            var delta = Math.Abs(currentValue - requestedValue);
            bool result = delta <= tolerance;
            return result;
        }

        public static bool IsDoubleNearby(double currentValue, double requestedValue, double tolerance)
        {
            var delta = Math.Abs(currentValue - requestedValue);
            bool result = delta <= tolerance;
            return result;
        }
        
        public static string CreateStandardBeatPattern(int beatsPerBar, int barBase)
        {
            // Digit 3 marks the first beat, 2 a helper beat and 1 a normal beat. A helper beat
            // falls on every modulo-th index after the first.
            var result = new StringBuilder();
            var normalDiode = 1;
            var helperDiode = 2;
            var firstDiode = 3;
            int modulo = CalculateHelperNotesCount(barBase);

            result.Append(firstDiode.ToString()); //First always strong!

            // For example, 4 beats with barBase 8 gives modulo 2. Index 0 gives "3", index 1 gives
            // "1", index 2 gives "2" and index 3 gives "1", so the result is "3121".
            for (var beatIndex = 1; beatIndex < beatsPerBar; beatIndex++)
            {
                if (beatIndex % modulo == 0)
                {
                    result.Append(helperDiode.ToString());
                }
                else
                {
                    result.Append(normalDiode.ToString());
                }
            }
            
            return result.ToString();
        }
        
        public static bool IsBeatPatternCorrect(string beatPattern, int beatsPerBar)
        {
            // A pattern is valid only if its length equals beatsPerBar and every character is one
            // of 0, 1, 2 or 3. The &= keeps the loop running after a failure, but the result stays
            // false.
            if (beatPattern.Length == beatsPerBar)
            {
                bool isCorrect = true;
                string allowedChars = $"{3}{2}{1}{0}";
                
                foreach (var charNumber in beatPattern)
                {
                    isCorrect &= allowedChars.Contains(charNumber.ToString());
                }
                return isCorrect;
            }

            return false;
        }
        
        /// <summary>
        /// Check if beat pattern in any sequence is muted
        /// </summary>
        /// <param name="beatPattern">Sequence beat pattern</param>
        /// <returns>Result of a test</returns>
        public static bool IsBeatPatternMuted(string beatPattern)
        {
            // Returns true as soon as any beat holds digit 0, so one silent beat is enough for the
            // pattern to count as muted.
            foreach (var charNumber in beatPattern)
            {
                if (charNumber.ToString() == 0.ToString())
                {
                    return true;
                }
            }

            return false;
        }

        public static int CalculateHelperNotesCount(int barBase)
        {
            var modulo = 0;
            // The divisor is barBase / 4 for the six supported bases. Any other base leaves it at
            // 0.
            switch (barBase)
            {
                case 4:
                    modulo = 1;
                    break;
                case 8:
                    modulo = 2;
                    break;
                case 12:
                    modulo = 3;
                    break;
                case 16:
                    modulo = 4;
                    break;
                case 20:
                    modulo = 5;
                    break;
                case 24:
                    modulo = 6;
                    break;
            }

            return modulo;
        }

        public static string GetIconFileNameForTheme(string darkThemeFileName)
        {
            // On UWP the "Images/" folder prefix is added before the light-theme check. As a
            // result, "play.png" becomes "Images/play_light.png".
            if (Device.RuntimePlatform == "UWP")
            {
                darkThemeFileName = "Images/" + darkThemeFileName;
            }

            if (StaticValues.Settings.ApplicationTheme == ApplicationTheme.Light)
            {
                // The "_light" suffix is inserted only when the name has exactly one dot. Names
                // with no dot or several dots are returned unchanged.
                string[] resultArray = darkThemeFileName.Split(new []{'.'});
                if (resultArray.Length == 2)
                {
                    return resultArray[0] + "_light." + resultArray[1];
                }
            }
            
            return darkThemeFileName;
        }
        
        public static string GetImageFileName(string fileName)
        {
            if (Device.RuntimePlatform == "UWP")
            {
                fileName = "Images/" + fileName;
            }

            return fileName;
        }

        public static string GetOperatingSystemVendor()
        {
            // iOS maps to one vendor name, and every other platform, UWP included, maps to the
            // second.
            return Device.RuntimePlatform == "iOS" ? "Apple" : "Google";
        }     
        
        public static string GetPrivacyPolicyUrl()
        {
            // The culture name is upper-cased before the check, so "pl" or "pl-PL" selects the
            // localized page. Every other culture gets the default page.
            return AppResources.Culture.Name.ToUpper().Contains("PL") ? "https://app-site.example/pl/polityka-prywatnosci/" : "https://app-site.example/privacy";
        }     
                     
        public static string GetTermsOfUseUrl()
        {
            return AppResources.Culture.Name.ToUpper().Contains("PL") ? "https://app-site.example/pl/warunki-korzystania/" : "https://app-site.example/terms";
        }     
        
        /// <summary>
        /// Inverses a given color
        /// </summary>
        public static Color InverseColor(Color color)
        {
            // Each RGB channel is mirrored around 1. For example, R 0.2 becomes 0.8. The source
            // alpha is not passed on.
            return new Color(1f - color.R, 1f - color.G, 1f - color.B);
        }
        
        public static string ChangeSelectedDiode(string currentBeatPattern, int tappedDiodeIndex)
        {
            // An empty pattern or an index past the end returns the pattern unchanged.
            if (!string.IsNullOrEmpty(currentBeatPattern) && tappedDiodeIndex < currentBeatPattern.Length)
            {
                var stringBuilder = new StringBuilder();
                var diodeNumber = Convert.ToInt32(currentBeatPattern[tappedDiodeIndex].ToString());
                // Tapping cycles the digit 0→1→2→3→0. For example, "3121" tapped at index 1
                // becomes "3221", and a 3 wraps around to 0, which mutes that beat.
                diodeNumber++;
                if (diodeNumber > 3)
                {
                    diodeNumber = 0;
                }

                stringBuilder.Append(currentBeatPattern.Substring(0, tappedDiodeIndex));
                stringBuilder.Append(diodeNumber.ToString());
                stringBuilder.Append(currentBeatPattern.Substring(tappedDiodeIndex + 1, currentBeatPattern.Length - tappedDiodeIndex - 1));
                return stringBuilder.ToString();
            }
            else
            {
                return currentBeatPattern;
            }
        }
        
        public static int CalculateProgressPercentage(double processed, double toProcess)
        {
            // The fraction is truncated toward zero. For example, 1 of 3 gives 33.
            return (int)((processed / toProcess) * 100);
        }


        public static void SetBannerAdVisibility(Page page, bool isOfflineModeEnabled, int bannerHeight)
        {
            if (!isOfflineModeEnabled)
            {
                // Both branches edit the page padding and the ad rotator on the main thread. With
                // ads enabled, the top padding is set to the banner height so the page content
                // sits below the banner.
                Device.BeginInvokeOnMainThread(async () =>
                {
                    page.Padding = new Thickness(page.Padding.Left, bannerHeight, page.Padding.Right, page.Padding.Bottom);
                    MasterPart.SetAdsPadding();
                    
                    try
                    {
                        // When the rotator invokes this callback on a metronome page, the
                        // metronome is stopped and its engine disposed. License checking is
                        // disabled before navigating to the offline-mode settings page.
                        await StaticValues.RestAdsRotator.StartRotatingAds(bannerHeight, 20, async () =>
                        {
                            if (page.BindingContext is MetronomePageViewModel vm)
                            {
                                vm.StopMetronomeIfWorking();
                                vm.DisposeMetronomeEngine();
                                vm.DisableLicenseChecking();
            
                                await NavigationHelper.NavigateOnce(page.Navigation,new OfflineModeSettings());
                            }
                        });
                    }
                    catch (Exception ex)
                    {
                        await ex.LogException("StartRestAdsRotator").ConfigureAwait(false);
                    }
                });
            }
            else
            {
                Device.BeginInvokeOnMainThread(async () =>
                {
                    // With offline mode enabled, the top padding is set back to 0 and rotation is
                    // stopped. Failures from stopping are logged rather than thrown.
                    page.Padding = new Thickness(page.Padding.Left, 0, page.Padding.Right, page.Padding.Bottom);
                    MasterPart.SetAdsPadding();

                    try
                    {
                        StaticValues.RestAdsRotator.StopRotatingAds();
                    }
                    catch (Exception ex)
                    {
                        await ex.LogException("StopRestAdsRotator").ConfigureAwait(false);
                    }
                });
            }
        }
        
        public static string SerializeObject<T>(T source)
        {
            string serializedString = null;
            if (source == null)
                serializedString = string.Empty;

            try
            {
                // Serialization errors are logged and the method then returns null.
                serializedString = JsonSerializer.Serialize(source);
            }
            catch (Exception ex)
            {
                ex.LogException("StaticHelperSerialization").ConfigureAwait(false);
            }

            return serializedString;
        }
        
        public static T DeserializeObject<T> (string jsonString, Func<T, bool> validateDeserializedObject = null)
        {
            T resultObject = default;
            try
            {
                // An empty or null string skips deserialization, so default is returned.
                if (!string.IsNullOrEmpty(jsonString))
                {
                    resultObject = JsonSerializer.Deserialize<T>(jsonString, StaticValues.CaseInsensitiveJsonSerializationOptions);
                }

                // When a validator is given and the object was deserialized, a false result turns
                // it into default. A parse error is logged together with the input text, and the
                // method returns default.
                if (validateDeserializedObject != null)
                {
                    if (resultObject != null)
                    {
                        return validateDeserializedObject.Invoke(resultObject) ? resultObject : default;
                    }
                }
            }
            catch (Exception ex)
            {
                new Exception("Could not deserialize string: \n\n" + jsonString, ex).LogException("StaticHelperSerialization").ConfigureAwait(false);
            }
            
            return resultObject;
        }
        
        public static T DeserializeXmlObject<T>(string xmlString)
        {
            T resultObject = default;
            try
            {
                if (!string.IsNullOrEmpty(xmlString))
                {
                    using TextReader stringReader = new StringReader(xmlString);
                    using XmlReader xmlReader = XmlReader.Create(stringReader, new XmlReaderSettings { DtdProcessing = DtdProcessing.Prohibit, XmlResolver = null });
                    var serializer = new XmlSerializer(typeof(T));
                    resultObject = (T)serializer.Deserialize(xmlReader);
                }
            }
            catch (Exception ex)
            {
                ex.LogException("StaticHelperSerialization").ConfigureAwait(false);
            }

            return resultObject;
        }

        public static bool HasWelrazoPremium()
        {
            // Premium status depends only on remaining offline time. Zero or a negative number
            // means no premium.
            return StaticValues.Settings.RemainingOfflineTimeSeconds > 0;
        }
        
        public static bool HasAdsTurnedOff()
        {
            // Reads the flag from the current license's product features. Other flags set
            // alongside it do not affect the result.
            return StaticValues.CurrentLicenseProductFeatures.HasFlag(ProductFeatures.AdsTurnedOff);
        }
    }
}
