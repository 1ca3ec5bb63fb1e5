/*
 * Exposes typed lists read from the parsed response held in _responseObject, which this part of
 * the class shares with its other parts. Each property throws InvalidOperationException until that
 * object is set, then turns a node under "result" back into JSON text and deserializes it with
 * Json.NET.
 */
using VelneNia.DataAccessLayer;
using VelneNia.DependencyInterfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;

namespace Shared.DependencyServices
{
    public partial class ResponseParser : IResponseParser
    {
        public List<Calendar> Calendars {
            get
            {
                // Reading a property before the response string is set fails here with a clear
                // message.
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }

                var list = new List<Calendar>();
                // The Calendars member of the result node becomes the list of Calendar.
                return JsonConvert.DeserializeObject<List<Calendar>>((string)((_responseObject)["result"]).Calendars.ToString());
            }
        }

        public List<TimeCard> TimeCards {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }

                var list = new List<TimeCard>();
                // Time cards come from the TimeEntries member, not a member named TimeCards.
                return JsonConvert.DeserializeObject<List<TimeCard>>((string)((_responseObject)["result"]).TimeEntries.ToString());
            }
        }
        public List<WorkCode> WorkCodes {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }

                var list = new List<WorkCode>();
                // The whole result node is read as the list, so the response must carry an array
                // directly under result.
                return JsonConvert.DeserializeObject<List<WorkCode>>((string)((_responseObject)["result"]).ToString());
            }
        }

        public List<ExternalTypes> ExternalTypes {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }

                var list = new List<ExternalTypes>();
                // As with WorkCodes, the result node itself must be the array.
                return JsonConvert.DeserializeObject<List<ExternalTypes>>((string)((_responseObject)["result"]).ToString());
            }
        }
    }
}
