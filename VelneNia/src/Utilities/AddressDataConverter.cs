/*
 * Turns a JSON object into a list of Address values, so the property receives a list whether the
 * payload wraps several addresses in a results array or sends one address object; writing hands
 * the value straight back to the serializer.
 */
using System;
using System.Collections.Generic;
using static VelneNia.DataAccessLayer.Contact;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelneNia.Utilities
{
    class AddressDataConverter : JsonConverter
    {
        #region Public instance methods

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof (string);
        }
        #endregion
        #region ReadJson

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);

            if (token.Type == JTokenType.Object)
            {
                // An object with a results array yields all its entries, and one without results
                // is read as a single address in a one-item list; a results member of another
                // kind, or a non-object token, falls through to null.
                var value = token["results"];
                if (value != null && value.Type == JTokenType.Array)
                {
                    return value.ToObject<List<Address>>(serializer);
                }
                if (value == null)
                {
                    return new List <Address>() { token.ToObject<Address>(serializer) };
                }
            }
            return null;
        }
        #endregion

        #region WriteJson
        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            serializer.Serialize(writer, value);
        }
        #endregion
    }
}
