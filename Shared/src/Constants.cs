/*
 * Holds distinct integer request codes for permission and media-capture requests, kept in one
 * place so callers share the same values.
 */
namespace Shared
{
    class Constants
    {
        #region Permission Constants
        public static int REQUEST_CALL_PERMISSION = 1;
        public static int REQUEST_EMAIL_PERMISSION = 2;
        public static int REQUEST_SMS_PERMISSION = 3;
        public static int REQUEST_PLACEHOLDER_PERMISSION = 10000;
        #endregion

        public static int REQUEST_MEDIA_CAPTURE = 4;
    }
}
