/*
 * Declares shared enumerations for entity kinds, operations, sync states, call directions,
 * completion filters and external lookup-type categories.
 */
namespace VelneNia.DataAccessLayer
{
	/// <summary>
	/// Members count up from UnKnown = 0, so Calendar is 1 and Users is 13; Relations and All are
	/// pinned at 99 and 100, so a member added after Users takes 14 without moving them.
	/// </summary>
	public enum EntityTypes
    {
		UnKnown = 0,
		Calendar,
		Task,
		Note,
		Call,
		Project,
		TimeDocket,
		Document,
		Contact,
		TimeCard,
		ToDos,
        ContactImage,
        Matter,
        Users,
        Relations = 99,
        All = 100
	}

    public enum OperationActions
    {
        Read,
        Add,
        Update,
        Delete,
		Clone
    }

    public enum ErrorType
    {
        None,
        FailedToUpload,
        NotSynced,
        Synced,
		NewToUpload,
		NewFromServer
    }

    public enum CommunicationDirection
    {
        Unknown,
        Inbound,
        Outbound,
        ConferenceCall,
        Webinar
    }

    public enum ActivityCompletionTypes
    {
        /// <summary>
        /// Member names are lowercase, so their string forms are "all", "incomplete" and
        /// "complete".
        /// </summary>
        all,
        incomplete,
        complete
    }

    /// <summary>
    /// Numbered from ContactTypes = 0 through CommunicationTypes = 23; inserting a member shifts
    /// every later value.
    /// </summary>
    public enum ExternalEntityTypes 
    {
        ContactTypes = 0,
        EventTypes,
        LocationTypes,
        ProjectTypes,
        ContactTitleTypes,
        CountryTypes,
        CodeTypeCaseCode,
        CodeTypeAttachType,
        CodeTypeWhat,
        CodeTypeWhere,
        ActivityCode,
        LawCourt,
        Status,
        Priority,
        TaskCode,
        TimeTicketTypes,
        PhoneTypes,
        NoteTypes,
        FileTypes,
        Prefix,
        Suffix,
        UTBMSActivity,
        Direction,
        CommunicationTypes
    }
}
