/*
 * Holds a work-log entry as three public fields: an entity type name, a backend error code and an
 * operation action.
 */
using Newtonsoft.Json;

using VelneNia.Services;
using Xamarin.Forms;
using VelneNia.Utilities;

namespace VelneNia.DataAccessLayer
{
	public class WorkLog:BaseEntity
	{
		public string EntityTypeName;
		public BackendErrorCode errorCode;
		public OperationActions TaskName;

		public WorkLog()
		{
		}
	}
}
