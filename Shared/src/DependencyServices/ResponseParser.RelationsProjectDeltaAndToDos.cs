using VelneNia.DataAccessLayer;
using VelneNia.DependencyInterfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace Shared.DependencyServices
{
    public partial class ResponseParser:IResponseParser
    {
        public List<TangoRelation> EntityRelations
        {
            get
            {
                // A null _responseObject means no response was loaded, so the getter throws rather
                // than returning null or an empty list.
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }
                else
                {
                    // ToString gives the Relations member's JSON text, which Json.NET maps to a
                    // list of TangoRelation.
                    return JsonConvert.DeserializeObject<List<TangoRelation>>(_responseObject["result"].Relations.ToString());
                }
            }
        }

        public ProjectsDeltaDto ProjectDelta
        {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }
                else
                {
                    // The whole result node, not a member of it, maps onto ProjectsDeltaDto.
                    return JsonConvert.DeserializeObject<ProjectsDeltaDto>(_responseObject["result"].ToString());
                }
            }
        }

        public List<ToDos> ToDos
        {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }
                else
                {
                    return JsonConvert.DeserializeObject<List<ToDos>>(_responseObject["result"].ToDos.ToString());
                }
            }
        }

        public ToDosDeltaDto ToDosDelta
        {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }
                else
                {
                    // Same source node as ProjectDelta; only the target type differs.
                    return JsonConvert.DeserializeObject<ToDosDeltaDto>(_responseObject["result"].ToString());
                }
            }
        }
    }
}
