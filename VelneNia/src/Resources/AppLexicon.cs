/*
 * Turns caption ids into display text. GetCaption puts the device prefix, read once by the static
 * constructor, in front of an id, and GetString looks that up in the Lexicon resources.
 */
using System.Resources;
using VelneNia.DependencyInterfaces;
using Xamarin.Forms;

namespace VelneNia.Resources {
    public static class AppLexicon {
        private static string _prefix;

        static AppLexicon() {
            // get prefix
            _prefix = DependencyService.Get<IDeviceInfo>().ApplicationResourcePrefix;
        }

        public static string GetString(string stringId) {
            string outString = null;
            outString = Lexicon.ResourceManager.GetString(stringId);

            // A missing entry returns the requested key itself rather than null, so an absent
            // translation appears as its prefixed key.
            if (outString == null) {
                outString = stringId;
            }

            return outString;
        }

        public static string GetCaption(string captionId) {
            return AppLexicon.GetString(string.Format("{0}{1}", _prefix, captionId));
        }
    }
}
