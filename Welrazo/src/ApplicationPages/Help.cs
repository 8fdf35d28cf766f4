/*
 * A help page with five tutorial dialogs, which it builds each time it appears and places over the
 * page content inside GridRoot. OnAppearing starts the build: on UWP it runs on the calling
 * thread, and on other platforms it runs on a background task while each grid insertion is posted
 * to the main thread. OnDisappearing removes the dialogs from the grid, unhooks the shared handler
 * and sets the fields to null, so the next appearance builds a fresh set. Each topic button opens
 * its own dialog. All dialogs send their understood event to one handler, and the back button
 * closes the dialogs while any of them is open.
 */
using Welrazo.AnimatedDialogs;
using Welrazo.Helpers;
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class Help : ContentPage
    {

        #region FIELDS
        
        /// <summary>
        /// A null field means that dialog is not built yet or has been torn down. Every button
        /// handler, the back-button logic and the posted grid insertions check for null before they
        /// touch a dialog.
        /// </summary>
        private TutorialTemplateDialog _welcomeTutorialDialog; 
        private TutorialTemplateDialog _editPlaylistTutorialDialog;
        private TutorialTemplateDialog _practiceChartsTutorialDialog;
        private TutorialTemplateDialog _practiceLoopsTutorialDialog;
        private TutorialTemplateDialog _achievementsTutorialDialog;
        
        #endregion



        #region CONSTRUCTORS
        
        public Help()
        {
            InitializeComponent();
        }
        
        #endregion



        #region PROTECTED METHODS
        
        protected override void OnAppearing()
        {
            if(Device.RuntimePlatform == "UWP")
            {
                InitializeTutorialDialogs(); //Windows initialize the things faster, so can be in main thread
            }
            else
            {
                // The task is not awaited, so base.OnAppearing and the banner call run while the
                // dialogs may still be under construction. Until a field is assigned, its button
                // click does nothing.
                Task.Run(()=> InitializeTutorialDialogs()); //so, let's initialize the Dialogs slower to avoid flicker.
            }
            
            base.OnAppearing();
            StaticHelpers.SetBannerAdVisibility(this, StaticHelpers.HasAdsTurnedOff(), 50);
        }

        /// <summary>
        /// The teardown order is remove, unsubscribe, then null. A dialog removed this way no
        /// longer holds the page's handler, and the cleared field tells any still-pending insertion
        /// from InitializeTutorialDialogs to skip adding it.
        /// </summary>
        protected override void OnDisappearing()
        {
            if(_welcomeTutorialDialog != null)
            {
                GridRoot.Children.Remove(_welcomeTutorialDialog);
                _welcomeTutorialDialog.OnUnderstoodClicked -= TutorialDialog_OnUnderstoodClicked;
                _welcomeTutorialDialog = null;
            }
            if(_editPlaylistTutorialDialog != null)
            {
                GridRoot.Children.Remove(_editPlaylistTutorialDialog);
                _editPlaylistTutorialDialog.OnUnderstoodClicked -= TutorialDialog_OnUnderstoodClicked;
                _editPlaylistTutorialDialog = null;
            }

            if(_practiceChartsTutorialDialog != null)
            {
                GridRoot.Children.Remove(_practiceChartsTutorialDialog);
                _practiceChartsTutorialDialog.OnUnderstoodClicked -= TutorialDialog_OnUnderstoodClicked;
                _practiceChartsTutorialDialog = null;
            }

            if (_practiceLoopsTutorialDialog != null)
            {
                GridRoot.Children.Remove(_practiceLoopsTutorialDialog);
                _practiceLoopsTutorialDialog.OnUnderstoodClicked -= TutorialDialog_OnUnderstoodClicked;
                _practiceLoopsTutorialDialog = null;
            }

            if(_achievementsTutorialDialog != null)
            {
                GridRoot.Children.Remove(_achievementsTutorialDialog);
                _achievementsTutorialDialog.OnUnderstoodClicked -= TutorialDialog_OnUnderstoodClicked;
                _achievementsTutorialDialog = null;
            }

            base.OnDisappearing();
        }

        /// <summary>
        /// While any dialog is open, the back press is consumed and the page stays. Otherwise the
        /// default navigation runs.
        /// </summary>
        protected override bool OnBackButtonPressed()
        {
            if ((_welcomeTutorialDialog?.IsOpened ?? false) ||
                (_editPlaylistTutorialDialog?.IsOpened ?? false) ||
                (_practiceChartsTutorialDialog?.IsOpened ?? false)||
                (_practiceLoopsTutorialDialog?.IsOpened ?? false) ||
                (_achievementsTutorialDialog?.IsOpened ?? false))
            {
                // All five dialogs are told to close, including ones that are not open. The
                // returned tasks are not awaited here, so the method returns true before the
                // closing finishes.
                _welcomeTutorialDialog?.CloseDialog();
                _editPlaylistTutorialDialog?.CloseDialog();
                _practiceChartsTutorialDialog?.CloseDialog();
                _practiceLoopsTutorialDialog?.CloseDialog();
                _achievementsTutorialDialog?.CloseDialog();
                return true;
            }
            else
                return base.OnBackButtonPressed();
        }
        
        #endregion



        #region PRIVATE METHODS
        
        /// <summary>
        /// Each dialog is built only while its field is null, so a repeated call before
        /// OnDisappearing creates no duplicates. The grid insertion is posted to the main thread
        /// and reads the field again when it runs. For example, if the page appears and then
        /// disappears before the posted action executes, the field is already null and nothing is
        /// added.
        /// </summary>
        private void InitializeTutorialDialogs()
        {
            //first initialize
            if (_welcomeTutorialDialog == null)
            {
                _welcomeTutorialDialog = TutorialDialogsFactory.CreateWelcomeTutorialDialog(false);
                _welcomeTutorialDialog.OnUnderstoodClicked += TutorialDialog_OnUnderstoodClicked;
                Device.BeginInvokeOnMainThread(() => 
                {
                    if (_welcomeTutorialDialog != null)
                        GridRoot.Children.Add(_welcomeTutorialDialog);
                });
            }
            //first initialize
            if (_editPlaylistTutorialDialog == null)
            {
                _editPlaylistTutorialDialog = TutorialDialogsFactory.CreatePlaylistEditorTutorialDialog(false);
                _editPlaylistTutorialDialog.OnUnderstoodClicked += TutorialDialog_OnUnderstoodClicked;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_editPlaylistTutorialDialog != null)
                        GridRoot.Children.Add(_editPlaylistTutorialDialog);
                });
            }
            //first initialize
            if (_practiceChartsTutorialDialog == null)
            {
                _practiceChartsTutorialDialog = TutorialDialogsFactory.CreatePracticeChartsTutorialDialog(false);
                _practiceChartsTutorialDialog.OnUnderstoodClicked += TutorialDialog_OnUnderstoodClicked;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_practiceChartsTutorialDialog != null)
                        GridRoot.Children.Add(_practiceChartsTutorialDialog);
                });
            }
            //first initialize
            if (_practiceLoopsTutorialDialog == null)
            {
                _practiceLoopsTutorialDialog = TutorialDialogsFactory.CreatePracticeLoopsTutorialDialog(false);
                _practiceLoopsTutorialDialog.OnUnderstoodClicked += TutorialDialog_OnUnderstoodClicked;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_practiceLoopsTutorialDialog != null)
                        GridRoot.Children.Add(_practiceLoopsTutorialDialog);
                });
            }
            //first initialize
            if (_achievementsTutorialDialog == null)
            {
                _achievementsTutorialDialog = TutorialDialogsFactory.CreateAchievementsTutorialDialog(false);
                _achievementsTutorialDialog.OnUnderstoodClicked += TutorialDialog_OnUnderstoodClicked;
                Device.BeginInvokeOnMainThread(() =>
                {
                    if (_achievementsTutorialDialog != null)
                        GridRoot.Children.Add(_achievementsTutorialDialog);
                });
            }
        }
        
        #endregion



        #region EVENT HANDLERS

        /// <summary>
        /// The null check covers a click that arrives before the background build has assigned this
        /// dialog.
        /// </summary>
        private async void ButtonWelcome_Clicked(object sender, EventArgs e)
        {
            if(_welcomeTutorialDialog != null)
                await _welcomeTutorialDialog.OpenDialog();
        }

        private async void ButtonPlaylistEditor_Clicked(object sender, EventArgs e)
        {
            if(_editPlaylistTutorialDialog != null)
                await _editPlaylistTutorialDialog.OpenDialog();
        }

        private async void ButtonPracticeCharts_Clicked(object sender, EventArgs e)
        {
            if(_practiceChartsTutorialDialog != null)
                await _practiceChartsTutorialDialog.OpenDialog();
        }

        private async void ButtonPracticeLoops_Clicked(object sender, EventArgs e)
        {
            if (_practiceLoopsTutorialDialog != null)
                await _practiceLoopsTutorialDialog.OpenDialog();
        }

        private async void ButtonAchievements_Clicked(object sender, EventArgs e)
        {
            if (_achievementsTutorialDialog != null)
                await _achievementsTutorialDialog.OpenDialog();
        }

        /// <summary>
        /// This one handler serves all five dialogs and finds the dialog to close through the
        /// sender. A sender that is not a TutorialTemplateDialog is ignored.
        /// </summary>
        private async void TutorialDialog_OnUnderstoodClicked(object sender, EventArgs e)
        {
            var tutorialDialog = sender as TutorialTemplateDialog;
            if (tutorialDialog != null)
                await tutorialDialog.CloseDialog();
        }

        #endregion
    }
}
