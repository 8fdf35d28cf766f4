/*
 * A paged tutorial dialog that keeps its pages in a linked list, shows the current page through
 * three bindable properties and draws one dot label per page. AddPage calls build the list and the
 * dots, and OpenDialog then selects the first page. After that, button clicks and swipes move the
 * current node one step. Each move slides the old content off screen, writes the new page into the
 * properties, recolours the dots, relabels the next button and fades the new content in. On the
 * last page the next button raises OnUnderstoodClicked at most once per second. The skip button
 * either closes the dialog directly or closes it after a yes/no confirmation that also raises the
 * event.
 */
using Welrazo.Helpers;
using Welrazo.Strings;
using FormsHelper.Controls;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.AnimatedDialogs
{
    [XamlCompilation(XamlCompilationOptions.Compile)]
    public partial class TutorialTemplateDialog : AnimatedDialogBase
    {
        /// <summary>
        /// These properties hold the current page's content, and the XAML under GridRoot binds to
        /// them because the constructor makes this dialog its binding context.
        /// </summary>
        public static readonly BindableProperty CurrentPageTitleProperty = BindableProperty.Create(nameof(CurrentPageTitle), typeof(string), typeof(TutorialTemplateDialog), default(string), BindingMode.OneWay);
        public static readonly BindableProperty CurrentPageDescriptionProperty = BindableProperty.Create(nameof(CurrentPageDescription), typeof(FormattedString), typeof(TutorialTemplateDialog), default(FormattedString), BindingMode.OneWay);
        public static readonly BindableProperty CurrentPageImageProperty = BindableProperty.Create(nameof(CurrentPageImage), typeof(FileImageSource), typeof(TutorialTemplateDialog), default(FileImageSource), BindingMode.OneWay);

        /// <summary>
        /// When true, skipping asks for confirmation and then raises OnUnderstoodClicked; when
        /// false, skipping just closes the dialog.
        /// </summary>
        private bool _isDialogSkippingConfirmed;
        private LinkedList<Models.TutorialDialogPage> _dialogPages;
        /// <summary>
        /// Set to the first node by OpenDialog, so the navigation methods expect pages to have been
        /// added before the dialog opens.
        /// </summary>
        private LinkedListNode<Models.TutorialDialogPage> _currentPageNode;
        private Color _unselectedPageDotColor, _selectedPageDotColor;
        /// <summary>
        /// Stopwatch timestamp of the last time OnUnderstoodClicked was raised from the next
        /// button, used to throttle repeated clicks.
        /// </summary>
        private long _lastOnUnderstoodClickedTime;
        public event EventHandler OnUnderstoodClicked;

        public string CurrentPageTitle
        {
            get => (string)GetValue(CurrentPageTitleProperty);
            set => SetValue(CurrentPageTitleProperty, value);
        }

        public FormattedString CurrentPageDescription
        {
            get => (FormattedString)GetValue(CurrentPageDescriptionProperty);
            set => SetValue(CurrentPageDescriptionProperty, value);
        }

        public FileImageSource CurrentPageImage
        {
            get => (FileImageSource)GetValue(CurrentPageImageProperty);
            set => SetValue(CurrentPageImageProperty, value);
        }

        public TutorialTemplateDialog(bool isDialogSkippingConfirmed) : base(HideDirection.Left)
        {
            InitializeComponent();

            _isDialogSkippingConfirmed = isDialogSkippingConfirmed;
            _dialogPages = new LinkedList<Models.TutorialDialogPage>();
            _unselectedPageDotColor = (Color)Application.Current.Resources["FontWhite"];
            _selectedPageDotColor = (Color)Application.Current.Resources["PrimaryDark"];
            _lastOnUnderstoodClickedTime = 0;

            // Binding GridRoot to the dialog itself lets its XAML bindings read the CurrentPage*
            // properties.
            GridRoot.BindingContext = this;
        }

        private async void SkipTutorialClicked(object sender, EventArgs e)
        {
            // In the confirmed path the event fires and the dialog closes only on a yes; a no
            // leaves the dialog open.
            if (_isDialogSkippingConfirmed)
            {
                if (await DialogHelpers.ShowYesNoMessageDialog(AppResources.AreYouSure, AppResources.AreYouSureSkipTutorial))
                {
                    OnUnderstoodClicked?.Invoke(this, null);
                    await CloseDialog(300);
                }
            }
            else
            {
                await CloseDialog(300);
            }

        }

        private async void MovePreviousClicked(object sender, EventArgs e)
        {
            await ChangeToPreviousPage();
        }

        private async void MoveNextClicked(object sender, EventArgs e)
        {
            // Before the last page this advances; on the last page the button acts as the
            // understood button.
            if (_currentPageNode.Next != null)
            {
                await ChangeToNextPage();
            }
            else if (Stopwatch.GetTimestamp() - _lastOnUnderstoodClickedTime > Stopwatch.Frequency)
            {
                _lastOnUnderstoodClickedTime = Stopwatch.GetTimestamp();
                OnUnderstoodClicked?.Invoke(this, null);
            }
        }

        private async void PageSwiped(object sender, SwipedEventArgs e)
        {
            // A left swipe moves forward and a right swipe moves back, so the content follows the
            // finger.
            if (e.Direction == SwipeDirection.Left)
            {
                await ChangeToNextPage();
            }
            else if (e.Direction == SwipeDirection.Right)
            {
                await ChangeToPreviousPage();
            }
        }

        private async Task ChangeToNextPage()
        {
            // On the last page this does nothing; only the next button reaches the understood
            // event.
            if (_currentPageNode.Next != null)
            {
                // The node moves first, but UpdatePage runs only after the slide finishes, so the
                // old content is what slides away.
                _currentPageNode = _currentPageNode.Next;

                // Translating by the full width plus 60 places all three views completely off the
                // left edge.
                await Task.WhenAll(
                    PageImage.TranslateTo(-Width - 60, 0, 300, Easing.CubicInOut),
                    PageTitle.TranslateTo(-Width - 60, 0, 300, Easing.CubicInOut),
                    PageDescription.TranslateTo(-Width - 60, 0, 300, Easing.CubicInOut)
                );

                UpdatePage();
                ColorCurrentPageDot();
                SetButtonNextPageText();

                // The views are hidden before the translation is reset to 0, so the new content
                // reappears in place invisibly and then only fades in.
                PageImage.Opacity = 0;
                PageTitle.Opacity = 0;
                PageDescription.Opacity = 0;
                PageImage.TranslationX = 0;
                PageTitle.TranslationX = 0;
                PageDescription.TranslationX = 0;

                await Task.WhenAll(
                    PageImage.FadeTo(1, 300, Easing.CubicInOut),
                    PageTitle.FadeTo(1, 300, Easing.CubicInOut),
                    PageDescription.FadeTo(1, 300, Easing.CubicInOut)
                );
            }
        }

        private async Task ChangeToPreviousPage()
        {
            if (_currentPageNode.Previous != null)
            {
                _currentPageNode = _currentPageNode.Previous;

                // This mirrors ChangeToNextPage, except the old content slides off the right edge.
                await Task.WhenAll(
                    PageImage.TranslateTo(Width + 60, 0, 300, Easing.CubicInOut),
                    PageTitle.TranslateTo(Width + 60, 0, 300, Easing.CubicInOut),
                    PageDescription.TranslateTo(Width + 60, 0, 300, Easing.CubicInOut)
                );

                UpdatePage();
                ColorCurrentPageDot();
                SetButtonNextPageText();

                PageImage.Opacity = 0;
                PageTitle.Opacity = 0;
                PageDescription.Opacity = 0;
                PageImage.TranslationX = 0;
                PageTitle.TranslationX = 0;
                PageDescription.TranslationX = 0;

                await Task.WhenAll(
                    PageImage.FadeTo(1, 300, Easing.CubicInOut),
                    PageTitle.FadeTo(1, 300, Easing.CubicInOut),
                    PageDescription.FadeTo(1, 300, Easing.CubicInOut)
                );
            }
        }

        public void AddPage(string title, FormattedString message, string imageName)
        {
            // The page number is the count before adding, giving 0-based indexes that match the
            // position of the dot added next.
            _dialogPages.AddLast(new Models.TutorialDialogPage((short)_dialogPages.Count, title, message, imageName));

            // Adding exactly one dot per page in the same order is what lets ColorCurrentPageDot
            // match dots to pages by index.
            Label page = CreatePageDot();
            SlPageDots.Children.Add(page);
        }

        public override Task OpenDialog(uint animationLength, Easing easing = null)
        {
            // With no pages, no current node is set and the dialog opens without page content.
            if (_dialogPages.Any())
            {
                _currentPageNode = _dialogPages.First;
                UpdatePage();
                ColorCurrentPageDot();
                SetButtonNextPageText();
            }

            return base.OpenDialog(animationLength, easing);
        }

        private void UpdatePage()
        {
            // Assigning these bindable properties updates the bound title, description and image
            // views.
            CurrentPageImage = _currentPageNode.Value.Image;
            CurrentPageDescription = _currentPageNode.Value.Description;
            CurrentPageTitle = _currentPageNode.Value.Title;

            try
            {
                // This resets a long description back to the top. It is not awaited, so the page
                // change does not wait for the scroll, and the catch covers only exceptions raised
                // while starting it.
                ScrollDescription.ScrollToAsync(0, 0, false);
            }
            catch (Exception)
            {
            }
        }

        private void ColorCurrentPageDot()
        {
            // Dot i is highlighted when i equals the current page's PageNumber; every other dot
            // gets the unselected colour.
            for (int i = 0; i < SlPageDots.Children.Count; i++)
            {
                Label page = SlPageDots.Children[i] as Label;
                if (i == _currentPageNode.Value.PageNumber)
                {
                    page.TextColor = _selectedPageDotColor;
                }
                else
                {
                    page.TextColor = _unselectedPageDotColor;
                }
            }
        }

        private void SetButtonNextPageText()
        {
            // The last page shows the Understood label, matching MoveNextClicked, which raises the
            // event instead of advancing there.
            if (_currentPageNode.Next == null)
            {
                BtnNextPage.Text = AppResources.Understood;
                return;
            }

            BtnNextPage.Text = AppResources.Next;
        }

        private Label CreatePageDot()
        {
            return new Label
            {
                Text = "•",
                Margin = Device.RuntimePlatform == Device.iOS ? new Thickness(0, 0, 0, 0) : new Thickness(0, -24, 0, -24),
                FontSize = Convert.ToDouble(Application.Current.Resources["LabelExtraLargeFontSize"]),
                TextColor = _unselectedPageDotColor,
                FontAttributes = FontAttributes.Bold,
                VerticalOptions = LayoutOptions.Center,
                VerticalTextAlignment = TextAlignment.Center,
            };
        }
    }
}
