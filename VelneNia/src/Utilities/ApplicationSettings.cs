using System;
using VelneNia.DependencyInterfaces;
using System.Text.RegularExpressions;
using Xamarin.Forms;

namespace VelneNia.Utilities
{
    /// <summary>
    /// Class that provides the default configuration settings property values for this application.
    /// </summary>
    public static class ApplicationSettings
    {
        /// <summary>
        /// Application log level.
        /// </summary>
        public static LogLevel ApplicationLogLevel => LogLevel.Error;

        /// <summary>
        /// Application log output.
        /// </summary>
        public static LogOutput ApplicationLogOutput => LogOutput.None;

        /// <summary>
        /// Database file name.
        /// NOTE:
        /// The file name suffix is required in order to download previously synced data.
        /// </summary>
        public static string DatabaseFileName
        {
            // The name is rebuilt from the device version on each read.
            get
            {
                IDeviceInfo deviceInfo = DependencyService.Get<IDeviceInfo>();
                return string.Format("lorratia-db.{0}.sqlite3", Regex.Replace(deviceInfo.ApplicationVersion,
                    "([0-9]+).([0-9]+).([0-9]+).([0-9]+)", "$1.$2.$3"));

            }
        }

        /// <summary>
        /// Data synchronizer threshold days.
        /// </summary>
        public static int DataSynchronizerThresholdDays => 40;

        #region BackendService

        /// <summary>
        /// Backend service HTTPS client base URL; the VELNENIA_BACKEND_URL setting overrides it.
        /// </summary>
        public static string BackendServiceHttpClientBaseUrl
            => Environment.GetEnvironmentVariable("VELNENIA_BACKEND_URL") ?? "https://backend.example";
        /// <summary>
        /// Backend service HTTPS client API version.
        /// </summary>
        public static int BackendServiceHttpClientAPIVersion
            => 6;

        /// <summary>
        /// Login url.
        /// </summary>
        public static string BackendServiceHttpClientLoginUrl
            => string.Format("{0}/api/mobile/v{1}/login", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Logout url.
        /// </summary>
        public static string BackendServiceHttpClientLogoutUrl
            => string.Format("{0}/api/mobile/v{1}/logout", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download external types list url.
        /// </summary>
        public static string BackendServiceHttpClientDownloadExternalTypesListUrl
            => string.Format("{0}/api/mobile/v{1}/ExternalTypes/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download external types delta url (UPDATES).
        /// </summary>
        public static string BackendServiceHttpClientDownloadExternalTypesDeltaUrl
            => string.Format("{0}/api/mobile/v{1}/ExternalTypesN/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download worckodes list url.
        /// </summary>
        public static string BackendServiceHttpClientDownloadWorkcodesListUrl
            => string.Format("{0}/api/mobile/v{1}/Workcodes/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download Workcodes delta url (UPDATES).
        /// </summary>
        public static string BackendServiceHttpClientDownloadWorkcodesDeltaUrl
            => string.Format("{0}/api/mobile/v{1}/WorkcodesN/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download contacts list url.
        /// </summary>
        public static string BackendServiceHttpClientDownloadContactsListUrl
            => string.Format("{0}/api/mobile/v{1}/Contacts/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download alternate contacts list url.
        /// </summary>
        public static string BackendServiceHttpClientDownloadalternatesContactsListUrl
            => string.Format("{0}/api/mobile/v{1}/alternates/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download dependent contacts list url.
        /// </summary>
        public static string BackendServiceHttpClientDownloaddependentsContactsListUrl
            => string.Format("{0}/api/mobile/v{1}/dependents/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download get contacts url.
        /// </summary>
        public static string BackendServiceHttpClientDownloadGetContactsUrl
            => string.Format("{0}/api/mobile/v{1}/contacts/get_contacts", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download contacts delta url (UPDATES).
        /// </summary>
        public static string BackendServiceHttpClientDownloadGetContactsDeltaUrl
            => string.Format("{0}/api/mobile/v{1}/ContactsN/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download contact images list url.
        /// </summary>
        public static string BackendServiceHttpClientDownloadContactImagesListUrl
            => string.Format("{0}/api/mobile/v{1}/ContactImages/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download contact images delta url (UPDATES).
        /// </summary>
        public static string BackendServiceHttpClientDownloadGetContactImagesDeltaUrl
            => string.Format("{0}/api/mobile/v{1}/ContactImagesN/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download matters list url.
        /// </summary>
        public static string BackendServiceHttpClientDownloadMattersListUrl
            => string.Format("{0}/api/mobile/v{1}/Matters/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download matters delta list url (UPDATES).
        /// </summary>
        public static string BackendServiceHttpClientDownloadMattersDeltaListUrl
            => string.Format("{0}/api/mobile/v{1}/MattersN/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download calendar list url.
        /// </summary>
        public static string BackendServiceHttpClientDownloadCalendarsListUrl
            => string.Format("{0}/api/mobile/v{1}/Calendars/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download calendar delta url (UPDATES).
        /// </summary>
        public static string BackendServiceHttpClientDownloadCalendarsDeltaUrl
            => string.Format("{0}/api/mobile/v{1}/CalendarsN/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download employees list url.
        /// </summary>
        public static string BackendServiceHttpClientDownloadEmployeesListUrl
            => string.Format("{0}/api/mobile/v{1}/Employees", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download employees delta list url (UPDATES).
        /// </summary>
        public static string BackendServiceHttpClientDownloadEmployeesDeltaUrl
            => string.Format("{0}/api/mobile/v{1}/EmployeesN/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);
        
        /// <summary>
        /// Download time cards list url.
        /// </summary>
        public static string BackendServiceHttpClientDownloadTimeCardsListUrl
            => string.Format("{0}/api/mobile/v{1}/Times/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download time cards delta list url (UPDATES).
        /// </summary>
        public static string BackendServiceHttpClientDownloadTimeCardsDeltaUrl
            => string.Format("{0}/api/mobile/v{1}/TimesN/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Upload contact url.
        /// </summary>
        public static string BackendServiceHttpClientUploadContactUrl
            => string.Format("{0}/api/mobile/v{1}/Contacts/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Update contact url.
        /// </summary>
        public static string BackendServiceHttpClientUpdateContactUrl
            => string.Format("{0}/api/mobile/v{1}/contacts/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Delete contact url.
        /// </summary>
        public static string BackendServiceHttpClientDeleteContactUrl
            => string.Format("{0}/api/mobile/v{1}/contacts/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download projects list url.
        /// </summary>
        public static string BackendServiceHttpClientDownloadProjectsListUrl
            => string.Format("{0}/api/mobile/v{1}/Projects/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download projects delta list url (UPDATES).
        /// </summary>
        public static string BackendServiceHttpClientDownloadProjectsDeltaUrl
            => string.Format("{0}/api/mobile/v{1}/ProjectsN/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download to dos list url.
        /// </summary>
        public static string BackendServiceHttpClientDownloadToDosListUrl
            => string.Format("{0}/api/mobile/v{1}/Tasks/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download to dos delta list url (UPDATES).
        /// </summary>
        public static string BackendServiceHttpClientDownloadToDosDeltaUrl
            => string.Format("{0}/api/mobile/v{1}/TasksN/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download notes list url.
        /// </summary>
        public static string BackendServiceHttpClientDownloadNotesListUrl
            => string.Format("{0}/api/mobile/v{1}/Notes/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download notes delta list url (UPDATES).
        /// </summary>
        public static string BackendServiceHttpClientDownloadNotesDeltaUrl
            => string.Format("{0}/api/mobile/v{1}/NotesN/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download calls list url.
        /// </summary>
        public static string BackendServiceHttpClientDownloadCallsListUrl
            => string.Format("{0}/api/mobile/v{1}/Calls/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Download calls delta list url (UPDATES).
        /// </summary>
        public static string BackendServiceHttpClientDownloadCallsDeltaUrl
            => string.Format("{0}/api/mobile/v{1}/CallsN/", BackendServiceHttpClientBaseUrl, BackendServiceHttpClientAPIVersion);

        /// <summary>
        /// Backend service HTTP client timeout seconds.
        /// </summary>
        public static int BackendServiceHttpClientTimeoutSeconds
            => 1600;


        #endregion

        #region DataAccessLayer

        /// <summary>
        /// Database password data vault key.
        /// </summary>
        public static string DatabasePasswordDataVaultKey
            => "com.lorratia.VelneNia.database.password";

        #endregion
    }
}
