/*
 * Reads a single JSON string into a one-item list of strings, so a list property can be filled
 * when the payload sends one address as plain text.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace VelneNia.Utilities
{
    class EmailDataConverter : JsonConverter
    {
        #region Public instance methods

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(string);
        }
        #endregion
        #region ReadJson

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue,
            JsonSerializer serializer)
        {
            JToken token = JToken.Load(reader);

            // Any token other than a string, including an array or a JSON null, yields null rather
            // than a list.
            if (token.Type == JTokenType.String)
            {
                if (token != null)
                {
                    return new List<string> {token.ToObject<string>(serializer)};
                }
                return new List<string>();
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
