/*
 * A content view compiled from XAML; the constructor only loads that markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Welrazo.CustomControls.PracticeCharts
{
    [XamlCompilation (XamlCompilationOptions.Compile)]
    public partial class Watermark : ContentView
    {
        public Watermark()
        {
            // Builds the XAML-defined children; until this runs the view has no content.
            InitializeComponent();
        }
    }
}
