using System;
using System.Threading.Tasks;
using System.Windows.Input;
using FormsHelper;
using FormsHelper.Controls;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.AnimatedDialogs.PracticeCharts {
    /// <summary>
    /// Animated dialog used to browse achievements.
    /// </summary>
    [XamlCompilationAttribute(XamlCompilationOptions.Compile)]
    public partial class AchievementBrowserDialog : AnimatedDialogBase {
        #region Fields

        /// <summary>
        /// The recent dialog width the last time the size-changed event was handled.
        /// </summary>
        private int _recentWidth;

        /// <summary>
        /// The recent dialog height the last time the size-changed event was handled.
        /// </summary>
        private int _recentHeight;

        /// <summary>
        /// Constraint used to disable binding context changed animations until the dialog is opened.
        /// </summary>
        private volatile bool _isInternalBindingContextChangedAnimationEnabled;

        /// <summary>
        /// Command invoked when sharing an achievement.
        /// </summary>
        private ICommand _shareAchievementCommand;

        /// <summary>
        /// Command invoked when requesting a reward claim / redemption.
        /// </summary>
        private ICommand _claimRewardCommand;

        /// <summary>
        /// Command invoked when requesting claims / redemptions for all rewards.
        /// </summary>
        private ICommand _claimAllRewardsCommand;
        #endregion

        #region Constructor

        /// <summary>
        /// Constructor for the AchievementBrowserDialog.
        /// </summary>
        /// <param name="shareAchievementCommand">The command to invoke when sharing an achievement.</param>
        /// <param name="claimRewardCommand">The command to invoke when claiming / redeeming a reward.</param>
        /// <param name="claimAllRewardsCommand">The command to invoke when claiming / redeeming all rewards.</param>
        public AchievementBrowserDialog(ICommand shareAchievementCommand, ICommand claimRewardCommand, ICommand claimAllRewardsCommand)
            : base(HideDirection.Right) {
            _shareAchievementCommand = shareAchievementCommand;
            _claimRewardCommand = claimRewardCommand;
            _claimAllRewardsCommand = claimAllRewardsCommand;

            InitializeComponent();

            _recentWidth = 0;
            _recentHeight = 0;

            _isInternalBindingContextChangedAnimationEnabled = false;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Invoked whenever the binding context of the dialog changes.
        /// </summary>
        protected override async void OnBindingContextChanged() {
            // Once the dialog is open, a height of -1 means auto sizing; it is pinned one unit
            // below the floored current height so the frame keeps its size while the content
            // slides out and back.
            if(_isInternalBindingContextChangedAnimationEnabled && FrameRoot.HeightRequest == -1 /* For Auto Sizing */) {
                // NOTE: As of Xamarin.Forms v5.0.0.2196, the Height Request must me reset due to a bug with internal children resetting to their initial sizes.
                FrameRoot.HeightRequest = Math.Floor(FrameRoot.Height) - 1;
            }

            // While closed, the frame goes back to auto sizing (-1), so a pinned height from an
            // earlier slide is not kept when the dialog is next shown.
            if(!_isInternalBindingContextChangedAnimationEnabled && FrameRoot.HeightRequest != -1 /* For Auto Sizing */) {
                FrameRoot.HeightRequest = -1;
            }

            if(_isInternalBindingContextChangedAnimationEnabled) {
                // The content slides off to the right, past the dialog width plus a 60 unit
                // margin, before the new binding context is applied. With a width of 400 it moves
                // to x = 460.
                await SlRoot.TranslateTo(Width + 60, 0, 300 /* milliseconds */, Easing.CubicInOut);
            }

            // The base call runs between the two slides, so the new content only appears while it
            // is off screen.
            base.OnBindingContextChanged();

            // The content slides back in from the right over 300 ms, the same length as the slide
            // out.
            if(_isInternalBindingContextChangedAnimationEnabled) {
                await SlRoot.TranslateTo(0, 0, 300 /* milliseconds */, Easing.CubicInOut);
            }
            else {
                // With animations off, a zero-length translation puts the content straight back at
                // the origin, so an offset left by an interrupted slide does not carry over.
                await SlRoot.TranslateTo(0, 0, 0 /* milliseconds */, Easing.CubicInOut);
            }
        }

        /// <summary>
        /// Opens this dialog (when hidden).
        /// </summary>
        /// <param name="animationLength">The number of milliseconds that the animations should last.</param>
        /// <param name="easing">The easing to use for the open animation.</param>
        public override Task OpenDialog(uint animationLength, Easing easing = null) {
            // The flag is set before the base open runs, so binding context changes only animate
            // from the time the dialog is opening.
            _isInternalBindingContextChangedAnimationEnabled = true;

            return base.OpenDialog(animationLength, easing);
        }

        /// <summary>
        /// Closes this dialog (when shown).
        /// </summary>
        /// <param name="animationLength">The number of milliseconds that the animations should last.</param>
        /// <param name="easing">The easing to use for the close animation.</param>
        public override Task CloseDialog(uint animationLength, Easing easing = null) {
            // The flag is cleared before the base close runs, so context changes while closing or
            // hidden apply without sliding.
            _isInternalBindingContextChangedAnimationEnabled = false;

            return base.CloseDialog(animationLength, easing);
        }

        /// <summary>
        /// Invoked whenever the share achievement button is clicked.
        /// </summary>
        /// <param name="sender">The ImageButton that was tapped.</param>
        /// <param name="e">The arguments from the event.</param>
        private void ShareAchievementClicked(object sender, EventArgs e) {
            // The command receives a tuple of the description grid and the current binding
            // context. A null command is ignored.
            _shareAchievementCommand?.Execute((GridAchievementDescription, BindingContext));
        }

        /// <summary>
        /// Invoked whenever the close dialog button is clicked.
        /// </summary>
        /// <param name="sender">The ImageButton that was tapped.</param>
        /// <param name="e">The arguments from the event.</param>
        private async void CloseDialogClicked(object sender, EventArgs e) {
            await CloseDialog(300 /* milliseconds */);
        }

        /// <summary>
        /// Invoked whenever a specific reward is claimed.
        /// </summary>
        /// <param name="sender">The source of the claim reward event.</param>
        /// <param name="e">The arguments from the event.</param>
        private void ClaimRewardClicked(object sender, EventArgs e) {
            _claimRewardCommand?.Execute(BindingContext);
        }

        /// <summary>
        /// Invoked whenever all rewards are claimed.
        /// </summary>
        /// <param name="sender">The source of the claim all rewards event.</param>
        /// <param name="e">The arguments from the event.</param>
        private void ClaimAllRewardsClicked(object sender, EventArgs e) {
            _claimAllRewardsCommand?.Execute(BindingContext);
        }

        /// <summary>
        /// Invoked whenever the dialog is resized.
        /// </summary>
        /// <param name="sender">The dialog that was resized.</param>
        /// <param name="e">The arguments from the event.</param>
        private void AchievementBrowserDialog_SizeChanged(object sender, EventArgs e) {
            // Sizes are compared as truncated integers, so sub-unit changes and repeated events at
            // the same size do not rebuild the grid. Zero sizes from layout before measuring are
            // skipped.
            if(Width > 0 && Height > 0 && ((int)Width != _recentWidth || (int)Height != _recentHeight)) {
                _recentWidth = (int)Width;
                _recentHeight = (int)Height;

                // Width greater than height gives two equal star columns, with the description on
                // the left and the actions on the right. A square size counts as portrait.
                if(Width > Height) { // Landscape
                    SlAchievementBranding.Orientation = StackOrientation.Horizontal;
                    // The rows are cleared so that only the two columns split the grid.
                    GridMainContent.RowDefinitions.Clear();
                    GridMainContent.ColumnDefinitions = new ColumnDefinitionCollection() { /* Nested */ new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) }, new ColumnDefinition() { Width = new GridLength(1, GridUnitType.Star) } };

                    Grid.SetRow(GridAchievementDescription, 0);
                    Grid.SetRow(GridAchievementActions, 0);
                    Grid.SetColumn(GridAchievementDescription, 0);
                    Grid.SetColumn(GridAchievementActions, 1);
                }
                else { // Portrait
                    SlAchievementBranding.Orientation = StackOrientation.Vertical;
                    // The columns are cleared so that only the rows split the grid. The
                    // description row is auto sized, and the actions take the rest.
                    GridMainContent.ColumnDefinitions.Clear();
                    GridMainContent.RowDefinitions = new RowDefinitionCollection() { /* Nested */ new RowDefinition() { Height = new GridLength(1, GridUnitType.Auto) }, new RowDefinition() { Height = new GridLength(1, GridUnitType.Star) } };

                    // Column and row are both set for each child, so a position left from the
                    // other layout does not remain.
                    Grid.SetColumn(GridAchievementDescription, 0);
                    Grid.SetColumn(GridAchievementActions, 0);
                    Grid.SetRow(GridAchievementDescription, 0);
                    Grid.SetRow(GridAchievementActions, 1);
                }
            }
        }
        #endregion
    }
}
