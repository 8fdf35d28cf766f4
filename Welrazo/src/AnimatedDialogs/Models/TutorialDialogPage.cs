/*
 * Holds one immutable tutorial dialog page: its number, title, formatted description and image,
 * each set once by the constructor because every setter is private.
 */
namespace Welrazo.AnimatedDialogs.Models
{
    public class TutorialDialogPage
    {
        public short PageNumber { get; private set; }
        public string Title { get; private set; }
        public Xamarin.Forms.FormattedString Description { get; private set; }
        public Xamarin.Forms.FileImageSource Image { get; private set; }

        public TutorialDialogPage(short pageNumber, string title, Xamarin.Forms.FormattedString description, string imageFileName)
        {
            PageNumber = pageNumber;
            Title = title;
            Description = description;
            // ImageSource.FromFile is declared to return ImageSource, so the explicit cast is
            // needed to store the result in the FileImageSource-typed Image property.
            Image = (Xamarin.Forms.FileImageSource) Xamarin.Forms.ImageSource.FromFile(imageFileName);
        }
    }
}
