/*
 * Turns the parsed service response into typed delta objects for external types, work codes,
 * contacts, matters and contact images. All five properties read the shared _responseObject field
 * of this partial class, so it must be set before any of them is read. Each one takes the "result"
 * member of that object as JSON text and deserializes it into its own DTO type.
 */
using System;
using System.Net.Http;
using VelneNia.DataAccessLayer;
using VelneNia.DependencyInterfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Shared.DependencyServices;

namespace Shared.DependencyServices
{
    public partial class ResponseParser : IResponseParser
    {
        /// <summary>
        /// Delta of external types, read from the "result" member of the response.
        /// </summary>
        public ExternalTypesDeltaDto ExternalTypesDelta
        {
            get
            {
                // With no response stored there is nothing to read, so the getter throws instead
                // of returning null.
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }
                else
                {
                    var json = new ExternalTypesDeltaDto();
                    // The result is deserialized again on every read, so two reads give two
                    // separate objects, and changes to one do not show in the next read.
                    return JsonConvert.DeserializeObject<ExternalTypesDeltaDto>(_responseObject["result"].ToString());
                }
            }
        }

        /// <summary>
        /// Work code delta, built the same way from the "result" member.
        /// </summary>
        public WorkcodeDeltaDto WorkCodesDelta
        {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }
                else
                {
                    var json = new WorkcodeDeltaDto();
                    return JsonConvert.DeserializeObject<WorkcodeDeltaDto>(_responseObject["result"].ToString());
                }
            }
        }

        /// <summary>
        /// Contact delta, read from the same "result" member as the other properties.
        /// </summary>
        public ContactDeltaDto ContactDeltas
        {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }
                else
                {
                    var json = new ContactDeltaDto();
                    return JsonConvert.DeserializeObject<ContactDeltaDto>(_responseObject["result"].ToString());
                }
            }
        }

        /// <summary>
        /// Matter delta, deserialized from "result" like the others.
        /// </summary>
        public MatterDeltaDto MatterDeltas
        {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }
                else
                {
                    var json = new MatterDeltaDto();
                    return JsonConvert.DeserializeObject<MatterDeltaDto>(_responseObject["result"].ToString());
                }
            }
        }

        /// <summary>
        /// Contact image delta, again from "result"; its getter throws InvalidOperationException
        /// when no response is set.
        /// </summary>
        public ContactImageDeltaDto ContactImageDeltas
        {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }
                else
                {
                    var json = new ContactImageDeltaDto();
                    return JsonConvert.DeserializeObject<ContactImageDeltaDto>(_responseObject["result"].ToString());
                }
            }
        }
    }
}
