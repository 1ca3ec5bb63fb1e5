/*
 * Declares the backend calls: login and logout, downloads for each synced entity kind, and
 * phone-call add, update and delete. Each call returns a bool and reports an error code through an
 * out parameter. Full downloads of the larger kinds are paged by passing currentSequence and
 * getting nextSequence back, while delta downloads take a waterMark and, for several kinds, a
 * mobile-side string. Results come back as entity lists with TangoRelation rows or as the
 * per-entity delta DTOs, and the enums at the end hold error codes and remote operation names.
 */
using System;
using System.Collections.Generic;

using Xamarin.Forms;
using Newtonsoft.Json.Serialization;
using Newtonsoft.Json;

using VelneNia.DataAccessLayer;
using VelneNia.DependencyInterfaces;
using VelneNia.Utilities;

namespace VelneNia.Services
{
    internal interface IBackendService
    {
        /// <summary>
        /// Hands back session parameters, firm settings, a UserLoginErrorCode and message text;
        /// every other call takes an accessToken instead of credentials.
        /// </summary>
        bool LoginUser(string accountnumber, string username, string password, out BackendLoginSessionParameters sessionParameters, 
                       out FirmSettings firmSettings, out UserLoginErrorCode errorCode, out string errorMessage);

        /// <summary>
        /// Logout reports its own UserLogoutErrorCode rather than BackendErrorCode.
        /// </summary>
        bool LogoutUser(string accessToken, out UserLogoutErrorCode errorCode);

        bool DownloadExternalTypesList(string accessToken, out List<ExternalTypes> externaltypes, out BackendErrorCode errorCode);

        bool DownloadExternalTypesDelta(string accessToken, string waterMark, out ExternalTypesDeltaDto externaltypes, out BackendErrorCode errorCode);

        bool DownloadWorkcodesList(string accessToken, out List<WorkCode> workcodes, out BackendErrorCode errorCode);

        bool DownloadWorkCodesDelta(string accessToken, string waterMark, out WorkcodeDeltaDto serverworkcodes, out BackendErrorCode errorCode);

        /// <summary>
        /// Takes currentSequence and returns nextSequence, the paging pattern shared with matters,
        /// calendars, time cards, to-dos, notes and calls; employees, projects, images, work codes
        /// and external types have no sequence and come in one call.
        /// </summary>
        bool DownloadContactsList(string accessToken, string currentSequence, out List<Contact> serverContacts,
                                  out List<TangoRelation> serverContactRelations, out string nextSequence, out BackendErrorCode errorCode);

        /// <summary>
        /// Delta downloads take a waterMark and, for contacts, images, matters, calendars, time
        /// cards, to-dos, notes and calls, a mobile-side string; employees, projects, work codes
        /// and external types take only the waterMark.
        /// </summary>
        bool DownloadContactsDelta(string accessToken, string waterMark, string mobileContacts, out ContactDeltaDto serverContacts, out BackendErrorCode errorCode);

        bool DownloadContactImagesList(string accessToken, out List<ContactImage> contactImages, out BackendErrorCode errorCode);

        bool DownloadContactImagesDelta(string accessToken, string waterMark, string mobileContactImages, out ContactImageDeltaDto serverContactImages, out BackendErrorCode errorCode);

        bool DownloadMattersList(string accessToken, string currentSequence, out List<Matter> matters,
                                 out List<TangoRelation> matterRelatons, out string nextSequence, out BackendErrorCode errorCode);

        bool DownloadMattersDelta(string accessToken, string waterMark, string mobileMatters, out MatterDeltaDto serverMatters, out BackendErrorCode errorCode);

        bool DownloadCalendarsList(string accessToken, string currentSequence, out List<Calendar> calendars, out List<TangoRelation> calendarsRelation,
                                          out string nextSequence, out BackendErrorCode errorCode);
        /// <summary>
        /// The only delta call with an extra fetchNewData string, passed before mobileCalendars.
        /// </summary>
        bool DownloadCalendarsDelta(string accessToken, string waterMark, string fetchNewData, string mobileCalendars, out CalendarDeltaDto serverCalendars, out BackendErrorCode errorCode);
        bool DownloadEmployeesList(string accessToken, out List<Employee> serverEmployees, out List<TangoRelation> serverEmployeeRelations, out BackendErrorCode errorCode);

        bool DownloadEmployeesDelta(string accessToken, string waterMark, out EmployeeDeltaDto serverEmployees, out BackendErrorCode errorCode);

        bool DownloadTimeCardsList(string accessToken, string currentSequence, out List<TimeCard> timecards, out List<TangoRelation> timecardRelatons,
                                   out string nextSequence, out BackendErrorCode errorCode);

        bool DownloadTimeCardsDelta(string accessToken, string waterMark, string mobileTimeCards, out TimeCardDeltaDto serverTimeCards, out BackendErrorCode errorCode);

        bool DownloadProjectList(string accessToken, out List<Project> projects, out List<TangoRelation> projectsRelation, out BackendErrorCode errorCode);

        bool DownloadProjectsDelta(string accessToken, string waterMark, out ProjectsDeltaDto serverProjects, out BackendErrorCode errorCode);

        bool DownloadToDosList(string accessToken, string currentSequence, out List<ToDos> todos, out List<TangoRelation> todosRelation,
                               out string nextSequence, out BackendErrorCode errorCode);
        bool DownloadToDosDelta(string accessToken, string waterMark, string mobileToDos, out ToDosDeltaDto serverToDos, out BackendErrorCode errorCode);
        bool DownloadNotesList(string accessToken, string currentSequence, out List<Note> notes, out List<TangoRelation> notesRelation,
                               out string nextSequence, out BackendErrorCode errorCode);

        bool DownloadNotesDelta(string accessToken, string waterMark, string mobileNotes, out NoteDeltaDto serverNotes, out BackendErrorCode errorCode);

        bool DownloadCallsList(string accessToken, string currentSequence, out List<Call> calls, out List<TangoRelation> callsRelation,
                               out string nextSequence, out BackendErrorCode errorCode);

        bool DownloadCallsDelta(string accessToken, string waterMark, string mobileCalls, out CallDeltaDto serverCalls, out BackendErrorCode errorCode);
        /// <summary>
        /// Phone calls are written one at a time: add takes no call id, while update and delete
        /// name the call by its integer id; all three carry the contact id, and add and update take
        /// a start time and a TimeSpan duration, such as TimeSpan.FromSeconds(90) for a 90-second
        /// call.
        /// </summary>
        bool AddPhoneCall(string accessToken, string phoneNumber, string contactId, DateTime startTime, TimeSpan duration, out BackendErrorCode errorCode);

        bool UpdatePhoneCall(string accessToken, int callId, string phoneNumber, string contactId, DateTime startTime, TimeSpan duration, out BackendErrorCode errorCode);

        bool DeletePhoneCall(string accessToken, int callId, string contactId, out BackendErrorCode errorCode);
    }

    /// <summary>
    /// None is 0 and OK is 1, so a value that was never set reads as None rather than OK.
    /// </summary>
    public enum BackendErrorCode
    {
        None,
        OK,
        FailedWithInvalidAccessToken,
        FailedWithExpiredBackendSession,
        FailedWithUnableToConnect,
        FailedWithUnableToConnectToLegacyServer,
        FailedWithUnableToRetrieveRecord,
        Unknown,
        Error,
        ErrorWithInformation,
        AccessDeined,
        FailedWithRecordDoNotExist,
        ResponseWithEmpty,
        RemovedByConflictResolution,
        ResourceNotFound,
        BackendNotProcess,
        FailedWithInvalidMobileUser,
        Timeout
    }

    /// <summary>
    /// Names remote operations from None (0) to PromptErrorandWipe (6); the delta DTOs carry their
    /// RemoteOperation field as a string array, not as this enum.
    /// </summary>
    public enum RemoteOperation
    {
        None,
        Wipe,
        RedownloadData,
        ReportUser,
        ForceLogout,
        PromptWarning,
        PromptErrorandWipe
    }
}   
