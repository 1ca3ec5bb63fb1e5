/*
 * Declares a parser for backend responses: the text goes in through ResponseString, and everything
 * else is read back out as status, error details, a next sequence, session parameters, work logs,
 * entity lists and per-entity delta objects.
 */
using System.Collections.Generic;
using VelneNia.DataAccessLayer;
using VelneNia.Services;

namespace VelneNia.DependencyInterfaces
{
    public interface IResponseParser
    {
        /// <summary>
        /// The only writable member; every other member is a read-only result.
        /// </summary>
        string ResponseString { set; }

        bool Success { get; }

        int ErrorCode { get; }

        string ErrorMessage { get; }

        string NextTaskSequence { get; }

        List<WorkLog> WorkLogItems { get; }

        BackendLoginSessionParameters SessionParameters { get; }

        #region Contact

        bool ContactSuccess { get; }

        List<Contact> Contacts { get; }

        List<Matter> Matters { get; }

        List<TangoRelation> MatterRelations { get; }

		List<ContactImage> ContactImages { get; }

        List<TangoRelation> ContactRelations { get; }

        List<Employee> Employees { get; }

        List<Calendar> Calendars { get; }

        List<TimeCard> TimeCards { get; }

        List<ExternalTypes> ExternalTypes { get; }

        List<WorkCode> WorkCodes { get; }

        List<Project> Projects { get; }

        List<ToDos> ToDos { get; }

        List<Note> Notes { get; }

        List<Call> Calls { get; }

		List<TangoRelation> EmployeeRelations { get; }

        List<TangoRelation> EntityRelations { get; }

        /// <summary>
        /// Each delta property has the same type as the out value of the matching delta download in
        /// IBackendService.
        /// </summary>
        ContactDeltaDto ContactDeltas { get; }

        MatterDeltaDto MatterDeltas { get; }

		ContactImageDeltaDto ContactImageDeltas { get; }

        CalendarDeltaDto CalendarsDelta { get; }

        EmployeeDeltaDto EmployeesDelta { get; }

        TimeCardDeltaDto TimeCardsDelta { get; }

        WorkcodeDeltaDto WorkCodesDelta { get; }

        ExternalTypesDeltaDto ExternalTypesDelta { get; }

        ProjectsDeltaDto ProjectDelta { get; }

        ToDosDeltaDto ToDosDelta { get; }

        NoteDeltaDto NotesDelta { get; }

        CallDeltaDto CallsDelta { get; }
        #endregion
    }
}
