/*
 * Builds a popup notification with an icon, a message and two action buttons, using settings
 * collected through chainable setters. It lays the popup over the whole grid of the app's root
 * page. Show finds a page implementing IGridRootPage, either the main page or the current detail
 * page of a master-detail main page. It then adds the control on the main thread, animates it in
 * and hides it after a timeout. At most one popup is tracked at a time in _actionNotification, and
 * ForceHide and the timeout compare against it so a stale delay never hides a newer popup.
 */
using FormsHelper.Controls;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Xamarin.Forms;

namespace FormsHelper.Utils
{
  internal sealed class ActionNotificationManager : IActionNotificationManager
  {
    /// <summary>
    /// Holds the popup currently on screen or pending. It is null when there is none, which is the
    /// only state in which Show creates a new one.
    /// </summary>
    ActionNotification _actionNotification;
    /// <summary>
    /// Holds the root page found by the last successful lookup. It stays cached when a later lookup
    /// finds no grid root page.
    /// </summary>
    IGridRootPage _gridRootPage;

    #region Settable Properties
    FileImageSource _icon;
    Color _backgroundColor;
    Color _actionButtonsColor;
    int _actionButtonsCornerRadius;
    Color _textFontColor;
    Color _actionButtonsFontColor;
    double _messageFontSize;
    double _actionButtonsFontSize;
    string _leftActionText;
    ICommand _leftActionCommand;
    string _rightActionText;
    ICommand _rightActionCommand;
    double _widthRequest;
    double _heightRequest;
    LayoutOptions _verticalOptions;
    LayoutOptions _horizontalOptions;
    int _timeoutMilliseconds;
    uint _animationLengthMilliseconds;
    #endregion

    /// <summary>
    /// These defaults apply until a setter replaces them. Settings are read only when a popup is
    /// created, so changing them affects the next Show, not a popup already displayed.
    /// </summary>
    public ActionNotificationManager()
    {
      _gridRootPage = null;

      #region Default Settable Properties
      _icon = null;
      _backgroundColor = Color.Gray;
      _actionButtonsColor = Color.Black;
      _actionButtonsCornerRadius = 0;
      _textFontColor = Color.White;
      _actionButtonsFontColor = Color.White;
      _messageFontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
      _actionButtonsFontSize = Device.GetNamedSize(NamedSize.Medium, typeof(Label));
      _leftActionText = "Left";
      _leftActionCommand = null;
      _rightActionText = "Right";
      _rightActionCommand = null;
      _widthRequest = 100;
      _heightRequest = 75;
      _verticalOptions = LayoutOptions.Start;
      _horizontalOptions = LayoutOptions.End;
      _timeoutMilliseconds = 3000;
      _animationLengthMilliseconds = 300;
      #endregion
    }

    #region Public Methods (Set)
    /// <summary>
    /// Each setter stores a value and returns the same manager, so calls can be chained before
    /// Show.
    /// </summary>
    public IActionNotificationManager SetNotificationIcon(FileImageSource icon)
    {
      _icon = icon;
      return this;
    }

    public IActionNotificationManager SetBackgroundColor(Color backgroundColor)
    {
      _backgroundColor = backgroundColor;
      return this;
    }

    public IActionNotificationManager SetActionButtonsColor(Color actionButtonsColor)
    {
      _actionButtonsColor = actionButtonsColor;
      return this;
    }

    public IActionNotificationManager SetActionButtonsCornerRadius(int actionButtonsCornerRadius)
    {
      _actionButtonsCornerRadius = actionButtonsCornerRadius;
      return this;
    }

    public IActionNotificationManager SetTextFontColor(Color textFontColor)
    {
      _textFontColor = textFontColor;
      return this;
    }

    public IActionNotificationManager SetActionButtonsFontColor(Color actionButtonsFontColor)
    {
      _actionButtonsFontColor = actionButtonsFontColor;
      return this;
    }

    public IActionNotificationManager SetMessageFontSize(double messageFontSize)
    {
      _messageFontSize = messageFontSize;
      return this;
    }

    public IActionNotificationManager SetActionButtonsFontSize(double actionButtonsFontSize)
    {
      _actionButtonsFontSize = actionButtonsFontSize;
      return this;
    }

    public IActionNotificationManager SetLeftAction(string buttonText, ICommand command)
    {
      _leftActionText = buttonText;
      _leftActionCommand = command;
      return this;
    }

    public IActionNotificationManager SetRightAction(string buttonText, ICommand command)
    {
      _rightActionText = buttonText;
      _rightActionCommand = command;
      return this;
    }

    public IActionNotificationManager SetWidthRequest(double widthRequest)
    {
      _widthRequest = widthRequest;
      return this;
    }

    public IActionNotificationManager SetHeightRequest(double heightRequest)
    {
      _heightRequest = heightRequest;
      return this;
    }

    public IActionNotificationManager SetVerticalOptions(LayoutOptions verticalOptions)
    {
      _verticalOptions = verticalOptions;
      return this;
    }

    public IActionNotificationManager SetHorizontalOptions(LayoutOptions horizontalOptions)
    {
      _horizontalOptions = horizontalOptions;
      return this;
    }

    public IActionNotificationManager SetTimeout(int timeoutMilliseconds)
    {
      _timeoutMilliseconds = timeoutMilliseconds;
      return this;
    }

    public IActionNotificationManager SetAnimationLength(uint animationLengthtMilliseconds)
    {
      _animationLengthMilliseconds = animationLengthtMilliseconds;
      return this;
    }
    #endregion

    #region Public Methods (Show/Hide)
    /// <summary>
    /// Off UWP the work runs on a thread-pool task; on UWP it runs inline and a completed task is
    /// returned. In both cases the returned task ends once the popup is queued to the main thread,
    /// not when it is shown or hidden.
    /// </summary>
    public Task Show(string message)
    {
      if (Device.RuntimePlatform != Device.UWP)
      {
        return Task.Run(() => CreateAndShowPopup(message));
      }

      CreateAndShowPopup(message);
      return Task.FromResult(true);
    }

    /// <summary>
    /// Waits for the hide animation, then removes the control from the grid and clears the field so
    /// the next Show can create a fresh popup. Does nothing when no popup is tracked.
    /// </summary>
    public async Task ForceHide()
    {
      if (_actionNotification != null)
      {
        await _actionNotification.Hide(_animationLengthMilliseconds);

        _gridRootPage?.GridRootLayout?.Children?.Remove(_actionNotification);
        _actionNotification = null;
      }
    }
    #endregion

    #region Private Methods
    /// <summary>
    /// Returns without effect when a popup is already tracked, so a message sent while one is
    /// visible is dropped.
    /// </summary>
    void CreateAndShowPopup(string message)
    {
      if (_actionNotification == null)
      {
        if (Xamarin.Forms.Application.Current.MainPage is IGridRootPage gridRootPage)
        {
          _gridRootPage = gridRootPage;
        }
        else
        {
          if (Xamarin.Forms.Application.Current.MainPage is MasterDetailPage masterDetailPage)
          {
            // When the detail is a NavigationPage, its top page is checked; otherwise the detail
            // itself is checked.
            var masterDetailPageDetail = (masterDetailPage.Detail as NavigationPage)?.CurrentPage ?? masterDetailPage.Detail;

            if (masterDetailPageDetail is IGridRootPage)
            {
              _gridRootPage = (IGridRootPage)masterDetailPageDetail;
            }
          }          
        }

        // Without a grid root page no popup is created and the call returns quietly.
        if (_gridRootPage != null)
        {
          _actionNotification = CreateActionNotification(message);

          // Spanning every row and column lets the popup's layout options place it anywhere over
          // the page. With no definitions the grid has one implicit cell and no span is set.
          var customRowSpan = _gridRootPage.GridRootLayout.RowDefinitions.Count;
          var customColumnSpan = _gridRootPage.GridRootLayout.ColumnDefinitions.Count;

          Device.BeginInvokeOnMainThread(async () =>
          {
            // ForceHide may have cleared the field before this main-thread callback runs.
            if (_actionNotification != null)
            {
              _gridRootPage.GridRootLayout.Children.Add(_actionNotification);

              if (customRowSpan > 0)
              {
                Grid.SetRowSpan(_actionNotification, customRowSpan);
              }

              if (customColumnSpan > 0)
              {
                Grid.SetColumnSpan(_actionNotification, customColumnSpan);
              }

              // After the 300 ms delay the popup is shown only if it is still the tracked one. A
              // ForceHide during the wait clears the field and ends this callback.
              var shownNotification = _actionNotification;
              await Task.Delay(300);
              if (shownNotification != _actionNotification)
              {
                return;
              }
              await _actionNotification.Show(_animationLengthMilliseconds);
              await HideAfterTimeout();
            }
          });
        }
      }
    }

    /// <summary>
    /// Copies every stored setting onto a new control; the message is the only per-call value.
    /// </summary>
    ActionNotification CreateActionNotification(string message)
    {
      var actionNotification = new ActionNotification
      {
        HeightRequest = _heightRequest,
        WidthRequest = _widthRequest
      };

      actionNotification.SetBaseTranslation();
      actionNotification.VerticalOptions = _verticalOptions;
      actionNotification.HorizontalOptions = _horizontalOptions;

      actionNotification.LeftActionText = _leftActionText;
      actionNotification.LeftActionCommand = _leftActionCommand;
      actionNotification.RightActionText = _rightActionText;
      actionNotification.RightActionCommand = _rightActionCommand;

      actionNotification.Icon = _icon;
      actionNotification.Text = message;
      actionNotification.ActionButtonsColor = _actionButtonsColor;
      actionNotification.BackgroundColor = _backgroundColor;
      actionNotification.ActionButtonsCornerRadius = _actionButtonsCornerRadius;
      actionNotification.TextFontColor = _textFontColor;
      actionNotification.ActionButtonsFontColor = _actionButtonsFontColor;
      actionNotification.TextFontSize = _messageFontSize;
      actionNotification.ActionButtonsFontSize = _actionButtonsFontSize;

      return actionNotification;
    }

    /// <summary>
    /// Captures the current popup before waiting. For example, with the default 3000 ms, if
    /// ForceHide ran and a new popup appeared in the meantime, the references differ and the newer
    /// popup is left alone.
    /// </summary>
    async Task HideAfterTimeout()
    {
      var timedNotification = _actionNotification;
      await Task.Delay(_timeoutMilliseconds);
      if (timedNotification == _actionNotification)
      {
        await ForceHide();
      }
    }
    #endregion
  }
}
