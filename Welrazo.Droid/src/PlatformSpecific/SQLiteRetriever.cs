/*
 * Supplies the Xamarin.Forms dependency for ISQLiteRetriever, and each call opens a new connection
 * to ctpdb.sqlite in the app's personal folder.
 */
using Welrazo.Interfaces;

[assembly: Xamarin.Forms.Dependency(typeof(Welrazo.Droid.PlatformSpecific.SQLiteRetriever))]

namespace Welrazo.Droid.PlatformSpecific
{
    public class SQLiteRetriever : ISQLiteRetriever
    {
        public SQLite.SQLiteConnection GetDatabaseConnection()
        {
            string dbFileName = "ctpdb.sqlite";

            // True makes sqlite-net store DateTime values as ticks.
            return new SQLite.SQLiteConnection(
                System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.Personal), dbFileName),
                true);
        }
    }
}
