/*
 * Hosts the practice-loops browser inside a details navigator, binding its content to the given
 * view model and passing appearing, disappearing and back-button events on to it. On appearing it
 * starts the tutorial overlay check on a background task, lets the view model prepare, then uses
 * the navigation parameter once to open a loop dialog. A messaging subscription lets the
 * purchase-loop dialog request a playlist, which is loaded into the metronome view model before a
 * metronome page is pushed.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Welrazo.Helpers;
using Welrazo.Models;
using Welrazo.ViewModels;
using Welrazo.ViewModels.PracticeLoops;
using Welrazo.AnimatedDialogs;
using Welrazo.ApplicationPages.Metronomes;
using Welrazo.PracticeLoops.Models;
using Welrazo.ExceptionsReporting;
using FormsHelper.Utils;

namespace Welrazo.ApplicationPages.PracticeLoops
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class PracticeLoopsBrowserPage : ContentPage, IGridRootPage, IMetronomeTabPage
	{
		#region Fields

		private IDetailsPartNavigator _parent;
		
		private PracticeLoopsBrowserViewModel _viewModel;

		private PracticeLoopsBrowserNavigationParameter _navigationParameter;

		#endregion

		#region Interface members

		public View ContentView => Content;

		public Grid GridRootLayout => GridRoot;

		public System.Collections.Generic.IList<ToolbarItem> ToolbarMenu => base.ToolbarItems;

		#endregion

		public PracticeLoopsBrowserPage(
			IDetailsPartNavigator parent,
			PracticeLoopsBrowserViewModel viewModel,
			PracticeLoopsBrowserNavigationParameter navigationParameter = null)
		{
			InitializeComponent();

			Content.BindingContext = viewModel;

			_parent = parent;
			_viewModel = viewModel;
			_navigationParameter = navigationParameter;

			// Removing any registration this page already holds before subscribing keeps
			// OnOpenPlaylistId from being registered twice for the same message.
			MessagingCenter.Unsubscribe<PurchaseLoopDialogViewModel, int>(
				this, nameof(PracticeLoopsBrowserViewModel.OnPurchaseLoopDialogOpenPlaylistRequested));

			MessagingCenter.Subscribe<PurchaseLoopDialogViewModel, int>(
				this, 
				nameof(PracticeLoopsBrowserViewModel.OnPurchaseLoopDialogOpenPlaylistRequested), 
				OnOpenPlaylistId);
		}

		public void ExecuteOnAppearing()
		{
			OnAppearing();
		}

		protected override async void OnAppearing()
		{
			base.OnAppearing();

			#pragma warning disable 4014
			// The tutorial check is started without awaiting, so the view model prepares at the
			// same time; the dialog is added to the grid through BeginInvokeOnMainThread.
			Task.Run(() =>
			{
				DisplayTutorialDialogIfNotLearned();
			});
			#pragma warning restore 4014

			await _viewModel.OnHostPageAppearing();

			if (_navigationParameter != null)
			{
				// A cloud-login origin shows the login before the loop dialog is opened.
				if (_navigationParameter.PracticeLoopsBrowserNavigationOrigin == PracticeLoopsBrowserNavigationOrigin.WelrazoCloudLogin)
				{
					_viewModel.DisplayWelrazoCloudUserLogin();
				}

				await _viewModel.OpenDialogForLoopId(
					_navigationParameter.LoopId, 
					_navigationParameter.PracticeLoopsBrowserNavigationOrigin);
			
				// Clearing the parameter means later appearances of this page do not reopen the
				// same loop dialog or login.
				_navigationParameter = null;
			}
		}

		public void ExecuteOnDisappearing()
		{
			OnDisappearing();
		}

		protected override async void OnDisappearing()
		{
			base.OnDisappearing();

			await _viewModel.OnHostPageDisappearing();
		}

		public bool ExecuteBackButtonPressed()
		{
			return _viewModel.OnHostPageBackButtonPressed();
		}

		public void ExecuteSizeChanged()
		{
		}

		private void OnOpenPlaylistId(PurchaseLoopDialogViewModel sender, int playlistId)
		{
			PlaylistModel playlist = 
				StaticValues.Database.SelectPlaylist(playlistId);

			// An unknown playlist id ends the request without changing the metronome or
			// navigating.
			if (playlist == null)
			{
				return;
			}

			// Fills playlist.Metronomes from the database, which the LastOrDefault call below
			// reads.
			StaticValues.Database.SelectPlaylistMetronomes(playlist);

			MetronomePageViewModel vm = 
				ViewModelFactory.GetViewModel<MetronomePageViewModel>();

			// The metronome is stopped and the practice beat modifier cleared before the new
			// playlist replaces the old one.
			vm.StopMetronomeIfWorking();
			vm.SelectedPlaylist = playlist;
			vm.PracticeModeBeatModifier = null;

			// The last metronome in the playlist becomes the current one; an empty list
			// leaves the current metronome as it is.
			var vmMetronome = playlist.Metronomes?.LastOrDefault();

			if (vmMetronome != null)
			{
				vm.SetCurrentMetronome(vmMetronome);
			}

			// The page is built and pushed on the main thread, through the navigation of the
			// parent's current page.
			Device.BeginInvokeOnMainThread(async () =>
			{
				ComplexMetronomePage metronomePage = 
					new ComplexMetronomePage(vm);

				await NavigationHelper.NavigateOnce(_parent.CurrentPage.Navigation, metronomePage);
			});
		}

		private void DisplayTutorialDialogIfNotLearned()
		{
			if(StaticValues.Settings.IsPracticeLoopsDialogDisabled)
			{
				return;
			}

			TutorialTemplateDialog practiceLoopsTutorialDialog = 
				TutorialDialogsFactory.CreatePracticeLoopsTutorialDialog(true);

			practiceLoopsTutorialDialog.OnUnderstoodClicked += PracticeLoopsTutorialDialog_OnUnderstoodClicked;

			Device.BeginInvokeOnMainThread(() =>
			{
				if (practiceLoopsTutorialDialog != null)
				{
					GridRoot.Children.Add(practiceLoopsTutorialDialog);
					// Spanning two rows and two columns makes the overlay cover the root grid.
					Grid.SetRowSpan(practiceLoopsTutorialDialog, 2);
					Grid.SetColumnSpan(practiceLoopsTutorialDialog, 2);
					practiceLoopsTutorialDialog.OpenDialog();
				}
			});
		}

		private async void PracticeLoopsTutorialDialog_OnUnderstoodClicked(object sender, EventArgs e)
		{
			try
			{
				if (sender is TutorialTemplateDialog practiceLoopsTutorialDialog)
				{
					// The flag is set before closing, so the tutorial stays disabled even if
					// closing the dialog throws.
					StaticValues.Settings.IsPracticeLoopsDialogDisabled = true;
					await practiceLoopsTutorialDialog.CloseDialog();

					GridRoot.Children.Remove(practiceLoopsTutorialDialog);
					// Unhooking the handler once the dialog is removed drops the page's reference
					// to it.
					practiceLoopsTutorialDialog.OnUnderstoodClicked -= PracticeLoopsTutorialDialog_OnUnderstoodClicked;
				}
			}
			catch (Exception exception)
			{
				// Errors are logged here rather than rethrown, since an exception leaving an async
				// void handler would not reach any caller.
				await exception.LogException("XamarinBug")
					.ConfigureAwait(continueOnCapturedContext: false);
			}
		}
	}
}
