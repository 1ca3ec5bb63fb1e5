/*
 * Keeps one shared SQLite connection for the app, created lazily by GetInstance under a
 * class-level lock. The constructor resolves the file path through dependency services and opens
 * the connection. When the device reports encryption and is not a simulator, it uses a password
 * kept in the data vault. It builds every entity's tables when the file is new. ClearDatabase
 * drops and rebuilds those tables, with retries, and then broadcasts a message. MigrateDatabase
 * compares SQLite's user_version with the fourth part of the app version and runs the per-entity
 * migrations when they differ.
 */
using System;
using VelneNia.DependencyInterfaces;
using VelneNia.Utilities;
using Xamarin.Forms;
using ErrorButton=VelneNia.Utilities.ErrorButton;

namespace VelneNia.DataAccessLayer
{
	public class Database
	{
		private readonly string _databaseFileName;
		private readonly string _databaseFilePath;
		private readonly SQLite.Net.SQLiteConnection _sqLiteConnection;

		/// <summary>
		/// Exposed through DatabaseLock so callers can serialize their work on the shared
		/// connection; nothing in this class takes this lock itself.
		/// </summary>
		private readonly object _databaseLock = new object();

		private readonly bool _databaseEncryptionFlag;
		private readonly bool _runsOnSimulator;

		public const string DATABASE_CLEARED_MESSAGE_ID = "DATABASE_CLEARED_MESSAGE";

		/// <summary>
		/// Each entity type builds its own tables. This runs from the constructor when the file did
		/// not exist yet, and from ClearDatabase after the tables are dropped.
		/// </summary>
		private void CreateDatabaseStructure()
		{

			Contact.CreateDatabaseStructure();
			Matter.CreateDatabaseStructure();
			ContactImage.CreateDatabaseStructure();
			SessionParameter.CreateDatabaseStructure();
			Calendar.CreateDatabaseStructure();
			AssociatedContacts.CreateDatabaseStructure();
			Employee.CreateDatabaseStructure();
			TimeCard.CreateDatabaseStructure();
			EntityMobileDelta.CreateDatabaseStructure();
			WorkCode.CreateDatabaseStructure();
			ExternalTypes.CreateDatabaseStructure();
			FirmSettings.CreateDatabaseStructure();
			Project.CreateDatabaseStructure();
			EntityRelation.CreateDatabaseStructure();
			TangoRelation.CreateDatabaseStructure();
			ToDos.CreateDatabaseStructure();
			Note.CreateDatabaseStructure();
			Call.CreateDatabaseStructure();
				
		}


		/// <summary>
		/// Drops the tables of the same entity types that CreateDatabaseStructure builds, so
		/// running the two in turn leaves an empty schema.
		/// </summary>
		private void ClearDatabaseStructure()
		{

			Contact.ClearDatabaseStructure();
			Matter.ClearDatabaseStructure();
			ContactImage.ClearDatabaseStructure();
			SessionParameter.ClearDatabaseStructure();
			Calendar.ClearDatabaseStructure();
			AssociatedContacts.ClearDatabaseStructure();
			Employee.ClearDatabaseStructure();
			TimeCard.ClearDatabaseStructure();
			EntityMobileDelta.ClearDatabaseStructure();
			WorkCode.ClearDatabaseStructure();
			ExternalTypes.ClearDatabaseStructure();
			FirmSettings.ClearDatabaseStructure();
			Project.ClearDatabaseStructure();
			EntityRelation.ClearDatabaseStructure();
			TangoRelation.ClearDatabaseStructure();
			ToDos.ClearDatabaseStructure();
			Note.ClearDatabaseStructure();
			Call.ClearDatabaseStructure();

		}

		private void MigrateDatabaseStructure()
		{
			try 
			{
				// The migrations run on a background thread, and this method waits for them to
				// finish; a failure is rethrown, so the caller doesn't stamp the schema version.
				ThreadUtils.ExecuteOnBackgroundTaskWithDelay(() => {
					Contact.MigrateDatabaseStructure();
					Matter.MigrateDatabaseStructure();
					Calendar.MigrateDatabaseStructure();
					AssociatedContacts.MigrateDatabaseStructure();
					Employee.MigrateDatabaseStructure();
					TimeCard.MigrateDatabaseStructure();
					ToDos.MigrateDatabaseStructure();
					Note.MigrateDatabaseStructure();
					Call.MigrateDatabaseStructure();
					ExternalTypes.MigrateDatabaseStructure();
					FirmSettings.MigrateDatabaseStructure();
					Project.MigrateDatabaseStructure();
					EntityRelation.MigrateDatabaseStructure();
					TangoRelation.MigrateDatabaseStructure();
					EntityMobileDelta.MigrateDatabaseStructure();
					WorkCode.MigrateDatabaseStructure();
					ContactImage.MigrateDatabaseStructure();
					SessionParameter.MigrateDatabaseStructure();
				}, 0).Wait();
			}
			catch(Exception e)
			{
				// The error is logged here and rethrown, so MigrateDatabase's catch logs it a
				// second time and skips writing the new user_version.
				Logger.LogErrorMessage("Database Migration",  string.Format("Failed to database migration with error {0}.", e.ToString()));
				throw;
			}
		}

		/// <summary>
		/// For a new file, a fresh 128-character alphanumeric password is generated and saved under
		/// the vault key before the connection opens. For an existing file, the saved password is
		/// read back. A vault failure throws out of the constructor, so _instance stays null.
		/// </summary>
		private string RetrieveDatabasePassword(bool databaseFileExists)
		{
			string databasePassword = null;
			IDataVaultUtility dataVaultWrapper = DependencyService.Get<IDataVaultUtility>();

			if (!databaseFileExists)
			{
				// Generate database password and save it to the data vault.
				databasePassword = Randomizer.GenerateRandomAlphanumeric(128);
				if (!dataVaultWrapper.SetValueForKey(ApplicationSettings.DatabasePasswordDataVaultKey, databasePassword))
				{
					throw new InvalidOperationException("Unable to set value for key in data vault.");
				}
			}
			else
			{
				if (!dataVaultWrapper.GetValueForKey(ApplicationSettings.DatabasePasswordDataVaultKey, out databasePassword))
				{
					throw new InvalidOperationException("Unable to get value for key from data vault.");
				}
			}

			return databasePassword;
		}

		private static readonly object _classLock = new object();
		private static Database _instance = null;
		/// <summary>
		/// Set by the constructor when it has just created a new file while the encryption flag is
		/// on. The next GetInstance call then closes that connection and opens a fresh one.
		/// </summary>
		private static bool _refreshInstance = false;

		private Database()
		{
			// Save the database file name, file path, and if the db file with the specified file name always exist.
			IFileUtility fileUtilityWrapper = DependencyService.Get<IFileUtility>();
			string databaseFileName = ApplicationSettings.DatabaseFileName;
			string databaseFilePath = fileUtilityWrapper.GetDatabaseFilePath(databaseFileName);
			bool databaseFileExists = fileUtilityWrapper.FileDoesExist(databaseFilePath);
			Logger.LogInfoMessage("Database", string.Format("Database file: {0}", databaseFilePath));

			_databaseFileName = databaseFileName;
			_databaseFilePath = databaseFilePath;

			// Get connection to database
			IDeviceInfo deviceInfoWrapper = DependencyService.Get<IDeviceInfo>();
			_databaseEncryptionFlag = deviceInfoWrapper.EncryptionEnabled;
			_runsOnSimulator = deviceInfoWrapper.RunsOnSimulator;
			IDatabaseUtility databaseUtilityWrapper = DependencyService.Get<IDatabaseUtility>();
			// A password is used only on a real device with encryption enabled; a simulator always
			// gets an unencrypted connection.
			if (_databaseEncryptionFlag && !_runsOnSimulator)
			{
				//if encryption is enabled and not running in simulator
				string databasePassword = RetrieveDatabasePassword(databaseFileExists);
				_sqLiteConnection = databaseUtilityWrapper.GetConnection(
						databaseFilePath,
						databasePassword
					);
			}
			else
			{
				_sqLiteConnection = databaseUtilityWrapper.GetConnection(databaseFilePath);
			}

			//if the database file does not already exists, create the db structure.
			if (!databaseFileExists)
			{
				CreateDatabaseStructure();
				if (_databaseEncryptionFlag)
					_refreshInstance = true;
			}
		}

		/// <summary>
		/// The first call constructs the instance. Later calls return it unchanged unless
		/// _refreshInstance is set. Example: on a fresh install with encryption, the first call
		/// creates the file and tables and sets the flag. The second call closes the connection and
		/// constructs again; the file now exists, so the password is read from the vault instead of
		/// being generated.
		/// </summary>
		public static Database GetInstance()
		{
			lock (_classLock)
			{
				if (_instance == null)
				{
					_instance = new Database();
				}
				else if (_instance != null && _refreshInstance)
				{
					_instance.DatabaseConnection.Close();
					_instance = new Database();
					_refreshInstance = false;
				}
				
			}
			return _instance;
		}

		/// <summary>
		/// Throws if no instance exists. Otherwise it closes the connection, deletes the file and
		/// clears the instance. The next GetInstance then creates a new file, a new password and
		/// new tables.
		/// </summary>
		public static void DeleteInstance()
		{
			lock (_classLock)
			{
				if (_instance == null)
				{
					throw new InvalidOperationException("Cannot delete instance: instance does not exist.");
				}

				// Close the connection
				_instance.DatabaseConnection.Close();

				// Delete the database file
				DependencyService.Get<IFileUtility>().DeleteFile(_instance.DatabaseFilePath);

				// Mark the instance as not instantiated.
				_instance = null;
			}
		}

		public string DatabaseFileName
		{
			get
			{
				return _databaseFileName;
			}
		}

		public string DatabaseFilePath
		{
			get
			{
				return _databaseFilePath;
			}
		}

		public SQLite.Net.SQLiteConnection DatabaseConnection
		{
			get
			{
				return _sqLiteConnection;
			}
		}

		public object DatabaseLock
		{
			get
			{
				return _databaseLock;
			}
		}

		/// <summary>
		/// Unlike the raw field, this reports whether the connection was actually opened with a
		/// password.
		/// </summary>
		public bool DatabaseEncryptionFlag
		{
			get
			{
				return (_databaseEncryptionFlag && !_runsOnSimulator);
			}
		}

		/// <summary>
		/// True whenever the contact table is empty, for example right after ClearDatabase or on a
		/// new file.
		/// </summary>
		public bool DatabaseRequiresSynchronization
		{
			get
			{
				return Contact.GetContactsCount () == 0;
			}
		}

		public void ClearDatabase()
		{
				//Clear the database structure history. IMPORTANT: clearing the database structre entails deleting all the tables.
			for(int tries = 0;tries < 3;tries++)
			{
				bool hasException = false;
				try
				{
					ClearDatabaseStructure();
				}
				catch(SQLite.Net.SQLiteException e)
				{
					if(tries == 2)
						throw e;
					hasException = true;
				}
				if(!hasException)
					break;

				System.Threading.Tasks.Task.Delay(2000).Wait();
			}

				//Reset the database structure
				CreateDatabaseStructure();

				// Send a message to those tho care about the 'database cleared' event.
				MessagingCenter.Send<object>(this, DATABASE_CLEARED_MESSAGE_ID);

				// Log to the console
				Logger.LogInfoMessage("Database", "Database was cleared.");
		}

		public void MigrateDatabase()
		{
			

			int databaseVersion = 0;
			try
			{
				databaseVersion = Database.GetInstance().DatabaseConnection.ExecuteScalar<int>("PRAGMA user_version");
				string[] versionNoSplit = System.Text.RegularExpressions.Regex.Split(DependencyService.Get<IDeviceInfo>().ApplicationVersion, "[.]+");;

				if(versionNoSplit[3] != databaseVersion.ToString()) {
					MigrateDatabaseStructure();
					// The new version is written only after MigrateDatabaseStructure returns
					// normally, so a failed migration is retried on the next call.
					databaseVersion = Database.GetInstance().DatabaseConnection.ExecuteScalar<int>("PRAGMA user_version =" + versionNoSplit[3]);
				}
			}
			catch(Exception e)
			{
				Logger.LogErrorMessage("Database Migration",  string.Format("Failed to database migration with error {0}.", e.ToString()));
			}
		}

		/// <summary>
		/// Warns when the stored APP_VERSION parameter is missing or holds a different non-null
		/// value. The parameter is then overwritten, so the prompt appears once per version change.
		/// A stored parameter with a null value shows no warning.
		/// </summary>
		public void CheckForVersionUpdate()
		{
			var versionInfoWrapper = DependencyService.Get<IDeviceInfo>();
			var versionNo = versionInfoWrapper.ApplicationVersion.ToString();

			SessionParameter parameter = SessionParameter.GetSessionParameter("APP_VERSION");

			if(parameter == null || parameter != null && parameter.ParameterValue != null && parameter.ParameterValue !=versionNo.ToString()) {
				IonicRelated.IonicBroadcast.WarningAndAction("Version Updated",
					"Your application has been updated to version " + versionInfoWrapper.ApplicationVersion + "  while you were still logged in. Some features may not be visible until you log out and log back in. <br /> <br />  Do you wish to log out?",
					new ErrorButton {Text = "YES", Action = ButtonAction.Logout},
					new ErrorButton {Text = "NO", Action = ButtonAction.Dismiss});
			}
			// Runs whether or not the prompt was shown, so the next call compares against the
			// current version.
			SessionParameter.UpsertSessionParameter(new SessionParameter{ParameterName = "APP_VERSION", ParameterValue = versionNo});
		}
	}
}
