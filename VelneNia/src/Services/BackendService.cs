/*
 * Wraps every request the app makes to its backend: login, logout, and a list download plus a
 * delta download for each synced entity type. All requests go through one IHttpClientWrapper from
 * DependencyService, using a single timeout and URLs copied from ApplicationSettings in the
 * constructor. Each method makes the HTTP call, then parses the body with an IResponseParser, or
 * with JObject for login and logout. A numeric failure code is mapped to an enum by one of the
 * ResponseCode2 helpers. Download failures also go to ParseBackendErrorCode, which broadcasts them
 * through IonicBroadcast unless the session is marked logged out. Results come back as a bool plus
 * out parameters.
 */
using Xamarin.Forms;
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json;

using VelneNia.DataAccessLayer;
using VelneNia.DependencyInterfaces;
using VelneNia.Utilities;
using VelneNia.IonicRelated;
using Newtonsoft.Json.Linq;

namespace VelneNia.Services
{
    /// <summary>
    /// Each download method returns true only when both the transport call and the backend's own
    /// success flag succeed. On every failure path its data out parameter is either null or, for
    /// some deltas, a DTO that carries only WorkLogsItems. errorCode is always assigned before
    /// return, starting at None and ending at OK or a mapped failure.
    /// </summary>
    class BackendService : IBackendService
    {
        /// <summary>
        /// This is the single transport for every GET and POST in the class. It is resolved once in
        /// the constructor, so all calls on one instance share the same wrapper object.
        /// </summary>
        private readonly IHttpClientWrapper _httpClientWrapper;

        /// <summary>
        /// The timeout is passed unchanged to every wrapper call. It is read once at construction,
        /// so later settings changes do not affect an existing instance.
        /// </summary>
        private readonly int _timeoutSeconds;

        /// <summary>
        /// Login posts JSON to this URL with no access token, because no token exists until this
        /// call succeeds.
        /// </summary>
        private readonly string _loginUrl;

        /// <summary>
        /// Logout posts to this URL with the access token and an empty body.
        /// </summary>
        private readonly string _logoutUrl;

        /// <summary>
        /// List URLs are requested exactly as stored. Each matching delta URL, such as
        /// _DownloadContactsDeltaUrl below, has the caller's watermark appended by plain string
        /// concatenation.
        /// </summary>
        private readonly string _DownloadContactsListUrl;

        /// <summary>
        /// The contacts delta URL is the base to which DownloadContactsDelta appends its watermark.
        /// </summary>
        private readonly string _DownloadContactsDeltaUrl;

        private readonly string _DownloadMattersListUrl;

        private readonly string _DownloadMattersDeltaUrl;

        /// <summary>
        /// Contact images have their own list and delta endpoints, separate from the contacts
        /// endpoints.
        /// </summary>
        private readonly string _DownloadContactImagesListUrl;

        private readonly string _DownloadContactImagesDeltaUrl;

        private readonly string _DownloadAlternateContactsListUrl;

        private readonly string _DownloadDependentContactsListUrl;

        /// <summary>
        /// External types and workcodes each pair a token-only list URL with a delta URL. Their
        /// deltas never send a mobile payload.
        /// </summary>
        private readonly string _DownloadExternalTypesListUrl;

        private readonly string _DownloadExternalTypesDeltaUrl;

        private readonly string _DownloadWorkcodesListUrl;

        private readonly string _DownloadWorkcodesDeltaUrl;

        private readonly string _DownloadCalendarsListUrl;

        private readonly string _DownloadCalendarsDeltaUrl;

        /// <summary>
        /// The employees and projects list URLs are fetched with only the token, and their deltas
        /// send no payload.
        /// </summary>
        private readonly string _DownloadEmployeesListUrl;

        private readonly string _DownloadEmployeesDeltaUrl;

        private readonly string _DownloadTimeCardsListUrl;

        private readonly string _DownloadTimeCardsDeltaUrl;

        private readonly string _DownloadProjectsListUrl;

        private readonly string _DownloadProjectsDeltaUrl;

        private readonly string _DownloadToDosListUrl;

        private readonly string _DownloadToDosDeltaUrl;

        private readonly string _DownloadNotesListUrl;

        private readonly string _DownloadNotesDeltaUrl;

        private readonly string _DownloadCallsListUrl;

        private readonly string _DownloadCallsDeltaUrl;

        #region BackendService related
        /// <summary>
        /// Seven known login codes pass through by direct cast, so UserLoginErrorCode members must
        /// keep those exact numeric values. For example, 7 becomes (UserLoginErrorCode)7. Codes 6
        /// and 9 are not listed, so they fall to Unknown. -1 becomes FailedWithUnableToConnect.
        /// </summary>
        private UserLoginErrorCode ResponseCode2UserLoginErrorCode(int responseCode)
        {
			switch (responseCode)
			{
				case 2:
				case 3:
				case 4:
				case 5:
				case 7:
				case 8:
				case 10:
					// This cast is only valid because the enum numbering matches the numeric codes
					// for 2, 3, 4, 5, 7, 8 and 10. Renumbering the enum would silently change what
					// these codes mean.
					return (UserLoginErrorCode)responseCode;
				// -1 gets a named member rather than a cast. Every value not listed above,
				// including 0 and ordinary HTTP codes such as 401, becomes Unknown.
				case -1:
					return UserLoginErrorCode.FailedWithUnableToConnect;
				default:
					return UserLoginErrorCode.Unknown;
			}
        }

        /// <summary>
        /// Logout keeps only code 2 as a direct cast. -1 becomes FailedWithUnableToConnect, and
        /// everything else, including 3 and 4 that login passes through, becomes Unknown.
        /// </summary>
        private UserLogoutErrorCode ResponseCode2UserLogoutErrorCode(int responseCode)
        {
			switch (responseCode)
			{
				case 2:
					return (UserLogoutErrorCode)responseCode;
				case -1:
					return UserLogoutErrorCode.FailedWithUnableToConnect;
				default:
					return UserLogoutErrorCode.Unknown;
			}
        }

        /// <summary>
        /// Maps a transport or backend code to BackendErrorCode. When responseString is given, two
        /// known message fragments override the code to 16 before the switch runs. Example: code
        /// 500 with a body containing "Failed to refresh token" becomes 16 and returns
        /// (BackendErrorCode)16. Code 500 with any other body returns Unknown.
        /// </summary>
        private BackendErrorCode ResponseCode2BackendErrorCode(int responseCode, string responseString = "")
        {
			// With the default empty string the text checks are skipped, so callers that omit the
			// response get a purely numeric mapping. Only some delta methods pass the response
			// text.
			if (responseString != "")
			{
				// The fragment match is a case-sensitive Contains, so a change in the server's
				// wording or capitalisation turns this override off.
				if (responseString.Contains("Failed to refresh token"))
				{
					responseCode = 16;
				}
				else if (responseString.Contains("not enabled to use the mobile"))
				{
					responseCode = 16;
				}
			}
			// Codes 2 through 6 and 16 are cast directly and rely on matching enum values. -1 maps
			// to Timeout and 502 to FailedWithUnableToConnect. Anything else, such as 401, 404 or
			// 500, is Unknown.
			switch (responseCode)
			{
				case 2:
				case 3:
				case 4:
				case 5:
				case 6:
				case 16:
                    return (BackendErrorCode)responseCode;
				case -1:
					return BackendErrorCode.Timeout;
                case 502:
                    return BackendErrorCode.FailedWithUnableToConnect;
                default:
					return BackendErrorCode.Unknown;
			}
        }

        /// <summary>
        /// Forwards a mapped error to IonicBroadcast.BackendErrorMessage, with the message and
        /// display flag chosen by error kind. The caller's errorMessage and errorDisplay only
        /// matter for codes that have no case of their own.
        /// </summary>
        private void ParseBackendErrorCode(BackendErrorCode errorCode, string errorMessage = "",bool errorDisplay=true)
        {
            // While SESSION_LOGGED_IN is "NO", nothing is broadcast, so failures that happen while
            // logged out stay only in the log. Any other stored value lets the broadcast through.
            if (SessionParameter.GetSessionParameter("SESSION_LOGGED_IN").ParameterValue == "NO")
            {
                return;
            }
            switch (errorCode)
            {
                // Invalid-token and expired-session errors ignore the caller's text. They always
                // broadcast with an empty message and display set to true, even from list
                // downloads that asked for false.
                case BackendErrorCode.FailedWithInvalidAccessToken:
                case BackendErrorCode.FailedWithExpiredBackendSession:
                    IonicBroadcast.BackendErrorMessage(errorCode,"",true);
                    break;
                // Timeouts always use the fixed text "Connection Timeout" with display false,
                // whatever the caller passed.
                case BackendErrorCode.Timeout:
                    IonicBroadcast.BackendErrorMessage(errorCode, "Connection Timeout", false);
                    break;
                // Every other code, including Unknown and FailedWithUnableToConnect, uses the
                // caller's values. List downloads pass their own text with false; delta downloads
                // pass an empty message with true.
                default:
                    IonicBroadcast.BackendErrorMessage(errorCode, errorMessage,errorDisplay);
                    break;
            }
        }
        #endregion

        #region BackendService class contructor
        /// <summary>
        /// Resolves the transport and copies every URL and the timeout from ApplicationSettings
        /// once. Settings changes after construction are not seen by this instance. An
        /// IHttpClientWrapper must already be registered with DependencyService; otherwise the
        /// first request fails on a null wrapper.
        /// </summary>
        public BackendService()
        {
			_httpClientWrapper = DependencyService.Get<IHttpClientWrapper>();
			_timeoutSeconds = ApplicationSettings.BackendServiceHttpClientTimeoutSeconds;
			_loginUrl = ApplicationSettings.BackendServiceHttpClientLoginUrl;
			_logoutUrl = ApplicationSettings.BackendServiceHttpClientLogoutUrl;

			// Assignment order here has no effect, since each field is set independently from its
			// own settings property.
			_DownloadExternalTypesListUrl = ApplicationSettings.BackendServiceHttpClientDownloadExternalTypesListUrl;
			_DownloadExternalTypesDeltaUrl = ApplicationSettings.BackendServiceHttpClientDownloadExternalTypesDeltaUrl;
			_DownloadWorkcodesListUrl = ApplicationSettings.BackendServiceHttpClientDownloadWorkcodesListUrl;
			_DownloadWorkcodesDeltaUrl = ApplicationSettings.BackendServiceHttpClientDownloadWorkcodesDeltaUrl;

			_DownloadContactsListUrl = ApplicationSettings.BackendServiceHttpClientDownloadContactsListUrl;
			// The settings properties for the contacts, contact images and matters deltas are
			// named differently from their fields. The methods below use only the fields.
			_DownloadContactsDeltaUrl = ApplicationSettings.BackendServiceHttpClientDownloadGetContactsDeltaUrl;
			_DownloadContactImagesListUrl = ApplicationSettings.BackendServiceHttpClientDownloadContactImagesListUrl;
			_DownloadContactImagesDeltaUrl = ApplicationSettings.BackendServiceHttpClientDownloadGetContactImagesDeltaUrl;
			_DownloadMattersListUrl = ApplicationSettings.BackendServiceHttpClientDownloadMattersListUrl;
			_DownloadMattersDeltaUrl = ApplicationSettings.BackendServiceHttpClientDownloadMattersDeltaListUrl;

			_DownloadAlternateContactsListUrl = ApplicationSettings.BackendServiceHttpClientDownloadalternatesContactsListUrl;
			_DownloadDependentContactsListUrl = ApplicationSettings.BackendServiceHttpClientDownloaddependentsContactsListUrl;

            _DownloadCalendarsListUrl = ApplicationSettings.BackendServiceHttpClientDownloadCalendarsListUrl;
            _DownloadCalendarsDeltaUrl = ApplicationSettings.BackendServiceHttpClientDownloadCalendarsDeltaUrl;

            _DownloadEmployeesListUrl = ApplicationSettings.BackendServiceHttpClientDownloadEmployeesListUrl;
            _DownloadEmployeesDeltaUrl = ApplicationSettings.BackendServiceHttpClientDownloadEmployeesDeltaUrl;

            _DownloadTimeCardsListUrl = ApplicationSettings.BackendServiceHttpClientDownloadTimeCardsListUrl;
            _DownloadTimeCardsDeltaUrl = ApplicationSettings.BackendServiceHttpClientDownloadTimeCardsDeltaUrl;

            _DownloadProjectsListUrl = ApplicationSettings.BackendServiceHttpClientDownloadProjectsListUrl;
            _DownloadProjectsDeltaUrl = ApplicationSettings.BackendServiceHttpClientDownloadProjectsDeltaUrl;

            _DownloadToDosListUrl = ApplicationSettings.BackendServiceHttpClientDownloadToDosListUrl;
            _DownloadToDosDeltaUrl = ApplicationSettings.BackendServiceHttpClientDownloadToDosDeltaUrl;

            _DownloadNotesListUrl = ApplicationSettings.BackendServiceHttpClientDownloadNotesListUrl;
            _DownloadNotesDeltaUrl = ApplicationSettings.BackendServiceHttpClientDownloadNotesDeltaUrl;

            _DownloadCallsListUrl = ApplicationSettings.BackendServiceHttpClientDownloadCallsListUrl;
            _DownloadCallsDeltaUrl = ApplicationSettings.BackendServiceHttpClientDownloadCallsDeltaUrl;
        }
        #endregion

        #region User login methods
	
		/// <summary>
		/// Posts credentials and device details as JSON to the login URL. On success it runs the
		/// database migration, then fills the session parameters and firm settings from
		/// result.login. There is no try/catch, so an exception from parsing, migration or
		/// deserialization propagates to the caller.
		/// </summary>
		public bool LoginUser(string accountnumber, string username, string password, out VelneNia.Services.BackendLoginSessionParameters sessionParameters, out FirmSettings LocalfirmSettings, out UserLoginErrorCode errorCode, out string errorMessage)
        {
            // Only username and password are checked for null. accountnumber goes into the request
            // as given, and Json.NET writes a null account number as JSON null.
            if (username == null)
            {
                throw new ArgumentNullException("username");
            }
            if (password == null)
            {
                throw new ArgumentNullException("password");
            }

				// Device details come from the IDeviceInfo registered with DependencyService and
				// are read before any request is made.
				var deviceInfoObject = DependencyService.Get<IDeviceInfo>();
				
				var deviceId = deviceInfoObject.Id;
				var devicePlatform = deviceInfoObject.Platform;
				var deviceModel = deviceInfoObject.Model;
				var deviceOSVersion = deviceInfoObject.OSVersion;
				var deviceApplicationVersion = deviceInfoObject.ApplicationVersion;
				var deviceApplicationType = deviceInfoObject.ApplicationType;

				bool result = false;
                
				// Out values start in their failure state. sessionParameters is never null, and
				// its AccessToken remains the Guid.Empty string unless the success branch below
				// replaces it.
				sessionParameters = new BackendLoginSessionParameters { AccessToken = Guid.Empty.ToString() };
				errorCode = UserLoginErrorCode.None;
				errorMessage = null;

				// The request body is a flat JSON object of string values. Key names go out
				// exactly as written, so renaming one changes what is sent.
				Dictionary<string, string> dicLogin = new Dictionary<string, string>();
				dicLogin.Add("accountnumber", accountnumber);
				dicLogin.Add("username", username);
				dicLogin.Add("password", password);
				// application_type is formatted to a string, so a non-string value such as an enum
				// is sent as its string form.
				dicLogin.Add("application_type", string.Format("{0}", deviceApplicationType)); 
                // device_info packs five fields into one semicolon-separated string, in the order
                // Id, Platform, Model, OSVersion, ApplicationVersion. For example, Id "a",
                // Platform "b", Model "c", OSVersion "d" and ApplicationVersion "e" produce
                // "a;b;c;d;e".
                dicLogin.Add("device_info", string.Format("{0};{1};{2};{3};{4}", deviceId, devicePlatform, deviceModel, deviceOSVersion, deviceApplicationVersion));
                string jsonString = JsonConvert.SerializeObject(dicLogin);
                // LocalfirmSettings is assigned here so the out parameter has a value on both
                // failure paths. Only the success branch replaces it.
                LocalfirmSettings = null;
				int responseCode;
				string response;
                // This overload takes a content type and a body instead of an access token. A
                // false return is treated as a failed request, and responseCode is mapped to a
                // UserLoginErrorCode.
                if (!_httpClientWrapper.MakePostCall(_loginUrl, _timeoutSeconds, "application / json", jsonString, out responseCode, out response))
                {
					result = false;
					errorCode = ResponseCode2UserLoginErrorCode(responseCode);
                    // The raw response text becomes errorMessage, so on a transport failure
                    // callers see whatever text the wrapper returned.
                    errorMessage = response;

                    Logger.LogErrorMessage("Backend service", string.Format("Failed to log in with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    Logger.LogInfoMessage("Backend service", "Server response for login received.");

                    // A successful transport call can still be a rejected login. The body's
                    // success flag decides, and failure details sit under result.error_code and
                    // result.error_message.
                    dynamic jsonObject = JObject.Parse(response);
                    if (!(bool)jsonObject.success)
                    {
						result = false;                       
						dynamic jsonObjectResult = jsonObject.result;
						int errorCodeValue        = jsonObjectResult.error_code;
						string errorMessageValue  = jsonObjectResult.error_message;
						// Backend error codes go through the same mapping as transport codes, so
						// both share one numeric scheme. For example, a backend error_code of 5
						// returns (UserLoginErrorCode)5.
						errorCode = ResponseCode2UserLoginErrorCode(errorCodeValue);
						errorMessage = errorMessageValue;
						Logger.LogErrorMessage("Backend service", string.Format("Failed to log in with error code {0} ({1}).", errorCode, errorMessageValue));
                    }
                    else
                    {
                        // On success errorMessage is the empty string rather than null, which is
                        // how callers can tell this outcome from the initial null.
                        result = true;
						errorCode = UserLoginErrorCode.OK;
						errorMessage = "";
                        // Migration runs only after the server accepts the credentials, and before
                        // any session data is copied out.
                        Database.GetInstance().MigrateDatabase();
                        // Session fields and firmSettings are both read from result.login. The
                        // data variable below re-reads the same path through jsonObject.
                        dynamic jsonObjectResult = jsonObject.result.login;

						string data = string.Empty;
						// firmSettings is kept as JSON text and then deserialized into
						// FirmSettings. When that text is empty, data stays string.Empty.
						if (!string.IsNullOrEmpty(jsonObject.result.login.firmSettings.ToString()))
						{
                            data = jsonObject.result.login.firmSettings.ToString();
						}

                        // The four session values are assigned from dynamic JSON members, so each
                        // is converted to its property type at run time.
                        sessionParameters.AccessToken = jsonObjectResult.access_token;
                        sessionParameters.UserIdentifierHash = jsonObjectResult.user_identifier_hash;
                        sessionParameters.UserFirstLastNames = jsonObjectResult.user_first_last_names;
                        sessionParameters.AppOperator        = jsonObjectResult.appOperator;

                        // Deserialization uses Json.NET defaults, so JSON members map onto
                        // FirmSettings properties by name.
                        LocalfirmSettings = JsonConvert.DeserializeObject<FirmSettings>(data);
                    }

                }
			return result;
        }

        /// <summary>
        /// Posts to the logout URL with the access token and an empty body. Returns true only if
        /// the transport succeeds and the body's success flag is true. Unlike the download methods,
        /// it never calls ParseBackendErrorCode, so logout failures are logged but never broadcast.
        /// </summary>
        public bool LogoutUser(string accessToken, out UserLogoutErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
            
                bool result = false;
                errorCode = UserLogoutErrorCode.None;

				int responseCode;
				string response;

                // This uses the token overload of MakePostCall. The fourth and fifth arguments are
                // empty, the same shape the no-payload delta methods use.
                if (!_httpClientWrapper.MakePostCall(_logoutUrl, _timeoutSeconds, accessToken, "", "", out responseCode, out response))
                {
					result = false;
					// Only the mapped code is returned. The transport's response text goes to the
					// log, because this method has no message out parameter.
					errorCode = ResponseCode2UserLogoutErrorCode(responseCode);

                    Logger.LogErrorMessage("Backend service", string.Format("Failed to logout with error code {0} ({1}).", errorCode, response));
                }
                else
                {
					// The full response is logged on success, then parsed with JObject rather than
					// IResponseParser. No try/catch surrounds it, so an unparsable body throws to
					// the caller.
					Logger.LogInfoMessage("Backend service", string.Format("Server response for logout: {0}", response));
					dynamic jsonObject = JObject.Parse(response);
					if (!(bool)jsonObject.success)
                    {
						result = false;
						dynamic jsonObjectResult = jsonObject.result;
						int errorCodeValue = jsonObjectResult.error_code;
						string errorMessageValue = jsonObjectResult.error_message;
						// The backend's error message is logged but not returned. Callers only
						// learn the mapped code, for example Unknown for any code other than 2 or
						// -1.
						errorCode = ResponseCode2UserLogoutErrorCode(errorCodeValue);

                        Logger.LogErrorMessage("Backend service", string.Format("Failed to logout with error code {0} ({1}).", errorCode, errorMessageValue));
                    }
                    else
                    {
                        result = true;
                        errorCode = UserLogoutErrorCode.OK;
                    }
                }

            return result;
        }
        #endregion

        #region Entity external types
	
		/// <summary>
		/// Fetches the whole external-types list with one GET that carries only the access token.
		/// This method and the other token-only lists (workcodes, contact images, employees,
		/// projects) have no task sequence and return everything at once.
		/// </summary>
		public bool DownloadExternalTypesList(string accessToken, out List<ExternalTypes> serverExternalTypes, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
            
                bool result           = false;
                serverExternalTypes   = null;
                errorCode             = BackendErrorCode.None;

				int responseCode;
				string response;
                // This overload sends the token directly instead of a parameter dictionary.
                if (!_httpClientWrapper.MakeGetCall(_DownloadExternalTypesListUrl, 
							_timeoutSeconds, accessToken, out responseCode, out response))
                {
                    result        = false;
					// Transport failures here are mapped without the response text, so the
					// refresh-token and mobile-enabled overrides never apply to this list.
					errorCode = ResponseCode2BackendErrorCode(responseCode);
                    // List failures broadcast with their own message and display false.
                    // ParseBackendErrorCode overrides both values for token, session and timeout
                    // errors.
                    ParseBackendErrorCode(errorCode, "Failed on Downloading External Types", false);
                    // The log entry includes the full response text, which is not truncated,
                    // unlike the contacts and matters lists.
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download External Types list with error code {0} ({1}).", errorCode, response));
                }
                else
                {
						 Logger.LogInfoMessage("Backend service", string.Format("Server response for External Types list download: {0}", response));

                        // DependencyService.Get returns a global instance by default, so this
                        // parser object may be the same one every other download uses.
                        // ResponseString is assigned first, and every property read below happens
                        // after that assignment.
                        IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                        responseParser.ResponseString = response;
					// List downloads check Success. Most delta downloads below check
					// ContactSuccess instead.
					if (!responseParser.Success)
					{
						result = false;
						int responseCodeValue = responseParser.ErrorCode;
						string responseMessageValue = responseParser.ErrorMessage;
						// Backend error codes from the parser go through the same numeric mapping
						// as transport codes, again without the response text.
						errorCode = ResponseCode2BackendErrorCode(responseCodeValue);

						ParseBackendErrorCode(errorCode, "Failed on Downloading External Types", false);

                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download External Types list with error code {0} ({1}).", errorCode, responseMessageValue));
					}
					else
					{
						result              = true;
						errorCode           = BackendErrorCode.OK;
						// The list is returned exactly as the parser provides it. No copying,
						// filtering or null check happens here.
						serverExternalTypes = responseParser.ExternalTypes;
					}
                }

            return result;
        }
	
		/// <summary>
		/// Asks for external-type changes since waterMark by POSTing to the delta URL with the
		/// watermark appended. No mobile payload is sent, and on any failure serverExternalTypes
		/// stays null.
		/// </summary>
		public bool DownloadExternalTypesDelta(string accessToken, string waterMark, out ExternalTypesDeltaDto serverExternalTypes, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
            
                bool result           = false;
                errorCode             = BackendErrorCode.None;
                serverExternalTypes   = null;

				int responseCode;
				string response;
                // The concatenation adds no separator. A base ending in "/" with waterMark "42"
                // requests the base followed by 42. A null waterMark is treated as empty, so the
                // bare base URL is requested.
                if (!_httpClientWrapper.MakePostCall(_DownloadExternalTypesDeltaUrl + waterMark,
                            _timeoutSeconds, accessToken, "", "", out responseCode, out response))
                {
                    result = false;
					// The response text is passed to the mapping here, so a body containing either
					// known fragment yields code 16 whatever responseCode was.
					errorCode = ResponseCode2BackendErrorCode(responseCode, response);
                    // Delta failures broadcast with an empty message and display true, the reverse
                    // of the list downloads.
                    ParseBackendErrorCode(errorCode, "", true);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download External Types delta with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    Logger.LogInfoMessage("Backend service", string.Format("Server response for External Types delta download: {0}", response));

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

                    // Success is judged by ContactSuccess, the same flag the contacts delta uses.
                    if (!responseParser.ContactSuccess)
                    {
                        result = false;
						int responseCodeValue = responseParser.ErrorCode;
						string responseMessageValue = responseParser.ErrorMessage;
						// The whole response, not just the parser's message, is passed to the
						// mapping, so the text overrides also apply to backend-reported failures.
						errorCode = ResponseCode2BackendErrorCode(responseCodeValue, response);
						ParseBackendErrorCode(errorCode, "", true);
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download External Types delta with error code {0} ({1}).", errorCode, responseMessageValue));
                    }
                    else
                    {
                        result              = true;
                        errorCode           = BackendErrorCode.OK;
                        serverExternalTypes = responseParser.ExternalTypesDelta;
                    }
                }
            
			return result;
        }

        #endregion
        #region Entity Workcodes
	
		/// <summary>
		/// Follows the same flow as DownloadExternalTypesList, using the workcodes list URL and
		/// returning the parser's WorkCodes.
		/// </summary>
		public bool DownloadWorkcodesList(string accessToken, out List<WorkCode> serverWorkcodes, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
            
                bool result = false;
                serverWorkcodes = null;
                errorCode = BackendErrorCode.None;

				int responseCode;
				string response;
                if (!_httpClientWrapper.MakeGetCall(_DownloadWorkcodesListUrl, _timeoutSeconds, accessToken, out responseCode, out response))
                {
                    result = false;
					errorCode = ResponseCode2BackendErrorCode(responseCode);
                    // The workcodes list passes its own message with display false;
                    // ParseBackendErrorCode only uses it for codes without a fixed case.
                    ParseBackendErrorCode(errorCode, "Failed on Downloading Workcodes", false);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download Workcodes list with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    Logger.LogInfoMessage("Backend service", string.Format("Server response for Workcodes list download: {0}", response));

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

					if (!responseParser.Success)
					{
						result = false;
						int responseCodeValue   = responseParser.ErrorCode;
						string responseMessageValue  = responseParser.ErrorMessage;
						errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
                        ParseBackendErrorCode(errorCode, "Failed on Downloading Workcodes", false);
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download Workcodes list with error code {0} ({1}).", errorCode, responseMessageValue));
					}
					else
					{
						result          = true;
						errorCode       = BackendErrorCode.OK;
						// The parser's WorkCodes list is returned directly.
						serverWorkcodes = responseParser.WorkCodes;
					}

                }

            return result;
        }
	
		/// <summary>
		/// POSTs to the workcodes delta URL plus waterMark with no payload. Like the external-types
		/// delta, it maps error codes with the response text.
		/// </summary>
		public bool DownloadWorkCodesDelta(string accessToken, string waterMark, out WorkcodeDeltaDto serverWorkcodes, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
            
                bool result = false;
                errorCode = BackendErrorCode.None;
                serverWorkcodes = null;

				int responseCode;
				string response;
                if (!_httpClientWrapper.MakePostCall(_DownloadWorkcodesDeltaUrl + waterMark, _timeoutSeconds, accessToken, "", "", out responseCode, out response))
                {
                    result = false;
					// Passing the response here lets the two known fragments turn a transport
					// failure into code 16.
					errorCode = ResponseCode2BackendErrorCode(responseCode, response);
                    ParseBackendErrorCode(errorCode, "", true);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download workcodes delta with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    Logger.LogInfoMessage("Backend service", string.Format("Server response for workcodes delta download: {0}", response));

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

                    // On a backend failure serverWorkcodes stays null. This delta, like the
                    // external-types, employees and projects deltas, returns no WorkLogsItems.
                    if (!responseParser.ContactSuccess)
                    {
                        result = false;
						int responseCodeValue = responseParser.ErrorCode;
						string responseMessageValue = responseParser.ErrorMessage;
						errorCode = ResponseCode2BackendErrorCode(responseCodeValue, response);
						ParseBackendErrorCode(errorCode, "", true);
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download workcodes delta with error code {0} ({1}).", errorCode, responseMessageValue));
                    }
                    else
                    {
                        result          = true;
                        errorCode       = BackendErrorCode.OK;
                        serverWorkcodes = responseParser.WorkCodesDelta;
                    }
                }
            
			return result;
        }

        #endregion

        #region Entity Contacts
		
		/// <summary>
		/// Downloads one batch of contacts and their relations with a GET whose parameters are
		/// access_token and task. The task value is the caller's currentSequence. The response's
		/// NextTaskSequence comes back in nextSequence for the caller to send next time.
		/// </summary>
		public bool DownloadContactsList(string accessToken, string currentSequence, 
			out List<Contact> serverContacts, out List<TangoRelation> serverContactRelations, out string nextSequence,out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
          
                bool result = false;
                serverContacts = null;
                serverContactRelations = null;
                errorCode = BackendErrorCode.None;
                // nextSequence starts empty and stays empty on every failure path, so an empty
                // value never comes from a failed call that reported success.
                nextSequence = "";
				// These locals are initialised because they are used inside the try block and read
				// in the log calls that follow it.
				int responseCode = 0;
				string response = "";
				// This overload takes a parameter dictionary instead of a bare token. The keys
				// access_token and task are sent exactly as written.
				Dictionary<string, string> requestParameters = new Dictionary<string, string>();
				requestParameters.Add("access_token", accessToken);
				requestParameters.Add("task", currentSequence);
				// Exceptions from the call, the parser or the JSON read below are caught and
				// logged, not rethrown. The method then returns whatever result was last assigned.
				try
				{
					if (!_httpClientWrapper.MakeGetCall(_DownloadContactsListUrl, _timeoutSeconds, requestParameters, out responseCode, out response))
					{
						result = false;
						errorCode = ResponseCode2BackendErrorCode(responseCode);
						ParseBackendErrorCode(errorCode, "Failed on Downloading Contacts", false);
						// Only the first 100 characters of the response are logged. A
						// 250-character body logs characters 0 to 99, and a 40-character body logs
						// all 40.
						Logger.LogErrorMessage("Backend service", string.Format("Failed to download contacts list with error code {0} ({1}).", errorCode, response.Substring(0, response.Length > 100 ? 100 : response.Length)));
					}
					else
					{
						Logger.LogInfoMessage("Backend service", string.Format("Server response for contacts list download: {0}", response.Substring(0, response.Length > 100 ? 100 : response.Length)));

						IResponseParser responseParser = DependencyService.Get<IResponseParser>();
						responseParser.ResponseString = response;

						if (!responseParser.Success)
						{
							result = false;
							int responseCodeValue = responseParser.ErrorCode;
							string responseMessageValue = responseParser.ErrorMessage;
							errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
							ParseBackendErrorCode(errorCode, "Failed on Downloading Contacts", false);
							Logger.LogErrorMessage("Backend service", string.Format("Failed to download contacts list with error code {0} ({1}).", errorCode, responseMessageValue));
						}
						else
						{
							result = true;
							errorCode = BackendErrorCode.OK;
							serverContacts         = responseParser.Contacts;
							serverContactRelations = responseParser.ContactRelations;
                            // NextTaskSequence is taken by parsing the body a second time with
                            // JObject, reading result.NextTaskSequence, not from the parser.
                            dynamic result2 = JObject.Parse(response);
                            nextSequence = result2["result"].NextTaskSequence.ToString();
						}
					}
				}
				catch (Exception e)
				{
					// errorCode in this log is its value at the time of the throw. It is still
					// None if the throw came before any mapping.
					Logger.LogErrorMessage("Backend service", string.Format("Failed to download contacts list with error code {0} ({1}).", errorCode, e.ToString()));

				}

            return result;
        }


	
		/// <summary>
		/// POSTs the device's contact changes, given as the mobileContacts string, to the contacts
		/// delta URL with waterMark appended, and returns the server's ContactDeltaDto.
		/// </summary>
		public bool DownloadContactsDelta(string accessToken, string waterMark, string mobileContacts, out ContactDeltaDto serverContacts, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
            
                bool result = false;
                errorCode = BackendErrorCode.None;
                serverContacts = null;


				int responseCode;
				string response;
                // The payload goes in the fifth argument, and the fourth stays empty; only the
                // calendars delta fills the fourth.
                if (!_httpClientWrapper.MakePostCall(_DownloadContactsDeltaUrl + waterMark, 
					_timeoutSeconds, accessToken, "", mobileContacts, out responseCode, out response))
                {
                    result = false;
					// The mapping receives the response text, so the two known fragments force
					// code 16 on a transport failure.
					errorCode = ResponseCode2BackendErrorCode(responseCode, response);

	                // Delta failures are broadcast with an empty message and display true.
	                ParseBackendErrorCode(errorCode,"",true);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download contact deltas with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    Logger.LogInfoMessage("Backend service", string.Format("Server response for contact deltas download: {0}", response));

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

                    if (!responseParser.ContactSuccess)
                    {
                        result = false;
						int responseCodeValue = responseParser.ErrorCode;
						string responseMessageValue = responseParser.ErrorMessage;
						// The full response is passed here too, so a backend error body carrying
						// one of the fragments maps to 16.
						errorCode = ResponseCode2BackendErrorCode(responseCodeValue, response);
						ParseBackendErrorCode(errorCode, "", true);
                        // Even on a backend failure the caller gets a DTO holding the parser's
                        // WorkLogItems, while result stays false. Only a transport failure leaves
                        // serverContacts null.
                        serverContacts = new ContactDeltaDto { WorkLogsItems = responseParser.WorkLogItems };
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download contact deltas with error code {0} ({1}).", errorCode, responseMessageValue));
                    }
                    else
                    {
                        result          = true;
                        errorCode       = BackendErrorCode.OK;
                        serverContacts = responseParser.ContactDeltas;
                    }
                }
            
			return result;

        }
        #endregion

        #region Entity ContactImage
	
		/// <summary>
		/// A token-only GET for all contact images, following the same flow as the other
		/// non-batched lists.
		/// </summary>
		public bool DownloadContactImagesList(string accessToken, out List<ContactImage> serverContactImages, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
          
				bool result = false;
				serverContactImages = null;
                errorCode = BackendErrorCode.None;


				int responseCode;
				string response;
                if (!_httpClientWrapper.MakeGetCall(_DownloadContactImagesListUrl, _timeoutSeconds, accessToken, out responseCode, out response))
                {
                    result = false;
					errorCode = ResponseCode2BackendErrorCode(responseCode);
                    // Images use their own broadcast text with display false.
                    ParseBackendErrorCode(errorCode, "Failed on Downloading Contact Images", false);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download contact images list with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    Logger.LogInfoMessage("Backend service", string.Format("Server response for contact images list download: {0}", response));

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

                    if (!responseParser.Success)
                    {
                        result = false;
						int responseCodeValue = responseParser.ErrorCode;
						string responseMessageValue = responseParser.ErrorMessage;
						errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
                        ParseBackendErrorCode(errorCode, "Failed on Downloading Contact Images", false);
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download contact images list with error code {0} ({1}).", errorCode, responseMessageValue));
                    }
                    else
                    {
                        result              = true;
                        errorCode           = BackendErrorCode.OK;
                        serverContactImages = responseParser.ContactImages;
                    }
                }
            
			return result;
        }
	
		/// <summary>
		/// POSTs mobileContactImages to the contact-images delta URL plus waterMark. Unlike the
		/// contacts delta, it maps codes without the response text, so only the numeric code
		/// decides.
		/// </summary>
		public bool DownloadContactImagesDelta(string accessToken, string waterMark, string mobileContactImages, out ContactImageDeltaDto serverContactImages, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
           
                bool result = false;
                errorCode = BackendErrorCode.None;
                serverContactImages = null;

				int responseCode;
				string response;
                if (!_httpClientWrapper.MakePostCall(_DownloadContactImagesDeltaUrl + waterMark,
                                                    _timeoutSeconds, accessToken, "", mobileContactImages,
                                                    out responseCode, out response))
                {
                    result = false;
					// With no response text passed, a token-refresh message in the body does not
					// become code 16 here.
					errorCode = ResponseCode2BackendErrorCode(responseCode);
                    ParseBackendErrorCode(errorCode, "", true);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download contact image deltas with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    Logger.LogInfoMessage("Backend service", string.Format("Server response for contact image deltas download: {0}", response));

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

                    if (!responseParser.ContactSuccess)
                    {
                        result = false;
						int responseCodeValue = responseParser.ErrorCode;
						string responseMessageValue = responseParser.ErrorMessage;
						errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
						ParseBackendErrorCode(errorCode, "", true);
                        // A failed backend response still yields a ContactImageDeltaDto carrying
                        // only WorkLogItems, with result false.
                        serverContactImages = new ContactImageDeltaDto{ WorkLogsItems = responseParser.WorkLogItems };
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download contact image deltas with error code {0} ({1}).", errorCode, responseMessageValue));
                    }
                    else
                    {
                        result              = true;
                        errorCode           = BackendErrorCode.OK;
                        serverContactImages = responseParser.ContactImageDeltas;
                    }
                }
            
			return result;
        }
        #endregion

        #region Entity Matter
		
		/// <summary>
		/// Batched like DownloadContactsList, with access_token and task parameters, the same
		/// 100-character log truncation and the same catch-all. Returns the parser's Matters and
		/// MatterRelations.
		/// </summary>
		public bool DownloadMattersList(string accessToken, string currentSequence ,out List<Matter> serverMatters, 
                                                    out List<TangoRelation> serverMatterRelations, out string nextSequence, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
            
                bool result = false;
                serverMatters = null;
                serverMatterRelations = null;
                errorCode = BackendErrorCode.None;
                nextSequence = "";
            
				int responseCode = 0;
				string response = "";
				Dictionary<string, string> requestParameters = new Dictionary<string, string>();
				requestParameters.Add("access_token", accessToken);
                requestParameters.Add("task", currentSequence);
				try
				{
					if (!_httpClientWrapper.MakeGetCall(_DownloadMattersListUrl, _timeoutSeconds, requestParameters, out responseCode, out response))
					{
						result = false;
						errorCode = ResponseCode2BackendErrorCode(responseCode);
						ParseBackendErrorCode(errorCode, "Failed on Downloading Matters", false);
						// Matters logs are truncated to 100 characters, the same as the contacts
						// list.
						Logger.LogErrorMessage("Backend service", string.Format("Failed to download Matters list with error code {0} ({1}).", errorCode, response.Substring(0, response.Length > 100 ? 100 : response.Length)));
					}
					else
					{
						Logger.LogInfoMessage("Backend service", string.Format("Server response for Matters list download: {0}", response.Substring(0, response.Length > 100 ? 100 : response.Length)));

						IResponseParser responseParser = DependencyService.Get<IResponseParser>();
						responseParser.ResponseString = response;


						if (!responseParser.Success)
						{
							result = false;
							int responseCodeValue = responseParser.ErrorCode;
							string responseMessageValue = responseParser.ErrorMessage;
							errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
							ParseBackendErrorCode(errorCode, "Failed on Downloading Matters", false);
							Logger.LogErrorMessage("Backend service", string.Format("Failed to download Matters list with error code {0} ({1}).", errorCode, responseMessageValue));
						}
						else
						{
							result = true;
							errorCode = BackendErrorCode.OK;
                            serverMatters = responseParser.Matters;
                            serverMatterRelations = responseParser.MatterRelations;
                            // As with contacts, the sequence is read from a second JObject parse
                            // of result.NextTaskSequence.
                            dynamic result2 = JObject.Parse(response);
                            nextSequence = result2["result"].NextTaskSequence.ToString();
						}
					}
				}
				catch (Exception e)
				{
					// Exceptions are logged with the errorCode current at the time of the throw,
					// and the method returns false unless result was already set.
					Logger.LogErrorMessage("Backend service", string.Format("Failed to download Matters list with error code {0} ({1}).", errorCode, e.ToString()));
				}

            return result;
        }
	
		/// <summary>
		/// POSTs mobileMatters to the matters delta URL plus waterMark. It maps codes without the
		/// response text.
		/// </summary>
		public bool DownloadMattersDelta(string accessToken, string waterMark, string mobileMatters, out MatterDeltaDto serverMatters, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
            
                bool result = false;
                errorCode = BackendErrorCode.None;
                serverMatters = null;

				int responseCode;
				string response;
                if (!_httpClientWrapper.MakePostCall(_DownloadMattersDeltaUrl + waterMark, _timeoutSeconds, accessToken, "", mobileMatters, out responseCode, out response))
                {
                    result = false;
					errorCode = ResponseCode2BackendErrorCode(responseCode);
                    ParseBackendErrorCode(errorCode, "", true);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download Matter deltas with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    Logger.LogInfoMessage("Backend service", string.Format("Server response for Matter deltas download: {0}", response));

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

                    // This delta checks the parser's Success, not the ContactSuccess flag the
                    // other delta downloads check.
                    if (!responseParser.Success)
                    {
                        result = false;
						int responseCodeValue = responseParser.ErrorCode;
						string responseMessageValue = responseParser.ErrorMessage;
						errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
						ParseBackendErrorCode(errorCode, "", true);
                        // A backend failure still returns a MatterDeltaDto with only
                        // WorkLogsItems, with result false.
                        serverMatters = new MatterDeltaDto{ WorkLogsItems = responseParser.WorkLogItems };
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download Matter deltas with error code {0} ({1}).", errorCode, responseMessageValue));
                    }
					else
					{
						result = true;
						errorCode = BackendErrorCode.OK;
						serverMatters = responseParser.MatterDeltas;
					}
                }
            
			return result;
        }
        #endregion

        #region Entity Calendar

	
        /// <summary>
        /// Batched like contacts, but the next sequence and the relations both come from the parser
        /// (NextTaskSequence and EntityRelations) without a second JObject parse. Responses are
        /// logged in full.
        /// </summary>
        public bool DownloadCalendarsList(string accessToken, string currentSequence, out List<Calendar> serverCalendars, out List<TangoRelation> serverCalendarsRelation, out string nextSequence, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
           
                bool result = false;
                serverCalendars = null;
                serverCalendarsRelation = null;
                errorCode = BackendErrorCode.None;
                nextSequence = "";

				int responseCode = 0;
				string response = "";
				Dictionary<string, string> requestParameters = new Dictionary<string, string>();
				requestParameters.Add("access_token", accessToken);
				requestParameters.Add("task", currentSequence);
				try
				{
					if (!_httpClientWrapper.MakeGetCall(_DownloadCalendarsListUrl, _timeoutSeconds, requestParameters, out responseCode, out response))
					{
						result = false;
						errorCode = ResponseCode2BackendErrorCode(responseCode);
						// The broadcast text refers to appointments, the text shown for calendar
						// failures.
						ParseBackendErrorCode(errorCode, "Failed on Downloading Appointments", false);
						Logger.LogErrorMessage("Backend service", string.Format("Failed to download calendars list with error code {0} ({1}).", errorCode, response));
					}
					else
					{
						Logger.LogInfoMessage("Backend service", string.Format("Server response for calendars list download: {0}", response));

						IResponseParser responseParser = DependencyService.Get<IResponseParser>();
						responseParser.ResponseString = response;


						if (!responseParser.Success)
						{
							result = false;
							int responseCodeValue = responseParser.ErrorCode;
							string responseMessageValue = responseParser.ErrorMessage;
							errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
                            ParseBackendErrorCode(errorCode, "Failed on Downloading Appointments", false);
                            Logger.LogErrorMessage("Backend service", string.Format("Failed to download calendars list with error code {0} ({1}).", errorCode, responseMessageValue));
						}
						else
						{
							result = true;
							errorCode = BackendErrorCode.OK;
                            serverCalendars = responseParser.Calendars;
                            serverCalendarsRelation = responseParser.EntityRelations;
                            // The sequence is read from the parser's NextTaskSequence rather than
                            // from a JObject parse.
                            nextSequence            = responseParser.NextTaskSequence;
						}
					}
				}
				catch (Exception e)
				{
					// The catch-all covers the call and the parser, and the method returns false
					// unless success was already recorded.
					Logger.LogErrorMessage("Backend service", string.Format("Failed to download calendars list with error code {0} ({1}).", errorCode, e.ToString()));
				}
            return result;
        }
	
        /// <summary>
        /// POSTs mobileCalendars to the calendars delta URL plus waterMark. It is the only delta
        /// that fills the fourth POST argument, with fetchNewData. Codes are mapped without the
        /// response text.
        /// </summary>
        public bool DownloadCalendarsDelta(string accessToken, string waterMark, string fetchNewData, string mobileCalendars, out CalendarDeltaDto serverCalendars, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
            
                bool result = false;
                errorCode = BackendErrorCode.None;
                serverCalendars = null;

				int responseCode;
				string response;
                // fetchNewData takes the fourth argument, the position that every other token POST
                // leaves empty, and the payload stays in the fifth.
                if (!_httpClientWrapper.MakePostCall(_DownloadCalendarsDeltaUrl + waterMark, _timeoutSeconds, accessToken, fetchNewData, mobileCalendars, out responseCode, out response))
                {
                    result = false;
					errorCode = ResponseCode2BackendErrorCode(responseCode);
                    ParseBackendErrorCode(errorCode, "", true);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download calendars delta with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    Logger.LogInfoMessage("Backend service", string.Format("Server response for calendars delta download: {0}", response));

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

                    if (!responseParser.ContactSuccess)
                    {
                        result = false;
						int responseCodeValue = responseParser.ErrorCode;
						string responseMessageValue = responseParser.ErrorMessage;
						errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
						ParseBackendErrorCode(errorCode, "", true);
                        // A backend failure returns a CalendarDeltaDto holding only WorkLogItems,
                        // with result false.
                        serverCalendars = new CalendarDeltaDto { WorkLogsItems = responseParser.WorkLogItems };
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download calendars delta with error code {0} ({1}).", errorCode, responseMessageValue));
                    }else
                    {
                        result          = true;
                        errorCode       = BackendErrorCode.OK;
                        serverCalendars = responseParser.CalendarsDelta;
                    }
                }
            
			return result;
        }

        #endregion

        #region Entity Employee
	
		/// <summary>
		/// A token-only GET for all employees. Like the projects list, it returns relations as
		/// well, from the parser's EmployeeRelations.
		/// </summary>
		public bool DownloadEmployeesList(string accessToken, out List<Employee> serverEmployees, out List<TangoRelation> serverEmployeeRelations, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
            
                bool result = false;
                serverEmployees = null;
                serverEmployeeRelations = null;
                errorCode = BackendErrorCode.None;

				int responseCode;
				string response;
                if (!_httpClientWrapper.MakeGetCall(_DownloadEmployeesListUrl, _timeoutSeconds, accessToken, out responseCode, out response))
                {
                    result = false;
					errorCode = ResponseCode2BackendErrorCode(responseCode);
                    // Employee failures broadcast their own text with display false.
                    ParseBackendErrorCode(errorCode, "Failed on Downloading Employees", false);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download employees list with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    Logger.LogInfoMessage("Backend service", string.Format("Server response for employees list download: {0}", response));

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

					if (!responseParser.Success)
					{
						result = false;
						int responseCodeValue = responseParser.ErrorCode;
						string responseMessageValue = responseParser.ErrorMessage;
						errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
                        ParseBackendErrorCode(errorCode, "Failed on Downloading Employees", false);
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download calendars list with error code {0} ({1}).", errorCode, responseMessageValue));
					}
                    else
                    {
                        result = true;
                        errorCode = BackendErrorCode.OK;
                        // Relations are assigned before employees, and both come from the same
                        // parser instance.
                        serverEmployeeRelations = responseParser.EmployeeRelations;
                        serverEmployees = responseParser.Employees;
                    }
                }
            
			return result;
        }
	
		/// <summary>
		/// POSTs to the employees delta URL plus waterMark with no payload. On any failure
		/// serverEmployees stays null, and codes are mapped without the response text.
		/// </summary>
		public bool DownloadEmployeesDelta(string accessToken, string waterMark, out EmployeeDeltaDto serverEmployees, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
            
                bool result = false;
                errorCode = BackendErrorCode.None;
                serverEmployees = null;

				int responseCode;
				string response;
                if (!_httpClientWrapper.MakePostCall(_DownloadEmployeesDeltaUrl + waterMark, _timeoutSeconds, accessToken, "", "", out responseCode, out response))
                {
                    result = false;
					errorCode = ResponseCode2BackendErrorCode(responseCode);
                    ParseBackendErrorCode(errorCode, "", true);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download employees delta with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    Logger.LogInfoMessage("Backend service", string.Format("Server response for employees delta download: {0}", response));

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

					// Success is judged by ContactSuccess, as in most deltas.
					if (!responseParser.ContactSuccess)
					{
						result = false;
						int responseCodeValue = responseParser.ErrorCode;
						string responseMessageValue = responseParser.ErrorMessage;
						errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
						ParseBackendErrorCode(errorCode, "", true);
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download employees delta with error code {0} ({1}).", errorCode, responseMessageValue));
					}
					else
					{
						result          = true;
						errorCode       = BackendErrorCode.OK;
						serverEmployees = responseParser.EmployeesDelta;
					}
                }
            
			return result;
        }

        #endregion

        #region Entity TimeCard
	
		/// <summary>
		/// Batched like calendars, with the next sequence and relations taken from the parser. On
		/// the success path this list writes no info log, unlike the other lists.
		/// </summary>
		public bool DownloadTimeCardsList(string accessToken, string currentSequence, out List<TimeCard> serverTimeCards, 
                                                            out List<TangoRelation> serverTimeCardRelations, out string nextSequence, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }

            bool result = false;
            serverTimeCards = null;
            serverTimeCardRelations = null;
            errorCode = BackendErrorCode.None;
            nextSequence = "";

            int responseCode = 0;
            string response = "";
            Dictionary<string, string> requestParameters = new Dictionary<string, string>();
            requestParameters.Add("access_token", accessToken);
            requestParameters.Add("task", currentSequence);
            // The catch-all logs any exception and returns false unless success was already
            // assigned.
            try
            {
                if (!_httpClientWrapper.MakeGetCall(_DownloadTimeCardsListUrl, _timeoutSeconds, requestParameters, out responseCode, out response))
                {
                    result = false;
                    errorCode = ResponseCode2BackendErrorCode(responseCode);
                    ParseBackendErrorCode(errorCode, "Failed on Downloading Timecards", false);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download timecards list with error code {0} ({1}).", errorCode, response));
                }
                else
                {

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

                    if (!responseParser.Success)
                    {
                        result = false;
                        int responseCodeValue = responseParser.ErrorCode;
                        string responseMessageValue = responseParser.ErrorMessage;
                        errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
                        ParseBackendErrorCode(errorCode, "Failed on Downloading Timecards", false);
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download timecards list with error code {0} ({1}).", errorCode, responseMessageValue));
                    }
                    else
                    {
                        result = true;
                        errorCode = BackendErrorCode.OK;
                        serverTimeCards = responseParser.TimeCards;
                        serverTimeCardRelations = responseParser.EntityRelations;
                        // The sequence comes from the parser, not from a JObject parse.
                        nextSequence = responseParser.NextTaskSequence;
                    }
                }
            }
            catch (Exception e)
            {
                Logger.LogErrorMessage("Backend service", string.Format("Failed to download timecards list with error code {0} ({1}).", errorCode, e.ToString()));

            }
            return result;
        }

	

		/// <summary>
		/// POSTs mobileTimeCards to the timecards delta URL plus waterMark. Codes are mapped
		/// without the response text.
		/// </summary>
		public bool DownloadTimeCardsDelta(string accessToken, string waterMark, string mobileTimeCards, out TimeCardDeltaDto serverTimeCards, out BackendErrorCode errorCode)
		{
			if (accessToken == null)
			{
				throw new ArgumentNullException("accessToken");
			}
			
				bool result = false;
				errorCode = BackendErrorCode.None;
				serverTimeCards = null;

				int responseCode;
				string response;
				if (!_httpClientWrapper.MakePostCall(_DownloadTimeCardsDeltaUrl + waterMark, _timeoutSeconds, accessToken, "", mobileTimeCards, out responseCode, out response))
				{
					result = false;
					errorCode = ResponseCode2BackendErrorCode(responseCode);
                    ParseBackendErrorCode(errorCode, "", true);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download timecard deltas with error code {0} ({1}).", errorCode, response));
				}
				else
				{
					Logger.LogInfoMessage("Backend service", string.Format("Server response for timecard deltas download: {0}", response));

					IResponseParser responseParser = DependencyService.Get<IResponseParser>();
					responseParser.ResponseString = response;

					if (!responseParser.ContactSuccess)
					{
						result = false;
						int responseCodeValue = responseParser.ErrorCode;
						string responseMessageValue = responseParser.ErrorMessage;
						errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
						ParseBackendErrorCode(errorCode, "", true);
                        // A backend failure returns a TimeCardDeltaDto holding only WorkLogItems,
                        // with result false.
                        serverTimeCards = new TimeCardDeltaDto { WorkLogsItems = responseParser.WorkLogItems };
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download timecard deltas with error code {0} ({1}).", errorCode, responseMessageValue));
					}
					else
					{
						result          = true;
						errorCode       = BackendErrorCode.OK;
						serverTimeCards = responseParser.TimeCardsDelta;
					}
				}
			
			return result;
		}

        #endregion

        #region Entity Project
	
		/// <summary>
		/// A token-only GET for all projects, returning the parser's Projects and EntityRelations
		/// in one call.
		/// </summary>
		public bool DownloadProjectList(string accessToken, out List<Project> serverProjects, out List<TangoRelation> serverProjectsRelation, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
           
                bool result = false;
                serverProjects = null;
                serverProjectsRelation = null;
                errorCode = BackendErrorCode.None;

				int responseCode;
				string response;
                if (!_httpClientWrapper.MakeGetCall(_DownloadProjectsListUrl, _timeoutSeconds, accessToken, out responseCode, out response))
                {
                    result = false;
					errorCode = ResponseCode2BackendErrorCode(responseCode);
                    // Project failures broadcast their own text with display false.
                    ParseBackendErrorCode(errorCode, "Failed on Downloading Projects", false);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download projects list with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    Logger.LogInfoMessage("Backend service", string.Format("Server response for projects list download: {0}", response));

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

					if (!responseParser.Success)
					{
						result = false;
						int responseCodeValue = responseParser.ErrorCode;
						string responseMessageValue = responseParser.ErrorMessage;
						errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
                        ParseBackendErrorCode(errorCode, "Failed on Downloading Projects", false);
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download projects list with error code {0} ({1}).", errorCode, responseMessageValue));
					}
					else
					{
						result                 = true;
						errorCode              = BackendErrorCode.OK;
						serverProjects         = responseParser.Projects;
						serverProjectsRelation = responseParser.EntityRelations;
					}

                }

            return result;
        }
	
		/// <summary>
		/// POSTs to the projects delta URL plus waterMark with no payload. On any failure
		/// serverprojects stays null.
		/// </summary>
		public bool DownloadProjectsDelta(string accessToken, string waterMark, out ProjectsDeltaDto serverprojects, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
            
                bool result = false;
                errorCode = BackendErrorCode.None;
                serverprojects = null;

				int responseCode;
				string response;
                if (!_httpClientWrapper.MakePostCall(_DownloadProjectsDeltaUrl + waterMark, _timeoutSeconds, accessToken, "", "", out responseCode, out response))
                {
                    result = false;
					errorCode = ResponseCode2BackendErrorCode(responseCode);
                    ParseBackendErrorCode(errorCode, "", true);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download projects delta with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    Logger.LogInfoMessage("Backend service", string.Format("Server response for projects delta download: {0}", response));

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

					if (!responseParser.ContactSuccess)
					{
						result = false;
						int responseCodeValue = responseParser.ErrorCode;
						string responseMessageValue = responseParser.ErrorMessage;
						errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
						ParseBackendErrorCode(errorCode, "", true);
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download projects delta with error code {0} ({1}).", errorCode, responseMessageValue));
					}
					else
					{
						result          = true;
						errorCode       = BackendErrorCode.OK;
						// ProjectDelta is returned directly from the parser.
						serverprojects  = responseParser.ProjectDelta;
					}
                }
            
			return result;
        }

        #endregion
        
        #region Entity ToDos
	
		/// <summary>
		/// Batched like contacts, with access_token and task parameters, but without a try/catch.
		/// An exception from the call, the parser or the JObject read goes straight to the caller.
		/// </summary>
		public bool DownloadToDosList(string accessToken, string currentSequence, out List<ToDos> serverToDos, out List<TangoRelation> serverToDosRelation, out string nextSequence, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
            
                bool result             = false;
                serverToDos             = null;
                serverToDosRelation     = null;
                errorCode               = BackendErrorCode.None;
                nextSequence = "";

                Dictionary<string, string> requestParameters = new Dictionary<string, string>();
                requestParameters.Add("access_token", accessToken);
                requestParameters.Add("task", currentSequence);

                int responseCode;
                string response;
                if (!_httpClientWrapper.MakeGetCall(_DownloadToDosListUrl, _timeoutSeconds, requestParameters, out responseCode, out response))
                {
                    result = false;
                    errorCode = ResponseCode2BackendErrorCode(responseCode);
                    ParseBackendErrorCode(errorCode, "Failed on Downloading Todos", false);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download todos list with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    // The full response is logged, with no truncation.
                    Logger.LogInfoMessage("Backend service", string.Format("Server response for todos list download: {0}", response));

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

                    if (!responseParser.Success)
                    {
                        result                = false;
                        int    responseCodeValue    = responseParser.ErrorCode;
                        string responseMessageValue = responseParser.ErrorMessage;
                        errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
                        ParseBackendErrorCode(errorCode, "Failed on Downloading Todos", false);
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download todos list with error code {0} ({1}).", errorCode, responseMessageValue));
                    }
                    else
                    {
                        result              = true;
                        errorCode           = BackendErrorCode.OK;
                        serverToDos         = responseParser.ToDos;
                        serverToDosRelation = responseParser.EntityRelations;

                        // The next sequence comes from a second JObject parse of
                        // result.NextTaskSequence.
                        dynamic result2 = JObject.Parse(response);
                        nextSequence = result2["result"].NextTaskSequence.ToString();
                    }
                }
            
			return result;
        }
	
		public bool DownloadToDosDelta(string accessToken, string waterMark, string mobileToDos, out ToDosDeltaDto serverToDos, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
            
                bool result = false;
                errorCode = BackendErrorCode.None;
                serverToDos = null;
                int responseCode;
                string response;
                if (!_httpClientWrapper.MakePostCall(_DownloadToDosDeltaUrl + waterMark, _timeoutSeconds, accessToken, "", mobileToDos, out responseCode, out response))
                {
                    result = false;
                    errorCode = ResponseCode2BackendErrorCode(responseCode);
                    ParseBackendErrorCode(errorCode, "", true);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download todo deltas with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    Logger.LogInfoMessage("Backend service", string.Format("Server response for todo deltas download: {0}", response));

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

                    if (!responseParser.ContactSuccess)
                    {
                        result = false;
                        int responseCodeValue = responseParser.ErrorCode;
                        string responseMessageValue = responseParser.ErrorMessage;
                        errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
                        ParseBackendErrorCode(errorCode, "", true);
                        serverToDos = new ToDosDeltaDto { WorkLogsItems = responseParser.WorkLogItems };
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download todo deltas with error code {0} ({1}).", errorCode, responseMessageValue));
                    }
                    else
                    {
                        result = true;
                        errorCode = BackendErrorCode.OK;
                        serverToDos = responseParser.ToDosDelta;
                    }
                }
            
			return result;
        }

        #endregion
        
        #region Entity Note
	
		public bool DownloadNotesList(string accessToken, string currentSequence, out List<Note> serverNotes, out List<TangoRelation> serverNotesRelation, out string nextSequence, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
           
                bool result = false;
                serverNotes = null;
                serverNotesRelation = null;
                errorCode = BackendErrorCode.None;
                nextSequence = "";
                Dictionary<string, string> requestParameters = new Dictionary<string, string>();
                requestParameters.Add("access_token", accessToken);
                requestParameters.Add("task", currentSequence);

                int responseCode;
                string response;
                if (!_httpClientWrapper.MakeGetCall(_DownloadNotesListUrl, _timeoutSeconds, requestParameters, out responseCode, out response))
                {
                    result = false;
                    errorCode = ResponseCode2BackendErrorCode(responseCode);
                    ParseBackendErrorCode(errorCode, "Failed on Downloading Notes", false);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download notes list with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    Logger.LogInfoMessage("Backend service", string.Format("Server response for notes list download: {0}", response));

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

                    if (!responseParser.Success)
                    {
                        result = false;
                        int responseCodeValue = responseParser.ErrorCode;
                        string responseMessageValue = responseParser.ErrorMessage;
                        errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
                        ParseBackendErrorCode(errorCode, "Failed on Downloading Notes", false);
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download notes list with error code {0} ({1}).", errorCode, responseMessageValue));
                    }
                    else
                    {
                        result = true;
                        errorCode = BackendErrorCode.OK;
                        serverNotes = responseParser.Notes;
                        serverNotesRelation = responseParser.EntityRelations;

                        // Reading result.NextTaskSequence here happens only after Success has been
                        // confirmed.
                        dynamic result2 = JObject.Parse(response);
                        nextSequence = result2["result"].NextTaskSequence.ToString();
                    }
                }
            

			return result;
        }
	
		/// <summary>
		/// POSTs mobileNotes to the notes delta URL plus waterMark. Codes are mapped without the
		/// response text.
		/// </summary>
		public bool DownloadNotesDelta(string accessToken, string waterMark, string mobileNotes, out NoteDeltaDto serverNotes, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
           
                bool result = false;
                errorCode = BackendErrorCode.None;
                serverNotes = null;

				int responseCode;
				string response;
                if (!_httpClientWrapper.MakePostCall(_DownloadNotesDeltaUrl + waterMark, _timeoutSeconds, accessToken, "", mobileNotes, out responseCode, out response))
                {
                    result = false;
					errorCode = ResponseCode2BackendErrorCode(responseCode);
                    ParseBackendErrorCode(errorCode, "", true);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download note deltas with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    Logger.LogInfoMessage("Backend service", string.Format("Server response for note deltas download: {0}", response));

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

                    if (!responseParser.ContactSuccess)
                    {
                        result = false;
						int responseCodeValue = responseParser.ErrorCode;
						string responseMessageValue = responseParser.ErrorMessage;
						errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
						ParseBackendErrorCode(errorCode, "", true);
                        // A backend failure returns a NoteDeltaDto holding only WorkLogItems, with
                        // result false.
                        serverNotes = new NoteDeltaDto { WorkLogsItems = responseParser.WorkLogItems };
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download note deltas with error code {0} ({1}).", errorCode, responseMessageValue));
                    }
                    else
                    {
                        result          = true;
                        errorCode       = BackendErrorCode.OK;
                        serverNotes     = responseParser.NotesDelta;
                    }
                }
            
			return result;
        }

        #endregion

        #region Entity Call
	
		public bool DownloadCallsList(string accessToken, string currentSequence, out List<Call> serverCalls, out List<TangoRelation> serverCallsRelation, out string nextSequence, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
            
                bool result = false;
                serverCalls = null;
                serverCallsRelation = null;
                errorCode = BackendErrorCode.None;
                nextSequence = "";

                Dictionary<string, string> requestParameters = new Dictionary<string, string>();
                requestParameters.Add("access_token", accessToken);
                requestParameters.Add("task", currentSequence);

                int responseCode;
                string response;
                if (!_httpClientWrapper.MakeGetCall(_DownloadCallsListUrl, _timeoutSeconds, requestParameters, out responseCode, out response))
                {
                    result = false;
                    errorCode = ResponseCode2BackendErrorCode(responseCode);
                    ParseBackendErrorCode(errorCode, "Failed on Downloading Calls", false);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download calls list with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    Logger.LogInfoMessage("Backend service", string.Format("Server response for calls list download: {0}", response));

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

                    if (!responseParser.Success)
                    {
                        result = false;
                        int responseCodeValue = responseParser.ErrorCode;
                        string responseMessageValue = responseParser.ErrorMessage;
                        errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
                        ParseBackendErrorCode(errorCode, "Failed on Downloading Calls", false);
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download calls list with error code {0} ({1}).", errorCode, responseMessageValue));
                    }
                    else
                    {
                        result = true;
                        errorCode = BackendErrorCode.OK;
                        serverCalls = responseParser.Calls;
                        serverCallsRelation = responseParser.EntityRelations;

                        // As with the other JObject reads, the sequence is converted with
                        // ToString, so a missing value is not turned into an empty string here.
                        dynamic result2 = JObject.Parse(response);
                        nextSequence = result2["result"].NextTaskSequence.ToString();
                    }
                }
            

			return result;
        }
	
		/// <summary>
		/// POSTs mobileCalls to the calls delta URL plus waterMark. Codes are mapped without the
		/// response text.
		/// </summary>
		public bool DownloadCallsDelta(string accessToken, string waterMark, string mobileCalls, out CallDeltaDto serverCalls, out BackendErrorCode errorCode)
        {
            if (accessToken == null)
            {
                throw new ArgumentNullException("accessToken");
            }
            
				bool result = false;
				errorCode = BackendErrorCode.None;
				serverCalls = null;

				int responseCode;
				string response;
                if (!_httpClientWrapper.MakePostCall(_DownloadCallsDeltaUrl + waterMark, _timeoutSeconds, accessToken, "", mobileCalls, out responseCode, out response))
                {
                    result = false;
					errorCode = ResponseCode2BackendErrorCode(responseCode);
                    ParseBackendErrorCode(errorCode, "", true);
                    Logger.LogErrorMessage("Backend service", string.Format("Failed to download call deltas with error code {0} ({1}).", errorCode, response));
                }
                else
                {
                    Logger.LogInfoMessage("Backend service", string.Format("Server response for call deltas download: {0}", response));

                    IResponseParser responseParser = DependencyService.Get<IResponseParser>();
                    responseParser.ResponseString = response;

					if (!responseParser.ContactSuccess)
					{
						result = false;
						int responseCodeValue = responseParser.ErrorCode;
						string responseMessageValue = responseParser.ErrorMessage;
						errorCode = ResponseCode2BackendErrorCode(responseCodeValue);
						ParseBackendErrorCode(errorCode, "", true);
                        // A backend failure returns a CallDeltaDto holding only WorkLogItems, with
                        // result false.
                        serverCalls = new CallDeltaDto { WorkLogsItems = responseParser.WorkLogItems };
                        Logger.LogErrorMessage("Backend service", string.Format("Failed to download call deltas with error code {0} ({1}).", errorCode, responseMessageValue));
					}
					else
					{
						result          = true;
						errorCode       = BackendErrorCode.OK;
						serverCalls     = responseParser.CallsDelta;
					}

                }
            
			return result;
        }
        #endregion

        #region Electronic Phone Call methods

        /// <summary>
        /// Sends nothing and always returns false while setting errorCode to OK. A caller must test
        /// the return value, not errorCode, to see that no call was recorded.
        /// </summary>
        public bool AddPhoneCall(string accessToken, string phoneNumber, string contactId, DateTime startTime, TimeSpan duration, out BackendErrorCode errorCode)
        {
            //We're no longer using this deprecated Public API
            errorCode = BackendErrorCode.OK;
            return false;
        }
        /// <summary>
        /// Like AddPhoneCall, this makes no request and returns false with errorCode OK, whatever
        /// callId is passed.
        /// </summary>
        public bool UpdatePhoneCall(string accessToken, int callId, string phoneNumber, string contactId, DateTime startTime, TimeSpan duration, out BackendErrorCode errorCode)
        {
            //We're no longer using this deprecated Public API
            errorCode = BackendErrorCode.OK;
            return false;
        }
        /// <summary>
        /// This makes no request and returns false with errorCode OK. The arguments are ignored.
        /// </summary>
        public bool DeletePhoneCall(string accessToken, int callId, string contactId, out BackendErrorCode errorCode)
        {
            //We're no longer using this deprecated Public API
            errorCode = BackendErrorCode.OK;
            return false;
        }
        #endregion
    }
}
