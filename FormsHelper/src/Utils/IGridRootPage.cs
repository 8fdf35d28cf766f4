using Xamarin.Forms;

namespace FormsHelper.Utils
{
    /// <summary>
    /// Constract for all the pages that should be injected with the custom notification manager
    /// </summary>
    public interface IGridRootPage
    {
        /// <summary>
        /// Getter only, so callers can read the root Grid but never reassign it.
        /// </summary>
        Grid GridRootLayout { get; }
    }
}
