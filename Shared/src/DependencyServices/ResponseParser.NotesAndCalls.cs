/*
 * Turns the shared _responseObject into note and call data, and it must be set before any property
 * is read or an InvalidOperationException is thrown. The list properties read only the Notes or
 * Calls member of the "result" entry. The delta properties map the whole "result" entry. Each read
 * deserializes again, so each access returns a new object.
 */
using System.Text;
using System.IO;
using Newtonsoft.Json;
using VelneNia.DependencyInterfaces;
using VelneNia.DataAccessLayer;
using System.Collections.Generic;


namespace Shared.DependencyServices {
    public partial class ResponseParser : IResponseParser {

        public List<Note> Notes {
            get {
                if (_responseObject == null) {
                    throw new System.InvalidOperationException("Cannot return response property. Response string not set.");
                }

                return JsonConvert.DeserializeObject<List<Note>>(_responseObject["result"].Notes.ToString());
            }
        }

        public NoteDeltaDto NotesDelta {
            get {
                if (_responseObject == null) {
                    throw new System.InvalidOperationException("Cannot return response property. Response string not set.");
                }

                // Unlike Notes, the whole result entry is mapped here, so the delta fields must
                // sit directly inside it.
                return JsonConvert.DeserializeObject<NoteDeltaDto>(_responseObject["result"].ToString());
            }
        }

        public List<Call> Calls {
            get {
                if (_responseObject == null) {
                    throw new System.InvalidOperationException("Cannot return response property. Response string not set.");
                }

                return JsonConvert.DeserializeObject<List<Call>>(_responseObject["result"].Calls.ToString());
            }
        }

        public CallDeltaDto CallsDelta {
            get {
                if (_responseObject == null) {
                    throw new System.InvalidOperationException("Cannot return response property. Response string not set.");
                }

                return JsonConvert.DeserializeObject<CallDeltaDto>(_responseObject["result"].ToString());
            }
        }

        /// <summary>
        /// The MemoryStream starts at position zero over the UTF-8 bytes, and a null src makes
        /// GetBytes throw.
        /// </summary>
        public static Stream StringToStream(string src) {
            byte[] byteArray = Encoding.UTF8.GetBytes(src);
            return new MemoryStream(byteArray);
        }
    }
}
