/*
 * Shows the playlists tab, binds its content to a PlaylistsViewModel and adds toolbar items for
 * cloud backup and, except on iOS, playlist import. Each time the page appears, it refreshes the
 * playlists and builds a floating add button and a cloud backup dialog, which are added to
 * GridRoot on the main thread. Each time it disappears, it removes both and clears their fields,
 * so they are built again on the next appearance. The cloud toolbar handler asks the view model to
 * connect before it opens the dialog. A constructor flag replays that handler once, on the first
 * appearance.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Welrazo.AnimatedDialogs;
using Welrazo.Cryptography;
using Welrazo.Helpers;
using Welrazo.Interfaces;
using Welrazo.Models;
using Welrazo.ViewModels;
using Shared.CustomRenderers;
using Shared.FilePicker.Enums;
using Shared.FilePicker.Interfaces;
using Shared.FilePicker.Models;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.ApplicationPages.Playlists
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class PlaylistsPage : ContentPage, IMetronomeTabPage
    {
        #region Constants

        private const int LayoutHideMargin = 30;

        #endregion

        #region Fields

        private CircledButton _fab;
        private CloudBackupDialogControl _cloudBackupDialog;
        private PlaylistsViewModel _viewModel;
        /// <summary>
        /// Set by the constructor and cleared after the first OnAppearing that acts on it, so the
        /// cloud login flow runs only once per page instance.
        /// </summary>
        private bool _isWelrazoCloudLoginContinuation;
        private IAesManager _aesManager;

        #endregion

        #region Properties

        /// <summary>
        /// False while the dialog has not been built yet or has been removed by OnDisappearing.
        /// </summary>
        public bool IsCloudBackupDialogOpened => _cloudBackupDialog?.IsOpened ?? false;

        public View ContentView => Content;

        public IList<ToolbarItem> ToolbarMenu => ToolbarItems;

        #endregion

        #region Constructor

        public PlaylistsPage(PlaylistsViewModel viewModel, bool isWelrazoCloudLoginContinuation = false)
        {
            InitializeComponent();
            _viewModel = viewModel;
            _isWelrazoCloudLoginContinuation = isWelrazoCloudLoginContinuation;
            // Used only by ImportPlaylistData to decrypt imported file bytes.
            _aesManager = DependencyResolver.LocalGetAesManager();
            // The binding context is set on Content, not on the page itself.
            Content.BindingContext = _viewModel;
            CreateToolbarItems();
        }

        #endregion

        #region Methods

        #region Toolbar items

        private void CreateToolbarItems()
        {
            var cloudBackupToolbar = new ToolbarItem()
            {
                IconImageSource = ImageSource.FromFile("ic_cloud_sync.png"),
                Order = ToolbarItemOrder.Primary
            };
            cloudBackupToolbar.Clicked += CloudBackupToolbar_Clicked;
            ToolbarItems.Add(cloudBackupToolbar);

            if (Device.RuntimePlatform != Device.iOS)
            {
                var importPlaylistToolbar = new ToolbarItem()
                {
                    Text = Strings.AppResources.ImportPlaylist,
                    Order = ToolbarItemOrder.Secondary
                };
                importPlaylistToolbar.Clicked += ImportPlaylist_Clicked;
                ToolbarItems.Add(importPlaylistToolbar);
            }
        }

        #endregion

        #region Page events

        /// <summary>
        /// Lets a caller that holds the page as an IMetronomeTabPage run the same appearing logic
        /// as the framework does.
        /// </summary>
        public void ExecuteOnAppearing()
        {
            OnAppearing();
        }

        protected override void OnAppearing()
        {
            _viewModel.RefreshPlaylists();
            InitializeControls();
            base.OnAppearing();

            // Runs after InitializeControls. Outside UWP, the dialog may still be under
            // construction on a background task at this point. The handler checks
            // _cloudBackupDialog again after its await.
            if (_isWelrazoCloudLoginContinuation)
            {
                _viewModel.DisplayWelrazoCloudUserLogin();
                // The handler ignores its sender and event arguments, so passing null is harmless.
                CloudBackupToolbar_Clicked(null, null);
                _isWelrazoCloudLoginContinuation = false;
            }
        }

        public void ExecuteOnDisappearing()
        {
            OnDisappearing();
        }

        protected override void OnDisappearing()
        {
            // Both fields are set to null so that InitializeFab and InitializeCloudBackupDialog,
            // which build only when their field is null, create fresh controls on the next
            // appearance.
            base.OnDisappearing();

            #region Fab and CloudBackupDialog

            if (_fab != null)
            {
                GridRoot.Children.Remove(_fab);
                _fab = null;
            }

            if(_cloudBackupDialog != null)
            {
                GridRoot.Children.Remove(_cloudBackupDialog);
                _cloudBackupDialog = null;
            }

            #endregion
        }

        private void InitializeControls()
        {
            #region Fab

            // Outside UWP, the controls are built on thread-pool tasks that are not awaited. Only
            // the add to GridRoot is marshalled to the main thread. On UWP, both are built
            // synchronously on the calling thread.
            if (Device.RuntimePlatform != Device.UWP)
            {
                Task.Run(() =>
                {
                    InitializeFab();
                });

                Task.Run(() =>
                {
                    InitializeCloudBackupDialog();
                });
            }
            else
            {
                InitializeFab();
                InitializeCloudBackupDialog();
            }
            #endregion
        }

        private void InitializeFab()
        {
            // The null check stops repeated appearances without a disappearance from adding a
            // second button.
            if (_fab == null)
            {
                _fab = new CircledButton
                {
                    ImageName = "ic_fab_add",
                    HorizontalOptions = LayoutOptions.End,
                    VerticalOptions = LayoutOptions.End
                };
                _fab.SetBinding(CircledButton.TappedCommandProperty, new Binding("CreatePlaylistTappedCommand"));
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Skips the add if OnDisappearing has cleared the field between scheduling
                    // this callback and running it.
                    if (_fab != null)
                    {
                        GridRoot.Children.Add(_fab);
                    }
                });
            }
        }

        private void InitializeCloudBackupDialog()
        {
            if (_cloudBackupDialog == null)
            {
                _cloudBackupDialog = new CloudBackupDialogControl();
                Device.BeginInvokeOnMainThread(() =>
                {
                    // Same guard as for the fab: a dialog discarded by OnDisappearing before this
                    // runs is not added.
                    if (_cloudBackupDialog != null)
                    {
                        GridRoot.Children.Add(_cloudBackupDialog);
                    }
                });
            }
        }

        #endregion

        #region ContentPage events

        private async void CloudBackupToolbar_Clicked(object sender, EventArgs e)
        {
            // Does nothing while the dialog is already open. The dialog opens only when
            // TryConnectToCloud returns true.
            if (!IsCloudBackupDialogOpened && _viewModel != null)
            {
                // The await resumes on the calling UI context, so the dialog is opened on the
                // main thread.
                var isUserConnected = await _viewModel.TryConnectToCloud();
                if (isUserConnected && _cloudBackupDialog != null)
                {
                    await _cloudBackupDialog.OpenDialog();
                }
            }
        }

        private async void ImportPlaylist_Clicked(object sender, EventArgs e)
        {
            try
            {
                // Any exception from picking, reading or importing ends in the same error dialog.
                var filePicker = DependencyResolver.GetFilePicker();
                var fileManager = DependencyResolver.GetPublicFileManager();

                var fileData = await filePicker.PickSingleFileAsync(FilePickerFilesType.CtpCtm);
                var binaryData = await fileManager.ReadBinaryFileAsync(fileData);
                await ImportPlaylistData(binaryData);
            }
            catch(Exception)
            {
                await DialogHelpers.ShowSimpleMessageDialog(Strings.AppResources.Error, Strings.AppResources.ErrorWhileImportingPlaylist);
            }
        }

        /// <summary>
        /// Imports the bytes of a playlist file, picked here or given to the app at launch.
        /// </summary>
        public async Task ImportPlaylistData(byte[] binaryData)
        {
            try
            {
                var decryptedData = _aesManager.Decrypt(binaryData);
                // The first deserializer accepts a result only when Metronomes is non-null and
                // Name is non-empty. For example, a model with a Name but null Metronomes gives
                // null, so the ?? falls through to the XML deserializer.
                var playlistExported = StaticHelpers.DeserializeObject<ExportPlaylistModel>(decryptedData, epm => 
                epm.Metronomes != null && !string.IsNullOrEmpty(epm.Name)) ?? 
                StaticHelpers.DeserializeXmlObject<ExportPlaylistModel>(decryptedData);

                // Null here means neither deserializer produced a model.
                if (playlistExported != null)
                {
                    _viewModel.AddImportedPlaylist(playlistExported);
                }
                else
                {
                    await DialogHelpers.ShowSimpleMessageDialog(Strings.AppResources.Error, Strings.AppResources.ErrorWhileImportingPlaylist);
                }
            }
            catch(Exception)
            {
                // Covers exceptions from decryption or deserialization, for example bytes that are
                // not a valid encrypted payload.
                await DialogHelpers.ShowSimpleMessageDialog(Strings.AppResources.Error, Strings.AppResources.ErrorWhileImportingPlaylist);
            }
        }

        public async Task HideCloudBackupDialog()
        {
            // Does nothing when the dialog was never built or was removed on disappearing.
            if (_cloudBackupDialog != null)
            {
                await _cloudBackupDialog.CloseDialog();
            }
        }

        public void ExecuteSizeChanged()
        {
        }

        #endregion

        #endregion
    }
}
