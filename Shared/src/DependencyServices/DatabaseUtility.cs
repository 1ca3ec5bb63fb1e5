/*
 * Opens SQLite.Net connections on Android, and is registered as a Xamarin.Forms dependency. The
 * two-argument overload builds the SQLCipher platform with the given password, for an encrypted
 * database. The one-argument overload uses the plain Android platform with no password.
 */
using VelneNia.DependencyInterfaces;
using SQLite.Net;
using SQLite.Net.Interop;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.DependencyServices.DatabaseUtility))]

namespace Shared.DependencyServices
{
    public class DatabaseUtility :IDatabaseUtility
    {
        public SQLiteConnection GetConnection(string databaseFilePath, string databasePassword)
        {
            ISQLitePlatform platformAndroid = new SQLite.Net.Platform.SQLCipher.XamarinAndroid.SQLitePlatformAndroid(databasePassword);
            return new SQLiteConnection(platformAndroid, databaseFilePath);
        }

        public SQLiteConnection GetConnection(string databaseFilePath)
        {
            ISQLitePlatform platformAndroid = new SQLite.Net.Platform.XamarinAndroid.SQLitePlatformAndroid();
            return new SQLiteConnection(platformAndroid, databaseFilePath);
        }
    }
}
