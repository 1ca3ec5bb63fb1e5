using System.Collections.Generic;

namespace VelneNia.Utilities
{
    /// <summary>
    /// Backend Error Handler Class
    /// </summary>
    public class BackendErrorHandler
    {
        /// <summary>
        /// Error title
        /// </summary>
        public string ErrorTitle { get; set; }
        /// <summary>
        /// Error message
        /// </summary>
        public string ErrorMessage { get; set; }
        /// <summary>
        /// Error buttons
        /// </summary>
        public List<ErrorButton> ErrorButtons { get; set; }

        /// <summary>
        /// Error timestamp.
        /// </summary>
        public string ErrorTimestamp { get; set; }

        /// <summary>
        /// Error display.
        /// </summary>
        public bool ErrorDisplay { get; set; }
    }

    /// <summary>
    /// Error buttons.
    /// </summary>
    public class ErrorButton
    {
        /// <summary>
        /// Text of the button
        /// </summary>
        public string Text { get; set; }
        /// <summary>
        /// action of the button
        /// </summary>
        public ButtonAction Action { get; set; }
    }
}
