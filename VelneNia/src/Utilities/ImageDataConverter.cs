/*
 * Reads a JSON string of image data, stores it as a file through the platform IFileUtility service
 * and puts the new file name in the property instead of the data.
 */
using System;
using VelneNia.DependencyInterfaces;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;

namespace VelneNia.Utilities
{
    class ImageDataConverter : JsonConverter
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

            if (token.Type == JTokenType.String)
            {
                string stringValue = token.ToString();
                // An empty string, like any non-string token, skips the save and gives null.
                if (stringValue != null && stringValue != "")
                {
                    try
                    {
                        // Each stored image gets a fresh GUID name with a .png suffix, so each
                        // read writes under a new name rather than an earlier one.
                        var strId = Guid.NewGuid().ToString() + ".png";
                        var fileUtility = DependencyService.Get<IFileUtility>();
                        fileUtility.SaveImage(strId, stringValue);
                        return strId;
                    }
                    catch (FormatException)
                    {
                        // A FormatException raised during the save gives null; any other exception
                        // leaves ReadJson.
                        return null;
                    }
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
