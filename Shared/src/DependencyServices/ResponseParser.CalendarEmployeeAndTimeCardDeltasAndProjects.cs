/*
 * Exposes typed views of a parsed server response held in _responseObject, which must be set
 * before any property here is read. Each getter fails fast with InvalidOperationException when
 * that object is null. Otherwise it turns the relevant node back into a JSON string and
 * deserializes it with Json.NET into a delta DTO, a project list or a relation list. Nothing is
 * cached, so every read deserializes again and returns a new object.
 */
using System;
using System.Collections.Generic;
using VelneNia.DependencyInterfaces;
using Newtonsoft.Json;
using VelneNia.DataAccessLayer;

namespace Shared.DependencyServices
{
    public partial class ResponseParser : IResponseParser
    {

        /// <summary>
        /// The calendar, employee and time-card deltas all read the same "result" node, so the
        /// property a caller picks decides which shape that payload is interpreted as.
        /// </summary>
        public CalendarDeltaDto CalendarsDelta
        {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }
                else
                {
                    //Getting Calendar List 
                    string calendarResponseString = _responseObject["result"].ToString();
                    // Turning the node into a string first lets Json.NET bind it to the DTO type.
                    return JsonConvert.DeserializeObject<CalendarDeltaDto>(calendarResponseString);
                }
            }
        }
        public EmployeeDeltaDto EmployeesDelta
        {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }
                else
                {
                    string employeeResponseString = _responseObject["result"].ToString();
                    var employeeDeltaDTO = JsonConvert.DeserializeObject<EmployeeDeltaDto>(employeeResponseString);
                    return employeeDeltaDTO;
                }
            }
        }
        public TimeCardDeltaDto TimeCardsDelta
        {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }
                else
                {
                    string timeCardResponseString = _responseObject["result"].ToString();
                    return JsonConvert.DeserializeObject<TimeCardDeltaDto>(timeCardResponseString);
                }
            }
        }

        public List<Project> Projects
        {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }
                else
                {
                    // Unlike the delta properties, only the Projects member inside "result" is
                    // deserialized, as a list.
                    string responseString = _responseObject["result"].Projects.ToString();
                    return JsonConvert.DeserializeObject<List<Project>>(responseString);
                }
            }

        }
        public List<TangoRelation> EmployeeRelations
        {
            get
            {
                if (_responseObject == null)
                {
                    throw new InvalidOperationException("Cannot return response property. Response string not set.");
                }
                else
                {
                    // Relations is read from the top level of the response, not from under
                    // "result".
                    string employeeResponseString = _responseObject["Relations"].ToString();
                    return JsonConvert.DeserializeObject<List<TangoRelation>>(employeeResponseString);
                }
            }
        }
    }
}
