namespace FormsHelper.Controls
{
    /// <summary>
    /// An AnimatedButton given only an Image: it shows the image alone, with the same tap animation,
    /// Command and Clicked.
    /// </summary>
    public class ImageButton : AnimatedButton
    {
    }
}
