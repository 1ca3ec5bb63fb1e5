/*
 * Turns the stored response object into typed lists. Each of the three getters checks that a
 * response has been set. It then turns one node of the result into JSON text, streams it through
 * StringToStream, and deserializes every top-level JSON object it finds into one list item.
 * Nothing is cached, so every read parses the node again and returns a new list.
 */
using VelneNia.DataAccessLayer;
using VelneNia.DependencyInterfaces;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;

namespace Shared.DependencyServices
{
    public partial class ResponseParser : IResponseParser
    {
        /// <summary>
        /// Property holds the contacts from the async call
        /// </summary>
        public List<Contact> Contacts
        {
            get
            {
                // A response must be set before any of these getters is read; otherwise the read
                // throws instead of returning an empty list.
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }

                List<Contact> result = new List<Contact>();
                JsonSerializer serializer = new JsonSerializer();

                // Only the contacts node under "result" is read here, after being converted back
                // into JSON text.
                using (StreamReader sr = new StreamReader(StringToStream(_responseObject["result"].contacts.ToString())))
                {
                    using(JsonReader reader = new JsonTextReader(sr))
                    {
                        // Reading token by token lets the same loop handle an array of objects or
                        // a single object. An empty array produces no StartObject token, so the
                        // list comes back empty.
                        while (reader.Read())
                        {
                            // deserialize only when there's "{" character in the stream
                            if (reader.TokenType == JsonToken.StartObject)
                            {
                                // Deserialize reads to the end of the current object, so objects
                                // nested inside a contact never start a separate item. For
                                // example, [{"a":{}},{}] yields two contacts, not three.
                                Contact c = serializer.Deserialize<Contact>(reader);
                                result.Add(c);
                            }
                        }
                    }
                }

                return result;
            }
        }


            /// <summary>
            /// Property holds the contact images from the async call
            /// </summary>
            public List<ContactImage> ContactImages
        {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }
                List<ContactImage> result = new List<ContactImage>();
                JsonSerializer serializer = new JsonSerializer();

                // Unlike the other two getters, this one streams the whole "result" node. If that
                // node is itself an object, it becomes a single ContactImage.
                using (StreamReader sr = new StreamReader(StringToStream(_responseObject["result"].ToString())))
                {
                    using (JsonReader reader = new JsonTextReader(sr))
                    {
                        while (reader.Read())
                        {
                            // deserialize only when there's "{" character in the stream
                            if (reader.TokenType == JsonToken.StartObject)
                            {
                                ContactImage c = serializer.Deserialize<ContactImage>(reader);
                                result.Add(c);
                            }
                        }
                    }
                }

                return result;
            }
        }


        public List<TangoRelation> ContactRelations
        {
            get
            {

                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }

                List<TangoRelation> result = new List<TangoRelation>();
                JsonSerializer serializer = new JsonSerializer();                

                // Reads the contactrelations node under "result", using the same object-by-object
                // loop as Contacts.
                using (StreamReader sr = new StreamReader(StringToStream(_responseObject["result"].contactrelations.ToString())))
                {
                    using (JsonReader reader = new JsonTextReader(sr))
                    {
                        while (reader.Read())
                        {
                            // deserialize only when there's "{" character in the stream
                            if (reader.TokenType == JsonToken.StartObject)
                            {
                                TangoRelation c = serializer.Deserialize<TangoRelation>(reader);
                                result.Add(c);
                            }
                        }
                    }
                }
                // Each StartObject token met at the top level adds one relation, in the order it
                // appears in the JSON.
                return result;
            }
        }
    }
}
