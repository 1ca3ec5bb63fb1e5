/*
 * Adds contact and matter lists to BaseEntity, each kept as JSON text in a backing property that
 * SQLite stores as a column and Newtonsoft.Json skips, while the typed list is ignored by SQLite
 * and converted on every access.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

using VelneNia.Utilities;

namespace VelneNia.DataAccessLayer
{
    public class RelationEntity : BaseEntity
    {
        [JsonIgnore()]
        public string _contacts { get; set; }

        [Ignore]
        public List<Contact> Contacts
        {
            // Each read deserializes a new list, so edits to it are lost unless the list is
            // assigned back; a null assignment stores "null", which reads back as null.
            get
            {
                if(_contacts == null)
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<List<Contact>>(_contacts);
            }

            set
            {
                _contacts = JsonConvert.SerializeObject(value);
            }
        }

        [JsonIgnore()]
        public string _matters { get; set; }

        [Ignore]
        public List<Matter> Matters
        {
            get
            {
                if(_matters == null)
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<List<Matter>>(_matters);
            }

            set
            {
                _matters = JsonConvert.SerializeObject(value);
            }
        }
    }
}
