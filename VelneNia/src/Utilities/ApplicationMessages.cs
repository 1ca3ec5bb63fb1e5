/*
 * Holds string identifiers for application-wide messages: lifecycle events, busy and sync status,
 * phone and email launches and an invalid backend session.
 */
namespace VelneNia.Utilities
{
	public static class ApplicationMessages
	{
        /// <summary>
        /// Each constant whose name ends in _ID has that name without _ID as its value, for example
        /// APPLICATION_IS_BUSY_MESSAGE_ID is "APPLICATION_IS_BUSY_MESSAGE"; the others equal their
        /// names, and two constants sharing a value could not be told apart.
        /// </summary>
        public const string APPLICATION_INITIAL_SYNCHRONIZATION_STATUS_MESSAGE_ID = "APPLICATION_INITIAL_SYNCHRONIZATION_STATUS_MESSAGE";
        public const string APPLICATION_IS_BUSY_MESSAGE_ID = "APPLICATION_IS_BUSY_MESSAGE";
        public const string APPLICATION_MENU_PRESENTED_STATUS_MESSAGE_ID = "APPLICATION_MENU_PRESENTED_STATUS_MESSAGE";
        public const string APPLICATION_ON_RESUME_MESSAGE_ID = "APPLICATION_ON_RESUME_MESSAGE";
        public const string APPLICATION_ON_SLEEP_MESSAGE_ID = "APPLICATION_ON_SLEEP_MESSAGE";
        public const string APPLICATION_ON_START_MESSAGE_ID = "APPLICATION_ON_START_MESSAGE";
        public const string BROADCAST_ON_PHONECALL = "BROADCAST_ON_PHONECALL";
		public const string LAUNCHED_PHONECALL = "LAUNCHED_PHONECALL";
		public const string LAUNCHED_EMAIL = "LAUNCHED_EMAIL";
        public const string BACKEND_SERVICE_INVALID_SESSION_MESSAGE_ID = "BACKEND_SERVICE_INVALID_SESSION_MESSAGE";
        public const string DATA_SYNCHRONIZER_STATUS_MESSAGE_ID = "DATA_SYNCHRONIZER_STATUS_MESSAGE";
	}
}
