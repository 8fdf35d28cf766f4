/*
 * Builds and runs the app's side (hamburger) menu page: header artwork, group separators and a
 * list of menu buttons, most of them created in code rather than in XAML. OnAppearing creates
 * every missing control, on background tasks on most platforms and synchronously on UWP, and
 * queues each UI insertion to the main thread. OnDisappearing removes them all and nulls their
 * fields, so the next appearance rebuilds from current settings and license limits. One click
 * handler tells the buttons apart by reference. Navigation items stop the metronome before opening
 * a page through the parent's current detail page. Toggle items change shared settings and relabel
 * themselves, and MessagingCenter subscriptions keep the icons and labels in step with changes
 * made elsewhere.
 */
using Welrazo.ApplicationPages.CloudManager;
using Welrazo.ApplicationPages.PracticeCharts;
using Welrazo.ApplicationPages.RecordsBrowsing;
using Welrazo.ApplicationPages.Settings;
using Welrazo.ExceptionsReporting;
using Welrazo.Helpers;
using Welrazo.Licensing;
using Welrazo.Licensing.Features;
using Welrazo.Licensing.Models;
using Welrazo.Models;
using Welrazo.PracticeCharts.Engine;
using Welrazo.ViewModels;
using Welrazo.ViewModels.PracticeCharts;
using Welrazo.ViewModels.RecordsBrowsing;
using FormsHelper.Controls;
using Shared.CameraControl.Enums;
using Shared.CameraControl.Models;
using Shared.CustomRenderers;
using Shared.FilePicker.Enums;
using Shared.FilePicker.Models;
using Shared.NativeDialogs;
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using File = Shared.FilePicker.Models.FileData;

namespace Welrazo.ApplicationPages
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class MasterPart : ContentPage
	{
		/// <summary>
		/// Pause, in milliseconds, after a camera or exposure change and before the
		/// "OnHostPageAppearing" message is sent again.
		/// </summary>
		const int QuickCameraChangeMillisecondsDelay = 350;
		private ILicenseManager _licenseManager;
		private IDetailsPartNavigator _parent;
		/// <summary>
		/// Holds the most recently constructed instance so that the static SetAdsPadding can reach
		/// its layout. It is assigned only in the constructor and is never reset in this class.
		/// </summary>
		private static MasterPart ThisPage;
		/// <summary>
		/// Header and background controls built in code. A null field means the control is not
		/// created yet or was torn down, and the queued main-thread callbacks check it before
		/// inserting.
		/// </summary>
		private GradientBox _headerGradientBox;
		private Image _gradientBoxIcon;
		private Label _labelWelrazo;
		private GradientBox _menuItemsGradientBox;
		
		/// <summary>
		/// Menu buttons. A null field means the item is absent. AddHamburgerMenuItems creates only
		/// the null ones, so calling it again adds no duplicates, and each button created there is
		/// wired to HamburgerOptionClicked, which matches the sender against these fields.
		/// </summary>
		private QuickButton _moPracticeCharts;
		private QuickButton _moAchievements;
		private QuickButton _moAdFreeMode;
		private QuickButton _moBrowseRecords;
		private QuickButton _moToggleRecording;
		private QuickButton _moToggleChangeDeviceCamera;
		private QuickButton _moToggleChangeExposureCompensation;
		private QuickButton _moToggleSpeechSynthesis;
		private QuickButton _moToggleSoundsVolume;
		private QuickButton _moToggleSoundsBalance;
		private QuickButton _moSettings;
		private QuickButton _moWelrazoCloud;
		private QuickButton _moGuide;
		private QuickButton _moHelp;
		private QuickButton _moAbout;

		/// <summary>
		/// Thin lines between menu groups, managed by the same null-means-absent rule as the
		/// buttons.
		/// </summary>
		private BoxView _separatorPracticeCharts;
		private BoxView _separatorAdFreeMode;
		private BoxView _separatorBrowseRecords;
		private BoxView _separatorToggles;
		private BoxView _separatorSettings;

		/// <summary>
		/// The parent supplies the current detail page, whose Navigation is used to push pages, and
		/// the IsHamburgerOpened flag that closes the menu after a click.
		/// </summary>
		public MasterPart(IDetailsPartNavigator parent)
		{
			InitializeComponent();

			Title = Strings.AppResources.ApplicationTitle;
			_licenseManager = DependencyResolver.LocalGetLicenseManager();
			_parent = parent;
			ThisPage = this;
		}

		/// <summary>
		/// Controls are built before the subscriptions are made. On non-UWP platforms the build
		/// finishes later on background tasks, so a message can arrive before a button exists, and
		/// every handler null-checks the buttons for that case.
		/// </summary>
		protected override void OnAppearing()
		{
			InitializeControls();

			MessagingCenter.Subscribe<Page>(this, "OnQuickSettingsMenuChanging", OnQuickSettingsMenuChanging);
			MessagingCenter.Subscribe<Page>(this, "OnQuickSettingsValuesChange", OnQuickSettingsValuesChange);

			MessagingCenter.Subscribe<IAchievementsEvaluator>(this, "OnActionNotificationClaimRewardTapped", OnActionNotificationClaimRewardTapped);
			MessagingCenter.Subscribe<IAchievementsEvaluator>(this, "OnAchievementGranted", OnAchievementGranted);
			MessagingCenter.Subscribe<AchievementsBrowserViewModel>(this, "OnAchievementsClaimed", OnAchievementsClaimed);
			MessagingCenter.Subscribe<Metronomes.SimpleMetronomePage>(this, "OnAdFreeTimeGranted", OnAdFreeTimeGranted);
			MessagingCenter.Subscribe<ViewModels.Settings.OfflineModeSettingsViewModel>(this, "OnAdFreeTimeForeverPurchased", OnAdFreeTimeForeverPurchased);

			base.OnAppearing();
		}
		/// <summary>
		/// Undoes OnAppearing: it unsubscribes the same messages and removes and nulls every built
		/// control. Nulling the fields also makes any main-thread insertion still queued from a
		/// background build skip its Add.
		/// </summary>
		protected override void OnDisappearing()
		{
			base.OnDisappearing();

			MessagingCenter.Unsubscribe<Page>(this, "OnQuickSettingsMenuChanging");
			MessagingCenter.Unsubscribe<Page>(this, "OnQuickSettingsValuesChange");
			MessagingCenter.Unsubscribe<IAchievementsEvaluator>(this, "OnActionNotificationClaimRewardTapped");
			MessagingCenter.Unsubscribe<IAchievementsEvaluator>(this, "OnAchievementGranted");
			MessagingCenter.Unsubscribe<AchievementsBrowserViewModel>(this, "OnAchievementsClaimed");
			MessagingCenter.Unsubscribe<Metronomes.SimpleMetronomePage>(this, "OnAdFreeTimeGranted");
			MessagingCenter.Unsubscribe<ViewModels.Settings.OfflineModeSettingsViewModel>(this, "OnAdFreeTimeForeverPurchased");

			if (_headerGradientBox != null)
			{
				GridHeader.Children.Remove(_headerGradientBox);
				_headerGradientBox = null;
			}
			if (_gradientBoxIcon != null)
			{
				GridHeader.Children.Remove(_gradientBoxIcon);
				_gradientBoxIcon = null;
			}
			if (_labelWelrazo != null)
			{
				GridHeader.Children.Remove(_labelWelrazo);
				_labelWelrazo = null;
			}
			if (_menuItemsGradientBox != null)
			{
				GridScrollView.Children.Remove(_menuItemsGradientBox);
				_menuItemsGradientBox = null;
			}
			ClearHamburgerMenuItems();
		}

		/// <summary>
		/// Each call is null-safe, so a partly built menu can be cleared. Afterwards every field is
		/// null, and the next AddHamburgerMenuItems recreates the whole list in its fixed order.
		/// </summary>
		private void ClearHamburgerMenuItems()
		{
			ClearHamburgerMenuItem(ref _moPracticeCharts);
			ClearHamburgerMenuItem(ref _moAchievements);
			ClearSeparator(ref _separatorPracticeCharts);

			ClearHamburgerMenuItem(ref _moAdFreeMode);
			ClearSeparator(ref _separatorAdFreeMode);

			ClearHamburgerMenuItem(ref _moBrowseRecords);
			ClearSeparator(ref _separatorBrowseRecords);

			ClearHamburgerMenuItem(ref _moToggleRecording);
			ClearHamburgerMenuItem(ref _moToggleChangeDeviceCamera);
			ClearHamburgerMenuItem(ref _moToggleChangeExposureCompensation);
			ClearHamburgerMenuItem(ref _moToggleSpeechSynthesis);
			ClearHamburgerMenuItem(ref _moToggleSoundsVolume);
			ClearHamburgerMenuItem(ref _moToggleSoundsBalance);
			ClearSeparator(ref _separatorToggles);

			ClearHamburgerMenuItem(ref _moSettings);
			ClearHamburgerMenuItem(ref _moWelrazoCloud);
			ClearSeparator(ref _separatorSettings);

			ClearHamburgerMenuItem(ref _moGuide);
			ClearHamburgerMenuItem(ref _moHelp);
			ClearHamburgerMenuItem(ref _moAbout);
		}

		/// <summary>
		/// The field is passed by ref so that the field itself is set to null. The click handler is
		/// detached so the removed button no longer calls into this page.
		/// </summary>
		private void ClearHamburgerMenuItem(ref QuickButton quickButton)
		{
			if (quickButton != null)
			{
				SlHamburgerOptions.Children.Remove(quickButton);
				quickButton.Clicked -= HamburgerOptionClicked;
				quickButton = null;
			}
		}

		/// <summary>
		/// Same as the button version, but separators have no handler to detach.
		/// </summary>
		private void ClearSeparator(ref BoxView separator)
		{
			if (separator != null)
			{
				SlHamburgerOptions.Children.Remove(separator);
				separator = null;
			}
		}

		/// <summary>
		/// On non-UWP platforms two background tasks run at once, one for the header and background
		/// and one for the menu items. Controls are constructed off the UI thread and only inserted
		/// through BeginInvokeOnMainThread. On UWP everything runs on the calling thread, and
		/// AddHamburgerMenuItems is not awaited there, so it runs synchronously up to its first
		/// await (the camera name lookup) and finishes later.
		/// </summary>
		private void InitializeControls()
		{
			if (Device.RuntimePlatform != Device.UWP)
			{
				Task.Run(() =>
				{
					InitializeHeaderGradientBox();
					FillGradientBoxControls();
					InitializeMenuItemsGradientBox();
				});
				Task.Run(async () =>
				{
					await AddHamburgerMenuItems();
				});
			}
			else
			{
				InitializeHeaderGradientBox();
				FillGradientBoxControls();
				InitializeMenuItemsGradientBox();
				AddHamburgerMenuItems();
			}
		}

		/// <summary>
		/// The gradient runs from the "Primary" to the "Accent" resource colours and spans both
		/// header columns, behind the icon in column 0 and the title in column 1.
		/// </summary>
		private void InitializeHeaderGradientBox()
		{
			if (_headerGradientBox == null)
			{
				_headerGradientBox = new GradientBox();
				_headerGradientBox.StartColor = (Color)Application.Current.Resources["Primary"];
				_headerGradientBox.EndColor = (Color)Application.Current.Resources["Accent"];
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_headerGradientBox != null)
					{
						GridHeader.Children.Add(_headerGradientBox);
						Grid.SetColumnSpan(_headerGradientBox, 2);
					}
				});
			}
		}

		/// <summary>
		/// The icon goes in header column 0 and the title in column 1. On iOS both are
		/// bottom-aligned and the title gets an extra bottom margin of 9; on other platforms both
		/// are vertically centred.
		/// </summary>
		private void FillGradientBoxControls()
		{
			if (_gradientBoxIcon == null)
			{
				_gradientBoxIcon = new Image();
				_gradientBoxIcon.Source = ImageSource.FromFile("icon.png");
				_gradientBoxIcon.HorizontalOptions = LayoutOptions.Start;
				_gradientBoxIcon.VerticalOptions = Device.RuntimePlatform == Device.iOS ? LayoutOptions.End : LayoutOptions.Center;
				_gradientBoxIcon.Margin = new Thickness(12, 3, 3, 3);
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_gradientBoxIcon != null)
					{
						GridHeader.Children.Add(_gradientBoxIcon);
						Grid.SetColumn(_gradientBoxIcon, 0);
					}
				});
			}

			if (_labelWelrazo == null)
			{
				_labelWelrazo = new Label();
				_labelWelrazo.Text = Strings.AppResources.ApplicationTitle;
				_labelWelrazo.FontSize = Device.GetNamedSize(NamedSize.Large, typeof(Label));
				_labelWelrazo.TextColor = (Color)Application.Current.Resources["FontAccentedWhite"];
				_labelWelrazo.HorizontalOptions = LayoutOptions.Start;
				_labelWelrazo.VerticalOptions = Device.RuntimePlatform == Device.iOS ? LayoutOptions.End : LayoutOptions.Center;
				_labelWelrazo.Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(6, 0, 6, 9) : new Thickness(6, 0, 6, 0);
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_labelWelrazo != null)
					{
						GridHeader.Children.Add(_labelWelrazo);
						Grid.SetColumn(_labelWelrazo, 1);
					}
				});
			}
		}

		/// <summary>
		/// The gradient is placed in row 1 of GridScrollView and then lowered beneath its siblings,
		/// so it draws behind the menu items as their background.
		/// </summary>
		private void InitializeMenuItemsGradientBox()
		{
			if (_menuItemsGradientBox == null)
			{
				_menuItemsGradientBox = new GradientBox();
				_menuItemsGradientBox.StartColor = (Color)Application.Current.Resources["MetronomeButton"];
				_menuItemsGradientBox.EndColor = (Color)Application.Current.Resources["PrimaryDark"];
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_menuItemsGradientBox != null)
					{
						GridScrollView.Children.Add(_menuItemsGradientBox);
						Grid.SetRow(_menuItemsGradientBox, 1);
						GridScrollView.LowerChild(_menuItemsGradientBox);
					}
				});
			}
		}

		/// <summary>
		/// Shared factory for plain menu items: a label, an icon name resolved for the current
		/// theme by StaticHelpers, and the common click handler.
		/// </summary>
		private QuickButton CreateHamburgerMenuOption(string iconText, string iconImageName)
		{
			QuickButton quickButton = new QuickButton();
			quickButton.Text = iconText;
			quickButton.ImageSource = ImageSource.FromFile(StaticHelpers.GetIconFileNameForTheme(iconImageName));
			quickButton.Clicked += HamburgerOptionClicked;
			return quickButton;
		}

		/// <summary>
		/// The order of the Children.Add calls sets the menu order: practice charts, achievements,
		/// separator, ad-free item and separator (unless the license removes purchases), records,
		/// separator, the optional quick toggles, a toggles separator, settings, cloud, separator,
		/// guide, help and about. Items whose enabling setting is off are skipped.
		/// </summary>
		private async Task AddHamburgerMenuItems()
		{
			LicenseLimits limits = _licenseManager.GetCurrentLicenseLimits(false);

			if (_moPracticeCharts == null)
			{
				_moPracticeCharts = CreateHamburgerMenuOption(Strings.AppResources.PagenamePracticeCharts, "ic_hamburger_practice_charts.png");
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_moPracticeCharts != null)
					{
						SlHamburgerOptions.Children.Add(_moPracticeCharts);
					}
				});
			}

			if (_moAchievements == null)
			{
				// The dotted icon marks achievements waiting to be claimed. OnAchievementGranted
				// and OnAchievementsClaimed swap it later without rebuilding.
				if (StaticValues.Settings.HasPendingClaimAchievements)
				{
					_moAchievements = CreateHamburgerMenuOption(Strings.AppResources.PagenameAchievements, "ic_hamburger_achievements_dot.png");
				}
				else
				{
					_moAchievements = CreateHamburgerMenuOption(Strings.AppResources.PagenameAchievements, "ic_hamburger_achievements.png");
				}
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_moAchievements != null)
					{
						SlHamburgerOptions.Children.Add(_moAchievements);
					}
				});
			}

			if (_separatorPracticeCharts == null)
			{
				_separatorPracticeCharts = CreateGroupSeparatorLine();
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_separatorPracticeCharts != null)
					{
						SlHamburgerOptions.Children.Add(_separatorPracticeCharts);
					}
				});
			}

			// This button is not built by CreateHamburgerMenuOption because its text is data-bound
			// to "RemainingOfflineTimeString" on the binding context it inherits from the page.
			// OnAdFreeTimeGranted refreshes that value through the view model.
			if (_moAdFreeMode == null && !limits.HasFeature(ProductFeatures.PurchasesMenuRemoved))
			{
				_moAdFreeMode = new QuickButton();
				_moAdFreeMode.SetBinding(Button.TextProperty, "RemainingOfflineTimeString");
				_moAdFreeMode.ImageSource = ImageSource.FromFile(StaticHelpers.GetIconFileNameForTheme("ic_hamburger_ad_free.png"));
				_moAdFreeMode.Clicked += HamburgerOptionClicked;
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_moAdFreeMode != null)
					{
						SlHamburgerOptions.Children.Add(_moAdFreeMode);
					}
				});
			}
			// Uses the same license check as the ad-free item, so the item and its separator
			// appear or are skipped together.
			if (_separatorAdFreeMode == null && !limits.HasFeature(ProductFeatures.PurchasesMenuRemoved))
			{
				_separatorAdFreeMode = CreateGroupSeparatorLine();
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_separatorAdFreeMode != null)
					{
						SlHamburgerOptions.Children.Add(_separatorAdFreeMode);
					}
				});
			}

			if (_moBrowseRecords == null)
			{
				_moBrowseRecords = CreateHamburgerMenuOption(Strings.AppResources.PagenameBrowseRecordingDirectory, "ic_hamburger_recordings.png");
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_moBrowseRecords != null)
					{
						SlHamburgerOptions.Children.Add(_moBrowseRecords);
					}
				});
			}
			if (_separatorBrowseRecords == null)
			{
				_separatorBrowseRecords = CreateGroupSeparatorLine();
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_separatorBrowseRecords != null)
					{
						SlHamburgerOptions.Children.Add(_separatorBrowseRecords);
					}
				});
			}

			// The initial label shows the action a tap would take: "turn off" while recording is
			// enabled, "turn on" otherwise.
			if (_moToggleRecording == null && StaticValues.Settings.IsQuickRecordingEnablingAllowed)
			{
				string text = StaticValues.Settings.IsRecordingEnabled ? Strings.AppResources.TurnOffRecording : Strings.AppResources.TurnOnRecording;
				_moToggleRecording = CreateHamburgerMenuOption(text, "ic_hamburger_toggle_rec.png");
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_moToggleRecording != null)
					{
						SlHamburgerOptions.Children.Add(_moToggleRecording);
					}
				});
			}
			// Needs the quick-change permission and a camera setup that has been both scanned and
			// defaulted. GetSelectedCameraFriendlyName returns null when no stored camera matches,
			// and string concatenation then appends nothing.
			if (_moToggleChangeDeviceCamera == null && StaticValues.Settings.IsQuickCameraChangingAllowed && StaticValues.Settings.IsDeviceCameraSetupScanned && StaticValues.Settings.IsDeviceCameraSetupDefaulted)
			{
				string text = Strings.AppResources.Camera;
				text += await GetSelectedCameraFriendlyName();
				_moToggleChangeDeviceCamera = CreateHamburgerMenuOption(text, "ic_hamburger_switch_camera.png");
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_moToggleChangeDeviceCamera != null)
					{
						SlHamburgerOptions.Children.Add(_moToggleChangeDeviceCamera);
					}
				});
			}
			// Maps the stored compensation to a label. The default branch covers NoChange and any
			// value not listed.
			if (_moToggleChangeExposureCompensation == null && StaticValues.Settings.IsQuickRecordingExposureCompensationAllowed && StaticValues.Settings.IsDeviceCameraSetupScanned && StaticValues.Settings.IsDeviceCameraSetupDefaulted)
			{
				string text = "";
				switch (StaticValues.Settings.RecordingExposureCompensation)
				{
					case RecordingExposureCompensation.MorePhotoDarkness:
						text = Strings.AppResources.LabelExposure + ": " + Strings.AppResources.ExposureCompensationDarken + " 100%";
						break;
					case RecordingExposureCompensation.LessPhotoDarkness:
						text = Strings.AppResources.LabelExposure + ": " + Strings.AppResources.ExposureCompensationDarken + " 50%";
						break;
					case RecordingExposureCompensation.LessPhotoBrightness:
						text = Strings.AppResources.LabelExposure + ": " + Strings.AppResources.ExposureCompensationBrighten + " 50%";
						break;
					case RecordingExposureCompensation.MorePhotoBrightness:
						text = Strings.AppResources.LabelExposure + ": " + Strings.AppResources.ExposureCompensationBrighten + " 100%";
						break;
					default:
						text = Strings.AppResources.LabelExposure + ": " + Strings.AppResources.ExposureCompensationNoChange;
						break;
				}
				_moToggleChangeExposureCompensation = CreateHamburgerMenuOption(text, "ic_hamburger_exposure.png");
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_moToggleChangeExposureCompensation != null)
					{
						SlHamburgerOptions.Children.Add(_moToggleChangeExposureCompensation);
					}
				});
			}
			if (_moToggleSpeechSynthesis == null && StaticValues.Settings.IsQuickSpeechSynthesisEnablingAllowed)
			{
				string text = StaticValues.Settings.IsSpeechSynthesisEnabled ? Strings.AppResources.TurnOffSpeechSynthesis : Strings.AppResources.TurnOnSpeechSynthesis;
				_moToggleSpeechSynthesis = CreateHamburgerMenuOption(text, "ic_hamburger_speech.png");
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_moToggleSpeechSynthesis != null)
					{
						SlHamburgerOptions.Children.Add(_moToggleSpeechSynthesis);
					}
				});
			}

			if (_moToggleSoundsVolume == null && StaticValues.Settings.IsQuickMetronomeSoundsVolumeChangingAllowed)
			{
				// The label shows the current percentage, e.g. a stored value of 75 gives the
				// volume label followed by ": 75%".
				_moToggleSoundsVolume = CreateHamburgerMenuOption(Strings.AppResources.LabelMetronomeSoundVolume + ": " + StaticValues.Settings.MetronomeSoundVolumePercent + "%", "ic_settings_volume.png");
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_moToggleSoundsVolume != null)
					{
						SlHamburgerOptions.Children.Add(_moToggleSoundsVolume);
					}
				});
			}
			if (_moToggleSoundsBalance == null && StaticValues.Settings.IsQuickSoundsBalanceChangingAllowed)
			{
				string text = "";
				// A balance value outside the three listed cases leaves the label as an empty
				// string.
				switch (StaticValues.Settings.MetronomeSoundBalance)
				{
					case Enums.MetronomeSoundBalance.Center:
						text = Strings.AppResources.QuickSoundsBalanceCenter;
						break;
					case Enums.MetronomeSoundBalance.Left:
						text = Strings.AppResources.QuickSoundsBalanceLeft;
						break;
					case Enums.MetronomeSoundBalance.Right:
						text = Strings.AppResources.QuickSoundsBalanceRight;
						break;
				}
				_moToggleSoundsBalance = CreateHamburgerMenuOption(text, "ic_settings_pan.png");
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_moToggleSoundsBalance != null)
					{
						SlHamburgerOptions.Children.Add(_moToggleSoundsBalance);
					}
				});
			}

			if (_separatorToggles == null)
			{
				// Only these four permissions are checked. A menu showing only the camera and
				// exposure toggles therefore gets no separator after them.
				if (StaticValues.Settings.IsQuickRecordingEnablingAllowed
					|| StaticValues.Settings.IsQuickSpeechSynthesisEnablingAllowed
					|| StaticValues.Settings.IsQuickSoundsBalanceChangingAllowed
					|| StaticValues.Settings.IsQuickMetronomeSoundsVolumeChangingAllowed)
				{
					_separatorToggles = CreateGroupSeparatorLine();
					Device.BeginInvokeOnMainThread(() =>
					{
						if (_separatorToggles != null)
						{
							SlHamburgerOptions.Children.Add(_separatorToggles);
						}
					});
				}
			}

			if (_moSettings == null)
			{
				_moSettings = CreateHamburgerMenuOption(Strings.AppResources.PagenameSettings, "ic_hamburger_settings.png");
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_moSettings != null)
					{
						SlHamburgerOptions.Children.Add(_moSettings);
					}
				});
			}
			if (_moWelrazoCloud == null)
			{
				_moWelrazoCloud = CreateHamburgerMenuOption(Strings.AppResources.WelrazoCloud, "ic_cloud_sync_small.png");
				Device.BeginInvokeOnMainThread(() => {
					if (_moWelrazoCloud != null)
					{
						SlHamburgerOptions.Children.Add(_moWelrazoCloud);
					}
				});
			}
			if (_separatorSettings == null)
			{
				_separatorSettings = CreateGroupSeparatorLine();
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_separatorSettings != null)
					{
						SlHamburgerOptions.Children.Add(_separatorSettings);
					}
				});
			}

			if (_moGuide == null)
			{
				_moGuide = CreateHamburgerMenuOption(Strings.AppResources.UsersManual, "ic_hamburger_guide.png");
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_moGuide != null)
					{
						SlHamburgerOptions.Children.Add(_moGuide);
					}
				});
			}
			if (_moHelp == null)
			{
				_moHelp = CreateHamburgerMenuOption(Strings.AppResources.PagenameHelp, "ic_hamburger_help.png");
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_moHelp != null)
					{
						SlHamburgerOptions.Children.Add(_moHelp);
					}
				});
			}
			if (_moAbout == null)
			{
				_moAbout = CreateHamburgerMenuOption(Strings.AppResources.PagenameAbout, "ic_hamburger_about.png");
				Device.BeginInvokeOnMainThread(() =>
				{
					if (_moAbout != null)
					{
						SlHamburgerOptions.Children.Add(_moAbout);
					}
				});
			}
		}

		/// <summary>
		/// Every menu button calls this handler. Each block compares the sender with one field by
		/// reference, and since each field is a distinct button, at most one block runs per click.
		/// Navigation items stop the metronome, dispose its engine, disable license checking and
		/// then push a page once onto the current detail page. At the end the menu closes unless
		/// the volume or balance block asked to keep it open.
		/// </summary>
		private async void HamburgerOptionClicked(object sender, EventArgs e)
		{
			bool hasToSuppressHidingHamburger = false;
			// The binding context may not be a MetronomePageViewModel. Every call on it uses ?.,
			// so those steps do nothing when the cast gives null.
			MetronomePageViewModel castedBindingContext = BindingContext as MetronomePageViewModel;

			if (sender == _moPracticeCharts)
			{
				castedBindingContext?.StopMetronomeIfWorking();
				castedBindingContext?.DisposeMetronomeEngine(false);
				castedBindingContext?.DisableLicenseChecking();

				PracticeChartsPage page = new PracticeChartsPage(new PracticeChartsViewModel(), false);
				await NavigationHelper.NavigateOnce(_parent.CurrentPage.Navigation, page);
			}
			if (sender == _moAchievements)
			{
				castedBindingContext?.StopMetronomeIfWorking();
				castedBindingContext?.DisposeMetronomeEngine(false);
				castedBindingContext?.DisableLicenseChecking();

				AchievementsBrowserPage page = new AchievementsBrowserPage(new AchievementsBrowserViewModel(false));
				await NavigationHelper.NavigateOnce(_parent.CurrentPage.Navigation, page);
			}

			if (sender == _moAdFreeMode)
			{
				castedBindingContext?.StopMetronomeIfWorking();
				castedBindingContext?.DisposeMetronomeEngine(false);
				castedBindingContext?.DisableLicenseChecking();

				OfflineModeSettings page = new OfflineModeSettings();
				await NavigationHelper.NavigateOnce(_parent.CurrentPage.Navigation, page);
			}

			if (sender == _moBrowseRecords)
			{
				castedBindingContext?.StopMetronomeIfWorking();
				castedBindingContext?.DisposeMetronomeEngine(false);
				castedBindingContext?.DisableLicenseChecking();

				// On iOS a video file is picked, and cancelling the picker yields null, so no page
				// opens. Other platforms open the recordings list page instead.
				if (Device.RuntimePlatform == Device.iOS)
				{
					File file = await DependencyResolver.GetFilePicker().PickSingleFileAsync(FilePickerFilesType.Video);
					if (file != null)
					{
						RecordPlayer page = new RecordPlayer(new RecordPlayerViewModel(_parent.CurrentPage.Navigation, file));
						await NavigationHelper.NavigateOnce(_parent.CurrentPage.Navigation, page);
					}
				}
				else
				{
					RecordsListPage page = new RecordsListPage();
					await NavigationHelper.NavigateOnce(_parent.CurrentPage.Navigation, page);
				}
			}

			// Flips the setting and shows the opposite action on the label. It then sends the host
			// page appearing or disappearing message to subscribers and asks the view model to
			// refresh the camera view's visibility.
			if (sender == _moToggleRecording)
			{
				StaticValues.Settings.IsRecordingEnabled = !StaticValues.Settings.IsRecordingEnabled;
				if (StaticValues.Settings.IsRecordingEnabled)
				{
					_moToggleRecording.Text = Strings.AppResources.TurnOffRecording;
					MessagingCenter.Send<Page>(this, "OnHostPageAppearing");
				}
				else
				{
					_moToggleRecording.Text = Strings.AppResources.TurnOnRecording;
					MessagingCenter.Send<Page>(this, "OnHostPageDisappearing");
				}
				castedBindingContext?.RefreshCameraViewVisibility();
			}
			// While recording is enabled, subscribers get "OnHostPageDisappearing" before the
			// switch and "OnHostPageAppearing" after the label update and the fixed delay. With
			// recording off, only the switch and the relabel happen.
			if (sender == _moToggleChangeDeviceCamera)
			{
				if (StaticValues.Settings.IsRecordingEnabled)
				{
					MessagingCenter.Send<Page>(this, "OnHostPageDisappearing");
				}
				await SelectNextCamera();
				_moToggleChangeDeviceCamera.Text = Strings.AppResources.Camera + await GetSelectedCameraFriendlyName();
				await Task.Delay(QuickCameraChangeMillisecondsDelay);
				if (StaticValues.Settings.IsRecordingEnabled)
				{
					MessagingCenter.Send<Page>(this, "OnHostPageAppearing");
				}
			}
			if (sender == _moToggleChangeExposureCompensation)
			{
				if (StaticValues.Settings.IsRecordingEnabled)
				{
					MessagingCenter.Send<Page>(this, "OnHostPageDisappearing");
				}
				// Cycles MorePhotoDarkness → LessPhotoDarkness → NoChange → LessPhotoBrightness →
				// MorePhotoBrightness → MorePhotoDarkness, and the label shows the new value. A
				// value outside these five cases is left unchanged.
				switch (StaticValues.Settings.RecordingExposureCompensation)
				{
					case RecordingExposureCompensation.MorePhotoDarkness:
						_moToggleChangeExposureCompensation.Text = Strings.AppResources.LabelExposure + ": " + Strings.AppResources.ExposureCompensationDarken + " 50%";
						StaticValues.Settings.RecordingExposureCompensation = RecordingExposureCompensation.LessPhotoDarkness;
						break;
					case RecordingExposureCompensation.LessPhotoDarkness:
						_moToggleChangeExposureCompensation.Text = Strings.AppResources.LabelExposure + ": " + Strings.AppResources.ExposureCompensationNoChange;
						StaticValues.Settings.RecordingExposureCompensation = RecordingExposureCompensation.NoChange;
						break;
					case RecordingExposureCompensation.NoChange:
						_moToggleChangeExposureCompensation.Text = Strings.AppResources.LabelExposure + ": " + Strings.AppResources.ExposureCompensationBrighten + " 50%";
						StaticValues.Settings.RecordingExposureCompensation = RecordingExposureCompensation.LessPhotoBrightness;
						break;
					case RecordingExposureCompensation.LessPhotoBrightness:
						_moToggleChangeExposureCompensation.Text = Strings.AppResources.LabelExposure + ": " + Strings.AppResources.ExposureCompensationBrighten + " 100%";
						StaticValues.Settings.RecordingExposureCompensation = RecordingExposureCompensation.MorePhotoBrightness;
						break;
					case RecordingExposureCompensation.MorePhotoBrightness:
						_moToggleChangeExposureCompensation.Text = Strings.AppResources.LabelExposure + ": " + Strings.AppResources.ExposureCompensationDarken + " 100%";
						StaticValues.Settings.RecordingExposureCompensation = RecordingExposureCompensation.MorePhotoDarkness;
						break;
				}

				await Task.Delay(QuickCameraChangeMillisecondsDelay);
				if (StaticValues.Settings.IsRecordingEnabled)
				{
					MessagingCenter.Send<Page>(this, "OnHostPageAppearing");
				}
			}
			// Turning speech on initialises the view model's speech engine, and turning it off
			// disposes it, so the engine exists only while the setting is enabled.
			if (sender == _moToggleSpeechSynthesis)
			{
				StaticValues.Settings.IsSpeechSynthesisEnabled = !StaticValues.Settings.IsSpeechSynthesisEnabled;
				if (StaticValues.Settings.IsSpeechSynthesisEnabled)
				{
					_moToggleSpeechSynthesis.Text = Strings.AppResources.TurnOffSpeechSynthesis;

					castedBindingContext?.InitializeSpeechEngine();
				}
				else
				{
					_moToggleSpeechSynthesis.Text = Strings.AppResources.TurnOnSpeechSynthesis;

					castedBindingContext?.DisposeSpeechEngine();
				}
			}

			// The metronome is stopped before the volume changes, and its engine is disposed with
			// true afterwards. The flag keeps the menu open so the user can keep tapping through
			// levels.
			if (sender == _moToggleSoundsVolume)
			{
				castedBindingContext?.StopMetronomeIfWorking();

				// Steps up to the next quarter and wraps at the top. For example, 10 becomes 25,
				// 60 becomes 75, 99 becomes 100 and 100 becomes 25. A value above 100 matches no
				// branch and stays as it is.
				if (StaticValues.Settings.MetronomeSoundVolumePercent < 25)
				{
					StaticValues.Settings.MetronomeSoundVolumePercent = 25;
				}
				else if (StaticValues.Settings.MetronomeSoundVolumePercent < 50)
				{
					StaticValues.Settings.MetronomeSoundVolumePercent = 50;
				}
				else if (StaticValues.Settings.MetronomeSoundVolumePercent < 75)
				{
					StaticValues.Settings.MetronomeSoundVolumePercent = 75;
				}
				else if (StaticValues.Settings.MetronomeSoundVolumePercent < 100)
				{
					StaticValues.Settings.MetronomeSoundVolumePercent = 100;
				}
				else if (StaticValues.Settings.MetronomeSoundVolumePercent == 100)
				{
					StaticValues.Settings.MetronomeSoundVolumePercent = 25;
				}
				_moToggleSoundsVolume.Text = Strings.AppResources.LabelMetronomeSoundVolume + ": " + StaticValues.Settings.MetronomeSoundVolumePercent + "%";

				castedBindingContext?.DisposeMetronomeEngine(true);
				hasToSuppressHidingHamburger = true;
			}
			// The speech engine is disposed before the balance changes and re-initialised at the
			// end, after the metronome engine is disposed. The menu stays open for repeated taps.
			if (sender == _moToggleSoundsBalance)
			{
				castedBindingContext?.DisposeSpeechEngine();
				hasToSuppressHidingHamburger = true;

				// Cycles Center → Right → Left → Center, setting the label to the new position.
				switch (StaticValues.Settings.MetronomeSoundBalance)
				{
					case Enums.MetronomeSoundBalance.Center:
						_moToggleSoundsBalance.Text = Strings.AppResources.QuickSoundsBalanceRight;
						StaticValues.Settings.MetronomeSoundBalance = Enums.MetronomeSoundBalance.Right;
						break;
					case Enums.MetronomeSoundBalance.Left:
						_moToggleSoundsBalance.Text = Strings.AppResources.QuickSoundsBalanceCenter;
						StaticValues.Settings.MetronomeSoundBalance = Enums.MetronomeSoundBalance.Center;
						break;
					case Enums.MetronomeSoundBalance.Right:
						_moToggleSoundsBalance.Text = Strings.AppResources.QuickSoundsBalanceLeft;
						StaticValues.Settings.MetronomeSoundBalance = Enums.MetronomeSoundBalance.Left;
						break;
				}

				// The comparison is false when the binding context is null, so the metronome is
				// stopped only when a view model exists and IsAudioTrack is false.
				if (castedBindingContext?.IsAudioTrack == false)
				{
					castedBindingContext?.StopMetronomeIfWorking();
				}
				castedBindingContext?.DisposeMetronomeEngine(true);
				castedBindingContext?.InitializeSpeechEngine();
			}

			if (sender == _moSettings)
			{
				castedBindingContext?.StopMetronomeIfWorking();
				castedBindingContext?.DisposeMetronomeEngine(false);
				castedBindingContext?.DisableLicenseChecking();

				SettingsList page = new SettingsList();
				await NavigationHelper.NavigateOnce(_parent.CurrentPage.Navigation, page);
			}
			if (sender == _moWelrazoCloud)
			{
				castedBindingContext?.StopMetronomeIfWorking();
				castedBindingContext?.DisposeMetronomeEngine(false);
				castedBindingContext?.DisableLicenseChecking();

				CloudManagerPage page = new CloudManagerPage();
				await NavigationHelper.NavigateOnce(_parent.CurrentPage.Navigation, page);
			}

			if (sender == _moGuide)
			{
				castedBindingContext?.StopMetronomeIfWorking();
				castedBindingContext?.DisposeMetronomeEngine(false);
				castedBindingContext?.DisableLicenseChecking();

				// A culture name that contains "PL" in any letter case opens the Polish guide, and
				// every other culture opens the English one. The guide opens through
				// Device.OpenUri rather than an in-app page.
				if (Strings.AppResources.Culture.Name.ToUpper().Contains("PL"))
				{
					Device.OpenUri(new Uri("https://assets.metronome-app.example/guides/guide_pl.pdf"));
				}
				else
				{
					Device.OpenUri(new Uri("https://assets.metronome-app.example/guides/guide_en.pdf"));
				}
			}
			if (sender == _moHelp)
			{
				castedBindingContext?.StopMetronomeIfWorking();
				castedBindingContext?.DisposeMetronomeEngine(false);
				castedBindingContext?.DisableLicenseChecking();

				Help page = new Help();
				await NavigationHelper.NavigateOnce(_parent.CurrentPage.Navigation, page);
			}
			if (sender == _moAbout)
			{
				castedBindingContext?.StopMetronomeIfWorking();
				castedBindingContext?.DisposeMetronomeEngine(false);
				castedBindingContext?.DisableLicenseChecking();

				About page = new About();
				await NavigationHelper.NavigateOnce(_parent.CurrentPage.Navigation, page);
			}

			// Only the volume and balance items set this flag. Every other click, including a
			// toggle or an unmatched sender, closes the menu through the parent.
			if (!hasToSuppressHidingHamburger)
			{
				_parent.IsHamburgerOpened = false;
			}
		}

		/// <summary>
		/// The top padding of the menu list is 0 with premium and 50 without. Left, right and
		/// bottom come from the page's own Padding, not from the list's. Nothing happens if no
		/// instance has been constructed yet.
		/// </summary>
		public static void SetAdsPadding()
		{
			if (StaticHelpers.HasWelrazoPremium())
			{
				if (ThisPage != null)
				{
					ThisPage.SlHamburgerOptions.Padding = new Thickness(
						ThisPage.Padding.Left,
						0,
						ThisPage.Padding.Right,
						ThisPage.Padding.Bottom);
				}
			}
			else
			{
				if (ThisPage != null)
				{
					ThisPage.SlHamburgerOptions.Padding = new Thickness(
						ThisPage.Padding.Left,
						50,
						ThisPage.Padding.Right,
						ThisPage.Padding.Bottom);
				}
			}
		}

		/// <summary>
		/// Loads the stored camera list and returns the display text of the camera whose SystemId
		/// equals the one in the recording settings, or null when none matches.
		/// </summary>
		private async Task<string> GetSelectedCameraFriendlyName()
		{
			RecordingSettingsModel rs = StaticValues.Settings.RecordingSettings;
			var lstCams = await StaticValues.Database.SelectDeviceCamerasAsync();
			var curCamera = lstCams.FirstOrDefault(dc => dc.SystemId == rs.SystemCameraId);
			return curCamera?.ToString();
		}

		/// <summary>
		/// Picks the next stored camera, wrapping around. With three cameras and the current one at
		/// index 2, the index becomes 3 and wraps to 0. If the current camera is not in the list,
		/// IndexOf gives -1 and the first camera is chosen. Any exception, including one from an
		/// empty camera list, is logged under "QuickChangeCamera" and shown as an error toast.
		/// </summary>
		private async Task SelectNextCamera()
		{
			try
			{
				RecordingSettingsModel rs = StaticValues.Settings.RecordingSettings;
				var lstCams = await StaticValues.Database.SelectDeviceCamerasAsync();
				var curCamera = lstCams.FirstOrDefault(dc => dc.SystemId == rs.SystemCameraId);
				var curIdx = lstCams.IndexOf(curCamera);
				curIdx++;
				if (curIdx >= lstCams.Count)
				{
					curIdx = 0;
				}
				var nextCamera = lstCams[curIdx];

				var lstParams = await StaticValues.Database.SelectRecordingParamsAsync(nextCamera);

				rs.SystemCameraId = nextCamera.SystemId;

				// If no recording mode of the new camera has the same quality evaluation as the
				// current parameters, the first mode is taken and a toast names it. An empty mode
				// list leaves CameraParams null, and the ToString call then throws into the catch
				// block.
				if (!lstParams.Any(cs => cs.CalculateFormalQualityEvaluation() == rs?.CameraParams?.CalculateFormalQualityEvaluation()))
				{
					rs.CameraParams = lstParams.FirstOrDefault();
					DependencyResolver.GetToastDisplayer().ShowToast(string.Format(Strings.AppResources.PreviousCameraResolutionNotSupported, rs.CameraParams.ToString()));
				}

				// Writes the modified model back through the Settings property.
				StaticValues.Settings.RecordingSettings = rs;
			}
			catch (Exception ex)
			{
				await ex.LogException("QuickChangeCamera").ConfigureAwait(false);
				DependencyResolver.GetToastDisplayer().ShowToast(string.Format(Strings.AppResources.ErrorQuickChangingCamera));
			}
		}

		private BoxView CreateGroupSeparatorLine()
		{
			BoxView boxView = new BoxView() { HorizontalOptions = LayoutOptions.Fill, VerticalOptions = LayoutOptions.Center };
			boxView.HeightRequest = 1;
			boxView.Color = StaticValues.Settings.ApplicationTheme == Enums.ApplicationTheme.Light ? (Color)Application.Current.Resources["ListRowBackground"] : (Color)Application.Current.Resources["MetronomeBackground"];
			boxView.Margin = new Thickness(0, 6, 0, 6);
			return boxView;
		}

		/// <summary>
		/// Handles a change in which quick toggles are allowed. Clearing first nulls every field,
		/// so the add pass rebuilds the whole list in order under the current permissions.
		/// </summary>
		private async void OnQuickSettingsMenuChanging(Page obj)
		{
			ClearHamburgerMenuItems();
			await AddHamburgerMenuItems();
		}

		/// <summary>
		/// Handles a change in setting values only: it relabels the buttons that exist and adds or
		/// removes nothing. The camera label needs a database lookup, so this handler is async.
		/// </summary>
		private async void OnQuickSettingsValuesChange(Page obj)
		{
			if (_moToggleRecording != null)
			{
				if (StaticValues.Settings.IsRecordingEnabled)
				{
					_moToggleRecording.Text = Strings.AppResources.TurnOffRecording;
				}
				else
				{
					_moToggleRecording.Text = Strings.AppResources.TurnOnRecording;
				}
			}

			if (_moToggleChangeDeviceCamera != null)
			{
				_moToggleChangeDeviceCamera.Text = Strings.AppResources.Camera + await GetSelectedCameraFriendlyName();
			}

			// Uses the same value-to-label mapping as the exposure item's creation in
			// AddHamburgerMenuItems.
			if (_moToggleChangeExposureCompensation != null)
			{
				switch (StaticValues.Settings.RecordingExposureCompensation)
				{
					case RecordingExposureCompensation.MorePhotoDarkness:
						_moToggleChangeExposureCompensation.Text = Strings.AppResources.LabelExposure + ": " + Strings.AppResources.ExposureCompensationDarken + " 100%";
						break;
					case RecordingExposureCompensation.LessPhotoDarkness:
						_moToggleChangeExposureCompensation.Text = Strings.AppResources.LabelExposure + ": " + Strings.AppResources.ExposureCompensationDarken + " 50%";
						break;
					case RecordingExposureCompensation.LessPhotoBrightness:
						_moToggleChangeExposureCompensation.Text = Strings.AppResources.LabelExposure + ": " + Strings.AppResources.ExposureCompensationBrighten + " 50%";
						break;
					case RecordingExposureCompensation.MorePhotoBrightness:
						_moToggleChangeExposureCompensation.Text = Strings.AppResources.LabelExposure + ": " + Strings.AppResources.ExposureCompensationBrighten + " 100%";
						break;
					default:
						_moToggleChangeExposureCompensation.Text = Strings.AppResources.LabelExposure + ": " + Strings.AppResources.ExposureCompensationNoChange;
						break;
				}
			}

			if (_moToggleSpeechSynthesis != null)
			{
				if (StaticValues.Settings.IsSpeechSynthesisEnabled)
				{
					_moToggleSpeechSynthesis.Text = Strings.AppResources.TurnOffSpeechSynthesis;
				}
				else
				{
					_moToggleSpeechSynthesis.Text = Strings.AppResources.TurnOnSpeechSynthesis;
				}
			}

			if (_moToggleSoundsVolume != null)
			{
				_moToggleSoundsVolume.Text = Strings.AppResources.LabelMetronomeSoundVolume + ": " + StaticValues.Settings.MetronomeSoundVolumePercent + "%";
			}
			if (_moToggleSoundsBalance != null)
			{
				switch (StaticValues.Settings.MetronomeSoundBalance)
				{
					case Enums.MetronomeSoundBalance.Center:
						_moToggleSoundsBalance.Text = Strings.AppResources.QuickSoundsBalanceCenter;
						break;
					case Enums.MetronomeSoundBalance.Left:
						_moToggleSoundsBalance.Text = Strings.AppResources.QuickSoundsBalanceLeft;
						break;
					case Enums.MetronomeSoundBalance.Right:
						_moToggleSoundsBalance.Text = Strings.AppResources.QuickSoundsBalanceRight;
						break;
				}
			}
		}

		/// <summary>
		/// A tap on an achievement notification does the same as the achievements menu item: it
		/// stops the metronome and opens the achievements browser.
		/// </summary>
		private async void OnActionNotificationClaimRewardTapped(IAchievementsEvaluator obj)
		{
			MetronomePageViewModel castedBindingContext = BindingContext as MetronomePageViewModel;
			castedBindingContext?.StopMetronomeIfWorking();
			castedBindingContext?.DisposeMetronomeEngine(false);
			castedBindingContext?.DisableLicenseChecking();

			AchievementsBrowserPage page = new AchievementsBrowserPage(new AchievementsBrowserViewModel(false));
			await NavigationHelper.NavigateOnce(_parent.CurrentPage.Navigation, page);
		}

		/// <summary>
		/// The icon is swapped on the main thread because the message is handled on whichever
		/// thread sent it.
		/// </summary>
		private void OnAchievementGranted(IAchievementsEvaluator obj)
		{
			Device.BeginInvokeOnMainThread(() => {
				if (_moAchievements != null)
				{
					_moAchievements.ImageSource = ImageSource.FromFile(StaticHelpers.GetIconFileNameForTheme("ic_hamburger_achievements_dot.png"));
				}
			});
		}

		/// <summary>
		/// Restores the plain icon once the achievements have been claimed.
		/// </summary>
		private void OnAchievementsClaimed(AchievementsBrowserViewModel obj)
		{
			Device.BeginInvokeOnMainThread(() => {
				if (_moAchievements != null)
				{
					_moAchievements.ImageSource = ImageSource.FromFile(StaticHelpers.GetIconFileNameForTheme("ic_hamburger_achievements.png"));
				}
			});
		}

		/// <summary>
		/// Only the view model's remaining-time value is refreshed, and the ad-free button's bound
		/// text follows it.
		/// </summary>
		private void OnAdFreeTimeGranted(Metronomes.SimpleMetronomePage obj)
		{
			MetronomePageViewModel castedBindingContext = BindingContext as MetronomePageViewModel;
			castedBindingContext?.RefreshRemainingOfflineTime();
		}

		/// <summary>
		/// The buttons are removed from the layout, but their fields stay set, so
		/// AddHamburgerMenuItems will not re-add them until ClearHamburgerMenuItems nulls them.
		/// Whether they return on that rebuild depends on the license check there.
		/// </summary>
		private void OnAdFreeTimeForeverPurchased(ViewModels.Settings.OfflineModeSettingsViewModel obj)
		{
			if (_moAdFreeMode != null)
			{
				SlHamburgerOptions.Children.Remove(_moAdFreeMode);
			}
			if (_separatorAdFreeMode != null)
			{
				SlHamburgerOptions.Children.Remove(_separatorAdFreeMode);
			}
		}
	}
}
