/*
 * Declares the source of the SQLiteConnection used for the app's database.
 */
using SQLite;

namespace Welrazo.Interfaces
{
    public interface ISQLiteRetriever
    {
        SQLiteConnection GetDatabaseConnection();
    }
}
