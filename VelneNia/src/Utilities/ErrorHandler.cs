namespace VelneNia.Utilities
{
    /// <summary>
    /// Class that manages the error handing for the application.
    /// </summary>
    public class ErrorHandler
    {
        /// <summary>
        /// Error entity where the error is produced.
        /// </summary>
        public ErrorEntity ErrorEntity { get; set; }

        /// <summary>
        /// Error code.
        /// </summary>
        public ErrorCode ErrorCode { get; set; }

        /// <summary>
        /// Additional error description.
        /// </summary>
        public string ErrorInfo { get; set; }

        /// <summary>
        /// Error message.
        /// </summary>
        public string ErrorMessage { get; set; }
    }
}
