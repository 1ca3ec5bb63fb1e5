/*
 * Extends RelationEntity with project, time-docket and phone-number lists plus billing and coding
 * fields. Each list is kept as JSON text in a public backing property that SQLite maps to a column
 * while Newtonsoft.Json skips it; the typed list property does the reverse, ignored by SQLite and
 * converted on every get and set.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using SQLite.Net.Attributes;

using VelneNia.Utilities;

namespace VelneNia.DataAccessLayer
{
    public class DocketableEntity : RelationEntity
    {
        [JsonIgnore()]
        public string _projects { get; set; }

        [Ignore]
        public List<Project> Projects
        {
            // Deserializes afresh on each read, so changing the returned list does not change
            // _projects; assign the list back to store edits. Setting null stores the text "null",
            // which reads back as null.
            get
            {
                if(_projects == null)
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<List<Project>>(_projects);
            }

            set
            {
                _projects = JsonConvert.SerializeObject(value);
            }
        }

        [JsonIgnore()]
        public string _timeDockets { get; set; }

        [Ignore]
        public List<TimeCard> TimeDockets
        {
            get
            {
                if(_timeDockets == null)
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<List<TimeCard>>(_timeDockets);
            }

            set
            {
                _timeDockets = JsonConvert.SerializeObject(value);
            }
        }

        [JsonIgnore()]
        public string _phonenumbers { get; set; }

        [Ignore]
        public List<Contact.PhoneNumber> PhoneNumbers
        {
            get
            {
                if(_phonenumbers == null)
                {
                    return null;
                }

                return JsonConvert.DeserializeObject<List<Contact.PhoneNumber>>(_phonenumbers);
            }

            set
            {
                _phonenumbers = JsonConvert.SerializeObject(value);
            }
        }

        public string ActivityCode { get; set; }

        public string TaskCode { get; set; }

        public Boolean AddToActivity { get; set; }

        public Boolean IsCompleted { get; set; }

        public Boolean IsBilled { get; set; }

        public string CustomField { get; set; }
    }
}
