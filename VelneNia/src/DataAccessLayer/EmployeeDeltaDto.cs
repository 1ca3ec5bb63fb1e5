/*
 * Holds one batch of employee changes, relations, a refresh flag and remote operations, without a
 * work-log list; every list starts null.
 */
using System.Collections.Generic;

namespace VelneNia.DataAccessLayer
{
    public class EmployeeDeltaDto
    {
        public bool NeedToRefresh { get; set; }

		public string[] RemoteOperation { get; set; }

        public List<Employee> AddedEmployees { get; set; }

        public List<Employee> UpdatedEmployees { get; set; }

        public List<string> DeletedEmployeeIds { get; set; }

        public List<TangoRelation> RelatedEmployees { get; set; }
    }
}
