/*
 * Exposes typed values from a backend response stored in _responseObject: the work log list, the
 * login session values and the success flag. Each getter reads the stored response on every call
 * and throws InvalidOperationException until a response has been set.
 */
using System.Collections.Generic;
using Newtonsoft.Json;
using VelneNia.Services;
using VelneNia.DataAccessLayer;
namespace Shared.DependencyServices
{
	public partial class ResponseParser : VelneNia.DependencyInterfaces.IResponseParser
	{
		public List<WorkLog> WorkLogItems
		{
			get
			{
				if (_responseObject == null)
					throw new System.InvalidOperationException("Cannot return response property. Response string not set.");

				// Turns the result.worklog_items node back into text and deserializes it, so each
				// read builds a new list.
				return JsonConvert.DeserializeObject<List<WorkLog>>(_responseObject["result"]["worklog_items"].ToString());
			}
		}

		public BackendLoginSessionParameters SessionParameters
		{
			get
			{
				if (_responseObject == null)
					throw new System.InvalidOperationException("Cannot return response property. Response string not set.");

				// All three session fields are read from the result.login node.
				var login_response = _responseObject["result"]["login"];
				return new BackendLoginSessionParameters()
				{
					AccessToken = login_response["access_token"].Value,
					UserIdentifierHash = login_response["user_identifier_hash"].Value,
					UserFirstLastNames = login_response["user_first_last_names"].Value
				};
			}
		}

		public bool ContactSuccess
		{
			get
			{
				if (_responseObject == null)
					throw new System.InvalidOperationException("Cannot return response property. Response string not set.");

				// The success flag sits at the top level of the response, not under result.
				return _responseObject["success"].Value;
			}
		}
	}
}
