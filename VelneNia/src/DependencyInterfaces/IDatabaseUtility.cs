/*
 * Declares opening a SQLite connection for a database file, with or without a password.
 */
using SQLite.Net;

namespace VelneNia.DependencyInterfaces
{
	public interface IDatabaseUtility
    {
		SQLiteConnection GetConnection(string databaseFilePath, string databasePassword);
		
		SQLiteConnection GetConnection(string databaseFilePath);
	}
}
