/*
 * Turns the stored parsed response into typed lists of matters, matter relations and employees.
 * Each getter first checks that the response object is set. The matter and relation getters
 * convert one member of "result" back to JSON text and stream-read it, building one item per
 * object found. The employee getter instead deserializes the whole "result" value as a list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VelneNia.DataAccessLayer;
using VelneNia.DependencyInterfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shared.DependencyServices
{
    public partial class ResponseParser : IResponseParser
    {
        public List<Matter> Matters
        {
            get
            {
                // The response must be set before any of these properties is read; the same check
                // guards all three getters.
                if (_responseObject == null)
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");

                List<Matter> matters = new List<Matter>();

                var serializer = new JsonSerializer();
                // The Matters member is written back out as JSON text and wrapped in a stream, so
                // it can be read token by token.
                using (var sr = new StreamReader((Stream)StringToStream(_responseObject["result"].Matters.ToString())))
                using (var reader = new JsonTextReader(sr))
                {
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonToken.StartObject)
                        {
                            // Deserializing at a StartObject token consumes the whole object,
                            // nested members included, so a JSON array of three objects gives
                            // three matters.
                            Matter matter = serializer.Deserialize<Matter>(reader);
                            matters.Add(matter);
                        }
                    }
                }
                return matters;
            }
        }

        public List<TangoRelation> MatterRelations
        {
            get
            {
                if (_responseObject == null)
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");

                List<TangoRelation> relations = new List<TangoRelation>();

                var serializer = new JsonSerializer();
                using (var sr = new StreamReader((Stream)StringToStream(_responseObject["result"].MatterRelations.ToString())))
                using (var reader = new JsonTextReader(sr))
                {
                    while (reader.Read())
                    {
                        if (reader.TokenType == JsonToken.StartObject)
                        {
                            // Same token loop as Matters: each object reached outside an already
                            // deserialized one becomes one relation.
                            TangoRelation relation = serializer.Deserialize<TangoRelation>(reader);
                            relations.Add(relation);
                        }
                    }
                }
                return relations;
            }
        }

        public List<Employee> Employees
        {
            get
            {
                if (_responseObject == null)
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");

                List<Employee> employees = new List<Employee>();

                string jsonStr = _responseObject["result"].ToString();
                // "result" itself must be a JSON array here; a JSON null yields a null list rather
                // than an empty one.
                var employeeList = Newtonsoft.Json.JsonConvert.DeserializeObject<List<Employee>>(jsonStr);

                return employeeList;
            }
        }

    }
}
