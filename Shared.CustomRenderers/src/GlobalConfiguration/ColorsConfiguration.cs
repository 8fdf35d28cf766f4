/*
 * Holds three settable colors: Primary, PrimaryDark and PrimaryLight.
 */
using Xamarin.Forms;

namespace Shared.CustomRenderers.GlobalConfiguration
{
    public class ColorsConfiguration
    {
        public Color Primary { get; set; }
        public Color PrimaryDark { get; set; }
        public Color PrimaryLight { get; set; }
    }
}
