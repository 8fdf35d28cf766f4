/*
 * Starts the program on a fresh data folder and checks the first screen, the simple metronome tab
 * and the sample playlists the database is seeded with. A restart on the same folder must show the
 * same playlist names, so the samples are written only once.
 */
using System.IO;
using System.Linq;
using AndroidHost;
using Welrazo.ApplicationPages;
using Welrazo.ApplicationPages.Metronomes;
using Welrazo.Helpers;
using Xamarin.Forms;
using Xunit;
using static Welrazo.Tests.HostSteps;

namespace Welrazo.Tests
{
    /// <summary>
    /// Both test classes join this collection, which runs their tests one at a time since they
    /// drive one shared program and its static state.
    /// </summary>
    [CollectionDefinition(nameof(StartTests), DisableParallelization = true)]
    public class StartTestsCollection
    {
    }

    /// <summary>
    /// The program starts through the host's launcher on an empty data folder.
    /// </summary>
    [Collection(nameof(StartTests))]
    public class StartTests
    {
        [Fact]
        public void FirstStartShowsSimpleMetronomeAndWritesSamplePlaylistsOnce()
        {
            var dataFolder = StartOnFreshFolder();

            var screen = Screen();
            Assert.Contains("[menu] Welrazo", screen);
            Assert.Contains("[button] Playlists", screen);
            var tabs = Program.RunOnMainLoop(() => ((MainPage)Application.Current.MainPage).CurrentPage as MetronomeTabsPage);
            Assert.IsType<SimpleMetronomePage>(tabs.CurrentTab);
            var firstPlaylists = Program.RunOnMainLoop(() => StaticValues.Database.SelectPlaylists().Select(p => p.Name).ToList());
            // The first start writes exactly two sample playlists.
            Assert.Equal(2, firstPlaylists.Count);
            Assert.True(File.Exists(Path.Combine(dataFolder, "Documents", "ctpdb.sqlite")));

            StartOn(dataFolder);

            Assert.Contains("[button] Playlists", Screen());
            // An unchanged list after the restart means no second set of samples was added.
            Assert.Equal(firstPlaylists, Program.RunOnMainLoop(() => StaticValues.Database.SelectPlaylists().Select(p => p.Name).ToList()));
        }
    }
}
