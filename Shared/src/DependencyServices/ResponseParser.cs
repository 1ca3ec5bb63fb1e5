/*
 * Turns a JSON response string into typed values and is registered as a Xamarin.Forms dependency
 * service. Setting ResponseString parses the text and keeps the result. Each getter then reads one
 * field: success at the top level, and error_code, error_message or NextTaskSequence inside
 * result. Set ResponseString first, because every getter throws InvalidOperationException until it
 * has been set.
 */
using System;
using VelneNia.DependencyInterfaces;
using Newtonsoft.Json.Linq;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.DependencyServices.ResponseParser))]

namespace Shared.DependencyServices
{
    public partial class ResponseParser : IResponseParser
    {
        /// <summary>
        /// Typed dynamic so the keys are looked up at run time, which means a missing key fails
        /// only when a getter reads it.
        /// </summary>
        private dynamic _responseObject;

        public string ResponseString
        {
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException(nameof(ResponseString));
                }

                // If the text is not valid JSON, Parse throws and the previously parsed object is
                // kept.
                _responseObject = JObject.Parse(value);
            }
        }
        public bool Success
        {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException
                    ("Cannot return response property. Response string not set.");
                }

                // The JSON value must be a real boolean, because a string such as "true" fails
                // this cast.
                return (bool)_responseObject["success"].Value;
            }
        }
        /// <summary>
        /// Uses Convert.ToInt32 because Json.NET stores integers as Int64, so a direct cast to int
        /// would fail.
        /// </summary>
        public int ErrorCode
        {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException
                    ("Cannot return response property. Response string not set.");
                }

                // result: { error_code: int value }
                return Convert.ToInt32(_responseObject["result"]["error_code"].Value);
            }
        }
        public string ErrorMessage
        {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException
                    ("Cannot return response property. Response string not set.");
                }

                // result: { error_message: value }
                return _responseObject["result"]["error_message"].Value;
            }
        }
        public string NextTaskSequence
        {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException
                    ("Cannot return response property. Response string not set.");
                }

                // Dynamic member access reads the property named exactly NextTaskSequence, with no
                // conversion to snake case.
                var sequence = _responseObject["result"].NextTaskSequence;
                return sequence.ToString();
            }
        }
    }
}
