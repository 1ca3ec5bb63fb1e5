/*
 * Declares HTTP GET, POST, PUT and DELETE calls, each with a timeout in seconds. Every overload
 * returns a bool and also passes back the HTTP status code and the response text through out
 * parameters.
 */
using System.Collections.Generic;

namespace VelneNia.DependencyInterfaces
{
    public interface IHttpClientWrapper
    {
        /// <summary>
        /// Headers come either as one string or as a name-to-value dictionary.
        /// </summary>
        bool MakeGetCall(string serverUrl, int timeoutSeconds, string headers, out int responseCode, out string responseString);

        bool MakeGetCall(string serverUrl, int timeoutSeconds, Dictionary<string,string> headers, out int responseCode, out string responseString);

        bool MakePostCall(string serverUrl, int timeoutSeconds, Dictionary<string,string> parameters, out int responseCode, out string responseString);

        /// <summary>
        /// Sends a raw body with the given content type, for example JSON text with a JSON content
        /// type.
        /// </summary>
        bool MakePostCall(string serverUrl,int timeoutSeconds,string contentType, string contentString,out int responseCode, out string responseString);

        bool MakePostCall(string serverUrl, int timeoutSeconds, string accessToken, string task, string contactObject, out int responseCode, out string responseString);

		bool MakePostCall(string serverUrl, int timeoutSeconds, Dictionary<string,string> parameters, string contactObject, out int responseCode, out string responseString);

		bool MakePutCall(string serverUrl, int timeoutSeconds, string accessToken, string contactId, string contactObject, out int responseCode, out string responseString);

		bool MakeDeleteCall(string serverUrl, int timeoutSeconds, string accessToken, string contactId, out int responseCode, out string responseString);
    }
}
