#pragma warning disable RECS0026 // Possible unassigned object created by 'new'
#pragma warning disable RECS0002
using System.CodeDom.Compiler;

[assembly:global::Xamarin.Forms.Xaml.XamlResourceIdAttribute("Welrazo.ApplicationPages.PracticeCharts.PracticeChartsPage.xaml", "ApplicationPages/PracticeCharts/PracticeChartsPage.xaml", typeof(global::Welrazo.ApplicationPages.PracticeCharts.PracticeChartsPage))]

namespace Welrazo.ApplicationPages.PracticeCharts {
    using System;
    using System.Threading.Tasks;
	using Welrazo.Helpers;
	using Welrazo.AnimatedDialogs;
	using Welrazo.ExceptionsReporting;
	using Xamarin.Forms;
	using Welrazo.ViewModels.PracticeCharts;
	using Xamarin.Forms.Xaml;
    
    
    [XamlFilePathAttribute("ApplicationPages\\PracticeCharts\\PracticeChartsPage.xaml")]
    [global::Xamarin.Forms.Xaml.XamlCompilationAttribute(global::Xamarin.Forms.Xaml.XamlCompilationOptions.Compile)]
    [GeneratedCode("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
    public partial class PracticeChartsPage : global::Xamarin.Forms.ContentPage {
        private const int ChartsLoadingTransitionThreshold = 400;
        private CloudBackupChartsSyncDialog _cloudSyncDialog;
        private PracticeChartsViewModel _viewModel;
        private bool _isWelrazoCloudLoginContinuation;
        private TutorialTemplateDialog _practiceChartsTutorialDialog;
        
#pragma warning disable 169
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Grid GridRoot;
        
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.Grid DummyGridForChartHeight;
        
        [global::System.Runtime.CompilerServices.CompilerGeneratedAttribute()]
        [global::System.CodeDom.Compiler.GeneratedCodeAttribute("Xamarin.Forms.Build.Tasks.XamlG", "2.0.0.0")]
        private global::Xamarin.Forms.ScrollView ScrollViewRoot;

        public bool IsCloudSyncDialogOpened => _cloudSyncDialog?.IsOpened ?? false;

        public PracticeChartsPage(PracticeChartsViewModel viewModel, bool isWelrazoCloudLoginContinuation = false) {
            InitializeComponent();
            BindingContext = viewModel;
            _viewModel = viewModel;
            _isWelrazoCloudLoginContinuation = isWelrazoCloudLoginContinuation;
        }

        protected override async void OnAppearing() {
            if (Device.RuntimePlatform != "UWP") {
                Task.Run(() => InitializeControls());
            } else {
                InitializeControls();
            }

            base.OnAppearing();

            Task.Run(() => DisplayTutorialDialogIfNotLearned());

            await Task.Delay(ChartsLoadingTransitionThreshold);
            await _viewModel.OnHostPageAppearing();

            if (_isWelrazoCloudLoginContinuation) {
                _viewModel.DisplayWelrazoCloudUserLogin();
                CloudSyncToolbar_Clicked(null, null);
                _isWelrazoCloudLoginContinuation = false;
            }

            StaticHelpers.SetBannerAdVisibility(this, StaticHelpers.HasAdsTurnedOff(), 50);
        }

        protected override void OnDisappearing() {
            base.OnDisappearing();

            if (_cloudSyncDialog != null) {
                GridRoot.Children.Remove(_cloudSyncDialog);
                _cloudSyncDialog = null;
            }

            if (_practiceChartsTutorialDialog != null) {
                GridRoot.Children.Remove(_practiceChartsTutorialDialog);
                _practiceChartsTutorialDialog.OnUnderstoodClicked -= PracticeChartsTutorialDialog_OnUnderstoodClicked;
                _practiceChartsTutorialDialog = null;
            }

            _viewModel.OnHostPageDisappearing();
        }

        protected override bool OnBackButtonPressed() {
            if (IsCloudSyncDialogOpened) {
                _cloudSyncDialog?.CloseDialog(300u, null);
                return true;
            }

            return base.OnBackButtonPressed();
        }

        private void InitializeControls() {
            if (Device.RuntimePlatform != "UWP") {
                Task.Run(() => InitializeCloudSyncDialog());
                return;
            }

            InitializeCloudSyncDialog();
        }

        private void DisplayTutorialDialogIfNotLearned() {
            if (_practiceChartsTutorialDialog == null && !StaticValues.Settings.IsPracticeChartsDialogDisabled) {
                _practiceChartsTutorialDialog = TutorialDialogsFactory.CreatePracticeChartsTutorialDialog(true);
                _practiceChartsTutorialDialog.OnUnderstoodClicked += PracticeChartsTutorialDialog_OnUnderstoodClicked;

                Device.BeginInvokeOnMainThread(() => {
                    if (_practiceChartsTutorialDialog != null) {
                        GridRoot.Children.Add(_practiceChartsTutorialDialog);
                        Grid.SetRowSpan(_practiceChartsTutorialDialog, 2);
                        _practiceChartsTutorialDialog.OpenDialog(300u, null);
                    }
                });
            }
        }

        private async void PracticeChartsTutorialDialog_OnUnderstoodClicked(object sender, EventArgs e) {
            try {
                if (_practiceChartsTutorialDialog != null) {
                    StaticValues.Settings.IsPracticeChartsDialogDisabled = true;
                    await _practiceChartsTutorialDialog.CloseDialog(300u, null);
                    GridRoot.Children.Remove(_practiceChartsTutorialDialog);
                    _practiceChartsTutorialDialog.OnUnderstoodClicked -= PracticeChartsTutorialDialog_OnUnderstoodClicked;
                    _practiceChartsTutorialDialog = null;
                }
            } catch (Exception ex) {
                await ExceptionExtensions.LogException(ex, "XamarinBug").ConfigureAwait(false);
            }
        }

        private void InitializeCloudSyncDialog() {
            if (_cloudSyncDialog == null) {
                _cloudSyncDialog = new CloudBackupChartsSyncDialog();

                Device.BeginInvokeOnMainThread(() => {
                    if (_cloudSyncDialog != null) {
                        GridRoot.Children.Add(_cloudSyncDialog);
                        Grid.SetRowSpan(_cloudSyncDialog, 2);
                    }
                });
            }
        }

        private async void CloudSyncToolbar_Clicked(object sender, EventArgs e) {
            if (!IsCloudSyncDialogOpened && _viewModel != null) {
                if (await _viewModel.TryConnectToCloud().ConfigureAwait(false) && _cloudSyncDialog != null) {
                    await _cloudSyncDialog.OpenDialog(300u, null);
                }
            }
        }

    }
}
