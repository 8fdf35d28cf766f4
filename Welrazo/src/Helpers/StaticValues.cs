/*
 * Holds the process-wide objects and values that the helpers share: StaticHelpers reads Settings,
 * RestAdsRotator, CurrentLicenseProductFeatures and the JSON options from here. Each object-valued
 * property creates its object on first read and returns that same instance afterwards. The colour
 * properties and both button styles read Application.Current.Resources, so they can only be used
 * once the application and its resource dictionary exist.
 */
using System.Text.Json;
using Welrazo.Database;
using Welrazo.Licensing.Features;
using Welrazo.RestAds.Management;
using Shared.CameraControl;
using Shared.CameraControl.Models;
using Xamarin.Forms;

namespace Welrazo.Helpers
{
    /// <summary>
    /// Lazily created application-wide singletons and shared styles. The lazy checks are not
    /// locked, so concurrent first access can create more than one instance.
    /// </summary>
    public class StaticValues
    {
        /// <summary>
        /// Backs Database, which builds a DatabaseManager with its parameterless constructor on
        /// first read.
        /// </summary>
        private static volatile DatabaseManager _database;
        /// <summary>
        /// Filled from DependencyResolver on first read. SetBannerAdVisibility starts and stops
        /// rotation through RestAdsRotator, so both of its branches act on this one cached rotator.
        /// </summary>
        private static volatile IRestAdsRotator _restAdsRotator;
        private static volatile GlobalSettings _settings;
        private static JsonSerializerOptions _caseInsensitiveJsonSerializationOptions;
        public static DatabaseManager Database => _database ??= new DatabaseManager();
        public static IRestAdsRotator RestAdsRotator => _restAdsRotator ??= DependencyResolver.LocalGetRestAdsRotator();

        /// <summary>
        /// StaticHelpers reads the recording location, the theme and the remaining offline seconds
        /// from this single GlobalSettings instance, so a change made through it is seen by every
        /// later helper call.
        /// </summary>
        public static GlobalSettings Settings
        {
            get
            {
                if (_settings == null)
                {
                    _settings = new GlobalSettings();
                }

                return _settings;
            }
        }

        /// <summary>
        /// DeserializeObject passes these options to every JSON parse, so all callers share one
        /// options object.
        /// </summary>
        public static JsonSerializerOptions CaseInsensitiveJsonSerializationOptions
        {
            get
            {
                if (_caseInsensitiveJsonSerializationOptions == null)
                {
                    // Case-insensitive names let JSON with differently cased property names bind
                    // to the models.
                    _caseInsensitiveJsonSerializationOptions = new JsonSerializerOptions{ PropertyNameCaseInsensitive = true };
                }

                return _caseInsensitiveJsonSerializationOptions;
            }
        }
        
        /// <summary>
        /// Holds the same text that GetIconFileNameForTheme and GetImageFileName compare
        /// Device.RuntimePlatform against before they add the Images folder prefix.
        /// </summary>
        public const string UWPString = "UWP";

        /// <summary>
        /// Read from the application resources at each access, so the theme colours in force are
        /// used.
        /// </summary>
        public static Color SelectionColor => (Color)Application.Current.Resources["Primary"];
        /// <summary>
        /// The cast needs the ListRowBackground resource to hold a Color; any other value type
        /// throws when this property is read.
        /// </summary>
        public static Color UnselectedListRowColor => (Color)Application.Current.Resources["ListRowBackground"];

        /// <summary>
        /// A plain static flag with no locking; callers set it and clear it themselves.
        /// </summary>
        public static bool IsMetronomeSoundSetDirty;
        
        /// <summary>
        /// Holds default(ProductFeatures) until code assigns it. HasAdsTurnedOff tests the
        /// AdsTurnedOff flag on this value with HasFlag.
        /// </summary>
        public static ProductFeatures CurrentLicenseProductFeatures;

        /// <summary>
        /// Caches for the two button styles below, filled on first read so every button shares one
        /// Style object.
        /// </summary>
        private static Style _simpleMetronomeButtonStyle;
        private static Style _complexMetronomeButtonStyle;
        
        /// <summary>
        /// Binding HeightRequest to the button's own Width makes each button square. The corner
        /// radius is 16 on iOS and 32 elsewhere. This variant also sets a bold, very large white
        /// font with no text transform.
        /// </summary>
        public static Style SimpleMetronomeButtonStyle
        {
            get
            {
                if (_simpleMetronomeButtonStyle == null)
                {
                    // The style is built once and cached, so resources and the theme are read at
                    // first access only, and later resource changes are not reflected.
                    // Application.Current must exist by then.
                    _simpleMetronomeButtonStyle = new Style(typeof(FormsHelper.Controls.QuickButton))
                    {
                        Setters =
                        {
                            new Setter {Property = View.MarginProperty, Value = new Thickness(18, 12, 18, 12)},
                            new Setter
                                {Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                            new Setter {Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center},
                            new Setter
                            {
                                Property = View.HeightRequestProperty,
                                Value = new Binding("Width", source: RelativeBindingSource.Self)
                            },
                            new Setter
                            {
                                Property = Button.CornerRadiusProperty,
                                Value = Device.RuntimePlatform == "iOS" ? 16 : 32
                            },
                            new Setter
                            {
                                Property = FormsHelper.Controls.QuickButton.DefaultBackgroundColorProperty,
                                Value = (Color) Application.Current.Resources["MetronomeDarkerFirst"]
                            },
                            new Setter
                            {
                                Property = Button.FontSizeProperty,
                                Value = (double) Application.Current.Resources["LabelVeryLargeFontSize"]
                            },
                            new Setter
                            {
                                Property = Button.TextColorProperty,
                                Value = (Color) Application.Current.Resources["FontWhite"]
                            },
                            
                            new Setter
                                {Property = Button.FontAttributesProperty, Value = FontAttributes.Bold},
                            new Setter
                                {Property = Button.TextTransformProperty, Value = TextTransform.None}
                        }
                    };
                }

                return _simpleMetronomeButtonStyle;
            }
        }


        /// <summary>
        /// Uses the same square binding, corner radii and background resource as
        /// SimpleMetronomeButtonStyle, but with a 6-unit margin that leaves no top gap and no font
        /// setters. It is built once on first read under the same caching rules.
        /// </summary>
        public static Style ComplexMetronomeButtonStyle
        {
            get
            {
                if (_complexMetronomeButtonStyle == null)
                {
                    _complexMetronomeButtonStyle = new Style(typeof(FormsHelper.Controls.QuickButton))
                    {
                        Setters =
                        {
                            new Setter {Property = View.MarginProperty, Value = new Thickness(6, 0, 6, 6)},
                            new Setter
                                {Property = View.HorizontalOptionsProperty, Value = LayoutOptions.FillAndExpand},
                            new Setter {Property = View.VerticalOptionsProperty, Value = LayoutOptions.Center},
                            new Setter
                            {
                                Property = View.HeightRequestProperty,
                                Value = new Binding("Width", source: RelativeBindingSource.Self)
                            },
                            new Setter
                            {
                                Property = Button.CornerRadiusProperty,
                                Value = Device.RuntimePlatform == "iOS" ? 16 : 32
                            },
                            new Setter
                            {
                                Property = FormsHelper.Controls.QuickButton.DefaultBackgroundColorProperty,
                                Value = (Color) Application.Current.Resources["MetronomeDarkerFirst"]
                            }
                        }
                    };
                }

                return _complexMetronomeButtonStyle;
            }
        }
    }
}
