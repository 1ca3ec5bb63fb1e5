using System;
using System.Collections.Generic;
using System.Text;
using VelneNia.DependencyInterfaces;
using VelneNia.DataAccessLayer;
using Newtonsoft.Json;
using VelneNia.Services;
using VelneNia.Utilities;
using VelneNia.Resources;
using Xamarin.Forms;
using System.Linq;

namespace VelneNia.IonicRelated
{	
	/// <summary>
	/// Ionic broadcast.
	/// </summary>
    public static class IonicBroadcast
    {
		public static IDeviceInvoke OnDeviceInvoke = null;

        /// <summary>
        /// The device invoker is resolved once through DependencyService and then reused. A value
        /// assigned to OnDeviceInvoke in advance takes precedence and is never replaced.
        /// </summary>
        public static IDeviceInvoke GetDeviceInvoke()
        {
            if(OnDeviceInvoke == null)
            {
                OnDeviceInvoke = DependencyService.Get<IDeviceInvoke>();
            }
            return OnDeviceInvoke;
        }

        public static void GetDeviceInfo(string deviceInfo)
        {
            ThreadUtils.ExecuteOnBackgroundThreadWithWait(delegate {

                // The device info string is Base64-encoded as given and is not wrapped in a JSON
                // envelope, unlike the other Publish_ payloads.
                string broadcastMessage = Convert.ToBase64String(Encoding.UTF8.GetBytes(deviceInfo));

                string scriptCall = String.Format("Publish_GetDeviceInfo('USER_DATA_BODY', '{0}')", broadcastMessage);
                GetDeviceInvoke().InvokeMethod(scriptCall);
            } );


        }




        /// <summary>
        /// Sends Paginated JSON Lists to Ionic Subscription
        /// </summary>
        /// <param name="list">Full List</param>
        /// <param name="responseType">Ionic Subscription Name</param>
        private static void SendPaginatedBroadcasts<dynamic>(List<dynamic> list, String responseType, Boolean reset = false)
        {
            //This is done asynchronously so UI doesn't hang
			ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(delegate
            {  // fire off any operation, will not block the main UI thread.
				
                    // Passing a null list is allowed. It becomes a single empty page marked
                    // finished, through the do-while below.
                    if(list == null)
                    {
                        list = new System.Collections.Generic.List<dynamic>();
                    }
                    //One Full JSON List can be huge.  Its better to send it in smaller size
                    int counter = 0;
                    Boolean finished = false;
                    // Any exception stops the rest of the pages for this list. Nothing is logged
                    // or rethrown from here, so the receiver may never get a page marked finished.
                    try
                    {
                        // A do-while runs at least once, so an empty or null list still sends one
                        // page with "results" set to "[]" and "finished" set to "True". The
                        // receiving side relies on that final page to learn the load is complete.
                        do
                        {
                            //Check if we are finished
                            finished = counter + maxListSize >= list.Count;
                            //Add a subset of the full list to our broadcast list
                            List<dynamic> temp = list.GetRange(counter, Math.Min(maxListSize, list.Count - counter));
                            //Setup the Dictionary for the JSON Conversion
                            Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
                            // "results" is stored as a JSON string, not as a nested array. The
                            // envelope is serialized again below, so the receiver has to parse
                            // "results" a second time.
                            intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
                            // bool.ToString gives "True" or "False" with a capital letter. The
                            // receiver has to compare against those exact strings, not JSON
                            // booleans.
                            intermediateObj.Add("finished", finished.ToString());
                            intermediateObj.Add("responseType", responseType);
                            //If we want to clear this out before we broadcast and add this information
                            if (reset)
                            {
                                // The "reset" key is only added to the first page. Clearing reset
                                // afterwards keeps the later pages of the same list from wiping
                                // out the pages already delivered.
                                intermediateObj.Add("reset", reset.ToString());
                                reset = false;
                            }
                            String json = JsonConvert.SerializeObject(intermediateObj);
                            //Convert to Base64 for easy transport
                            string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                            //Here is our Broadcast to send our information
                            string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
                            GetDeviceInvoke().InvokeMethod(scriptCall);
                            counter += maxListSize;
                        }

                        while (!finished);
                    } catch (Exception)
				    {
				    }
                
            

            });
          
        }

        /// <summary>
        /// Sends Image Information to Ionic
        /// </summary>
        /// <param name="imageData">Image data</param>
        public static void GetMedia(string imageData)
        {

            ThreadUtils.ExecuteOnBackgroundThreadWithWait(delegate {

                Dictionary<String, String> imaageDict = new Dictionary<String, String>();
                // The image data is placed in a one-key JSON object under "imageData" before
                // encoding.
                imaageDict.Add("imageData", imageData.ToString());
                String jsonImage = JsonConvert.SerializeObject(imaageDict);
                string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonImage));

                string scriptCall = String.Format("Publish_GetMedia('USER_DATA_BODY', '{0}')", resultToSendBase64);
                GetDeviceInvoke().InvokeMethod(scriptCall);

            } );
        }

		/// <summary>
		/// Sends Starting Settings to Ionic
		/// </summary>
        public static void Settings()
        {
            ThreadUtils.ExecuteOnBackgroundThreadWithWait(delegate {

                FirmSettings firmSetting = FirmSettings.GetFirmSettings();
                // Nothing is published when there are no firm settings.
                if (firmSetting != null)
                {
                    string json = JsonConvert.SerializeObject(firmSetting);
                    string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                    string scriptCall = String.Format("Publish_Settings('USER_DATA_BODY', '{0}')", resultToSendBase64);
                    GetDeviceInvoke().InvokeMethod(scriptCall);
                }
            } );
        }

		/// <summary>
		/// Sends Contact List to Ionic
		/// </summary>
        public static void Contacts()
        {
            ThreadUtils.ExecuteOnBackgroundThreadWithWait(delegate {
                // The parameterless overload sends only the first page of contacts, which is skip
                // 0 and take 50.
                List<Contact> allContacts = Contact.GetContactsAsync(0, 50);
                Contacts(allContacts);
            });
        }

        public static void Contacts(int skip, int take)
        {
            ThreadUtils.ExecuteOnBackgroundThreadWithWait(delegate {
                List<Contact> allContacts = Contact.GetContactsAsync(skip, take);
                Contacts(allContacts);
            });
        }

        public static void Contacts(List<Contact> contacts)
        {
            SendPaginatedBroadcasts(contacts, "Subscribe_AddContact");
        }

        /// <summary>
        /// A null contact is ignored and nothing is sent.
        /// </summary>
        public static void Contacts(Contact contact)
        {
            if (contact != null)
            {
                string json = JsonConvert.SerializeObject(contact);
                // A single contact is wrapped in brackets so the receiver always gets an array,
                // just as it does for list broadcasts. This call is made directly on the caller's
                // thread.
                string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes("[" + json + "]"));

                string scriptCall = String.Format("Publish_AddContact('USER_DATA_BODY', '{0}')", resultToSendBase64);
                GetDeviceInvoke().InvokeMethod(scriptCall);
            }
        }

		/// <summary>
		/// Sends changed contact lists
		/// </summary>
		/// <param name="contacts">Contacts.</param>
        public static void ContactsDelta(ContactDeltaDto contacts)
        {
            if (contacts != null)
            {
                //Filters Out Secondary Contacts
                contacts.AddedContacts = contacts.AddedContacts.Where(item => item.IsPrimary).ToList();
                contacts.UpdatedContacts = contacts.UpdatedContacts.Where(item => item.IsPrimary).ToList();

                // maxListSize serves as both the single-message limit and the page size. With 100
                // or fewer records in total, the whole delta goes out in one Publish_ContactsDelta
                // call. Above that, each list is paged separately. Example: 80 added + 30 deleted
                // = 110, which sends one added page, one deleted page and a closing page.
                if (contacts.AddedContacts.Count + contacts.UpdatedContacts.Count + contacts.DeletedContactIds.Count <= maxListSize)
                {
					string jsonContacts = JsonConvert.SerializeObject(contacts);
					// inconsistent encoding in .Net causes the start double quote to disappear, which invalidates our backend encoding
					jsonContacts = System.Net.WebUtility.HtmlDecode(jsonContacts);
    	            string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonContacts));

	                string scriptCall = String.Format("Publish_ContactsDelta('USER_DATA_BODY', '{0}')", resultToSendBase64);
                    GetDeviceInvoke().InvokeMethod(scriptCall);
                }
                else
                {
					//This is done asynchronously so UI doesn't hang
					ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(delegate
					{  // fire off any operation, will not block the main UI thread.
						Boolean finished = false;
						int counter = 0;

						// Broadcast any added contacts
						if (contacts.AddedContacts != null && contacts.AddedContacts.Count > 0)
						{
							counter = 0;
							do
							{
								//Check if we are finished
								finished = counter + maxListSize >= contacts.AddedContacts.Count;
								//Add a subset of the full list to our broadcast list
								List<Contact> temp = contacts.AddedContacts.GetRange(counter, Math.Min(maxListSize, contacts.AddedContacts.Count - counter));
								//Setup the Dictionary for the JSON Conversion
								Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
								intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
								// Every list page is sent with finished False. Completion is
								// signalled only by the empty page sent after all three lists.
								intermediateObj.Add("finished", false.ToString());
								intermediateObj.Add("responseType", "Subscribe_ContactsDelta");
								// listType tells the receiver which part of the delta this page
								// belongs to. Added, updated and deleted pages all share the same
								// responseType.
								intermediateObj.Add("listType", "AddedContacts");    // add type of record in delta
								String json = JsonConvert.SerializeObject(intermediateObj);
								//Convert to Base64 for easy transport
								string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

								//Here is our Broadcast to send our information
								string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
								GetDeviceInvoke().InvokeMethod(scriptCall);
								counter += maxListSize;
							}

							while (!finished);
						}

						if (contacts.UpdatedContacts != null && contacts.UpdatedContacts.Count > 0)
						{
							counter = 0;
							do
							{
								//Check if we are finished
								finished = counter + maxListSize >= contacts.UpdatedContacts.Count;
								//Add a subset of the full list to our broadcast list
								List<Contact> temp = contacts.UpdatedContacts.GetRange(counter, Math.Min(maxListSize, contacts.UpdatedContacts.Count - counter));
								//Setup the Dictionary for the JSON Conversion
								Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
								intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
								intermediateObj.Add("finished", false.ToString());
								intermediateObj.Add("responseType", "Subscribe_ContactsDelta");
								intermediateObj.Add("listType", "UpdatedContacts");    // add type of record in delta
								String json = JsonConvert.SerializeObject(intermediateObj);
								//Convert to Base64 for easy transport
								string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

								//Here is our Broadcast to send our information
								string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
								GetDeviceInvoke().InvokeMethod(scriptCall);
								counter += maxListSize;
							}

							while (!finished);
						}

						if (contacts.DeletedContactIds != null && contacts.DeletedContactIds.Count > 0)
						{
							counter = 0;
							do
							{
								//Check if we are finished
								finished = counter + maxListSize >= contacts.DeletedContactIds.Count;
								//Add a subset of the full list to our broadcast list
								List<string> temp = contacts.DeletedContactIds.GetRange(counter, Math.Min(maxListSize, contacts.DeletedContactIds.Count - counter));
								//Setup the Dictionary for the JSON Conversion
								Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
								intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
								intermediateObj.Add("finished", false.ToString());
								intermediateObj.Add("responseType", "Subscribe_ContactsDelta");
								intermediateObj.Add("listType", "DeletedContactIds");    // add type of record in delta
								String json = JsonConvert.SerializeObject(intermediateObj);
								//Convert to Base64 for easy transport
								string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

								//Here is our Broadcast to send our information
								string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
								GetDeviceInvoke().InvokeMethod(scriptCall);
								counter += maxListSize;
							}

							while (!finished);
						}

						// The closing page carries an empty results array and finished True. It
						// has no listType. It is always sent once all non-empty lists are done,
						// even when every list was empty after filtering.
						var closingObj = new Dictionary<String, String>();
						closingObj.Add("results", JsonConvert.SerializeObject(new List<object>()));
						closingObj.Add("finished", true.ToString());
						closingObj.Add("responseType", "Subscribe_ContactsDelta");
						var closingJson = JsonConvert.SerializeObject(closingObj);
						var closingBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(closingJson));

						var closingScriptCall = String.Format("HandleBroadcastResponse('{0}')", closingBase64);
						GetDeviceInvoke().InvokeMethod(closingScriptCall);

					});
                }
            }
        }





		#region Calendar

		static int maxListSize = 100;

		/// <summary>
		/// This is the latest appointment StartTime loaded so far, starting at DateTime.MinValue.
		/// It only ever moves forward. Calendar deltas after this date are dropped, so until some
		/// calendar load sets it, every dated delta item is discarded.
		/// </summary>
		static DateTime? _appointmentLoadedDate = DateTime.MinValue;

		public static void Calendars(int skip, int take)
		{
			
			// Unlike the parameterless overload, this one loads on the caller's thread and is not
			// wrapped in a background call.
			var allCalendars = Calendar.GetCalendarsAsync(skip, take);
			//no point in sending data if the response is empty. Back end knows to always send atleast 1 item in list. If list is enpty lastCompletedSynctimeStamp wont update
			if(allCalendars.Count == 0) {return;}
			
			// Only the last item's StartTime is compared. The mark therefore reflects the furthest
			// loaded date only when the list arrives ordered by StartTime.
			_appointmentLoadedDate = (allCalendars[allCalendars.Count-1].StartTime > _appointmentLoadedDate) ? allCalendars[allCalendars.Count-1].StartTime : _appointmentLoadedDate;
			
			SendPaginatedBroadcasts(allCalendars, "Subscribe_AddCalendar");
		}

        /// <summary>
        /// Sends Subset of Calendar information back for UI to access.
        /// </summary>
        public static void GetCalendarsByDateRangeAsync(String unit, String startDate, int offsetFromCurrent)
        {
            ThreadUtils.ExecuteOnBackgroundThreadWithWait(delegate
            {
				// The parsed offset is turned into UTC before the range query. A string that does
				// not parse throws FormatException inside the background delegate.
				DateTime inputDate = DateTimeOffset.Parse(startDate).UtcDateTime;
				var calendars = Calendar.GetCalendarsByDateRangeAsync(unit, inputDate, offsetFromCurrent);
				if(calendars.Count != 0) { //no point in sending data if the response is empty. Back end knows to always send atleast 1 item in list. If list is enpty lastCompletedSynctimeStamp wont update
	                SendPaginatedBroadcasts(calendars, "Subscribe_AddCalendar");
				}
            });
        }

        /// <summary>
        /// Sends the initial range of calendars
        /// </summary>
        public static void Calendars()
        {
            ThreadUtils.ExecuteOnBackgroundThreadWithWait(delegate
            {

				// get only the number of days range of calendars that we want for the initial load.
                var allCalendars = Calendar.GetCalendarsInitialRange();

				if (allCalendars.Count != 0)
				{ //no point in sending data if the response is empty. Back end knows to always send atleast 1 item in list. If list is enpty lastCompletedSynctimeStamp wont update
					// This is the same forward-only update as the paged overload. The initial
					// range moves the mark only if its last item starts later than the current
					// mark.
					_appointmentLoadedDate = (allCalendars[allCalendars.Count - 1].StartTime > _appointmentLoadedDate) ? allCalendars[allCalendars.Count - 1].StartTime : _appointmentLoadedDate;
					
                	SendPaginatedBroadcasts(allCalendars, "Subscribe_AddCalendar");
				}
			});
        }

		/// <summary>
		/// Sends changed calendar entries 
		/// </summary>
		/// <param name="calendars">Calendars.</param>
		public static void CalendarsDelta(CalendarDeltaDto calendars)
		{
			if (calendars != null)
			{
				// prefill information that may get lost if we send back too much data to the UI
				StringUtils.PreFillInformation<Calendar> (calendars.AddedCalendars);
				StringUtils.PreFillInformation<Calendar> (calendars.UpdatedCalendars);

                // filter the calendars to those associated with myAppointments
                calendars.AddedCalendars = Calendar.filterToMyAppointments(calendars.AddedCalendars);

				//throw out calendars taht aren't within the dates of our full laoded calendars
                calendars.AddedCalendars = calendars.AddedCalendars.Where(item => ((item.StartTime != null && _appointmentLoadedDate != null) ? item.StartTime <= _appointmentLoadedDate: false)).ToList<VelneNia.DataAccessLayer.Calendar>();
				// The same date cut applies to updates. Deleted ids are not filtered, because they
				// carry no date.
				calendars.UpdatedCalendars = calendars.UpdatedCalendars.Where(item => ((item.StartTime != null && _appointmentLoadedDate != null) ? item.StartTime <= _appointmentLoadedDate : false)).ToList<VelneNia.DataAccessLayer.Calendar>();

				// The records are counted after both filters, so entries dropped by date do not
				// push the delta into paging.
				if (calendars.AddedCalendars.Count + calendars.UpdatedCalendars.Count + calendars.DeletedCalendarIds.Count <= maxListSize)
				{
					string jsonCalendars = JsonConvert.SerializeObject(calendars);
					string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonCalendars));

					string scriptCall = String.Format("Publish_CalendarsDelta('USER_DATA_BODY', '{0}')", resultToSendBase64);
					GetDeviceInvoke().InvokeMethod(scriptCall);
				}
				else
				{
					//This is done asynchronously so UI doesn't hang
					ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(delegate
					{  // fire off any operation, will not block the main UI thread.
						Boolean finished = false;
						int counter = 0;

						// Broadcast any added calendars
						if (calendars.AddedCalendars != null && calendars.AddedCalendars.Count > 0)
						{
							counter = 0;
							do
							{
								//Check if we are finished
								finished = counter + maxListSize >= calendars.AddedCalendars.Count;
								//Add a subset of the full list to our broadcast list
								List<Calendar> temp = calendars.AddedCalendars.GetRange(counter, Math.Min(maxListSize, calendars.AddedCalendars.Count - counter));
								//Setup the Dictionary for the JSON Conversion
								Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
								intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
								intermediateObj.Add("finished", false.ToString());
								intermediateObj.Add("responseType", "Subscribe_CalendarsDelta");
								intermediateObj.Add("listType", "AddedCalendars");    // add type of record in delta
								String json = JsonConvert.SerializeObject(intermediateObj);
								//Convert to Base64 for easy transport
								string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

								//Here is our Broadcast to send our information
								string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
								GetDeviceInvoke().InvokeMethod(scriptCall);
								counter += maxListSize;
							}

							while (!finished);
						}

						// Broadcast any updated calendars
						if (calendars.UpdatedCalendars != null && calendars.UpdatedCalendars.Count > 0)
						{
							counter = 0;
							do
							{
								//Check if we are finished
								finished = counter + maxListSize >= calendars.UpdatedCalendars.Count;
								//Add a subset of the full list to our broadcast list
								List<Calendar> temp = calendars.UpdatedCalendars.GetRange(counter, Math.Min(maxListSize, calendars.UpdatedCalendars.Count - counter));
								//Setup the Dictionary for the JSON Conversion
								Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
								intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
								intermediateObj.Add("finished", false.ToString());
								intermediateObj.Add("responseType", "Subscribe_CalendarsDelta");
								intermediateObj.Add("listType", "UpdatedCalendars");    // add type of record in delta
								String json = JsonConvert.SerializeObject(intermediateObj);
								//Convert to Base64 for easy transport
								string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

								//Here is our Broadcast to send our information
								string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
								GetDeviceInvoke().InvokeMethod(scriptCall);
								counter += maxListSize;
							}

							while (!finished);
						}

						// Broadcast any deleted calendar ids
						if (calendars.DeletedCalendarIds != null && calendars.DeletedCalendarIds.Count > 0)
						{
							counter = 0;
							do
							{
								//Check if we are finished
								finished = counter + maxListSize >= calendars.DeletedCalendarIds.Count;
								//Add a subset of the full list to our broadcast list
								List<string> temp = calendars.DeletedCalendarIds.GetRange(counter, Math.Min(maxListSize, calendars.DeletedCalendarIds.Count - counter));
								//Setup the Dictionary for the JSON Conversion
								Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
								intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
								intermediateObj.Add("finished", false.ToString());
								intermediateObj.Add("responseType", "Subscribe_CalendarsDelta");
								intermediateObj.Add("listType", "DeletedCalendarIds");    // add type of record in delta
								String json = JsonConvert.SerializeObject(intermediateObj);
								//Convert to Base64 for easy transport
								string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

								//Here is our Broadcast to send our information
								string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
								GetDeviceInvoke().InvokeMethod(scriptCall);
								counter += maxListSize;
							}

							while (!finished);
						}

                        ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(delegate
                        {
                            Logger.LogInfoMessage("Ion Broadcast", string.Format("Calendar Delta added waiting..."));

                        }, 1000);

						var closingObj = new Dictionary<String, String>();
						closingObj.Add("results", JsonConvert.SerializeObject(new List<object>()));
						closingObj.Add("finished", true.ToString());
						closingObj.Add("responseType", "Subscribe_CalendarsDelta");
						var closingJson = JsonConvert.SerializeObject(closingObj);
						var closingBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(closingJson));

						var closingScriptCall = String.Format("HandleBroadcastResponse('{0}')", closingBase64);
						GetDeviceInvoke().InvokeMethod(closingScriptCall);

					});
				}
			}
		}


		#endregion Calendar

		public static void Employees()
		{
			ThreadUtils.ExecuteOnBackgroundThreadWithWait(delegate 
			{
				List<Employee> allEmployees = Employee.GetEmployees();
				if (allEmployees.Count != 0)
				{  //no point in sending data if the response is empty. Back end knows to always send atleast 1 item in list. If list is enpty lastCompletedSynctimeStamp wont update
					SendPaginatedBroadcasts(allEmployees, "Subscribe_AddEmployee");
				}
			});
		}

		public static void EmployeesDelta(EmployeeDeltaDto employees)
		{
			if (employees != null)
			{
				// Employee deltas get no filtering or prefill. The raw totals decide between a
				// single Publish_EmployeesDelta call and paging.
				if (employees.AddedEmployees.Count + employees.UpdatedEmployees.Count + employees.DeletedEmployeeIds.Count <= maxListSize)
				{
					string jsonEmployees = JsonConvert.SerializeObject(employees);
					string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonEmployees));

					string scriptCall = String.Format("Publish_EmployeesDelta('USER_DATA_BODY', '{0}')", resultToSendBase64);
					GetDeviceInvoke().InvokeMethod(scriptCall);
				}
				else
				{
					//This is done asynchronously so UI doesn't hang
					ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(delegate
					{  // fire off any operation, will not block the main UI thread.
						Boolean finished = false;
						int counter = 0;

						// Broadcast any added employees
						if (employees.AddedEmployees != null && employees.AddedEmployees.Count > 0)
						{
							counter = 0;
							do
							{
								//Check if we are finished
								finished = counter + maxListSize >= employees.AddedEmployees.Count;
								//Add a subset of the full list to our broadcast list
								List<Employee> temp = employees.AddedEmployees.GetRange(counter, Math.Min(maxListSize, employees.AddedEmployees.Count - counter));
								//Setup the Dictionary for the JSON Conversion
								Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
								intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
								intermediateObj.Add("finished", false.ToString());
								intermediateObj.Add("responseType", "Subscribe_EmployeesDelta");
								intermediateObj.Add("listType", "AddedEmployees");    // add type of record in delta
								String json = JsonConvert.SerializeObject(intermediateObj);
								//Convert to Base64 for easy transport
								string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

								//Here is our Broadcast to send our information
								string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
								GetDeviceInvoke().InvokeMethod(scriptCall);
								counter += maxListSize;
							}

							while (!finished);
						}

						// Broadcast any updated employees
						if (employees.UpdatedEmployees != null && employees.UpdatedEmployees.Count > 0)
						{
							counter = 0;
							do
							{
								//Check if we are finished
								finished = counter + maxListSize >= employees.UpdatedEmployees.Count;
								//Add a subset of the full list to our broadcast list
								List<Employee> temp = employees.UpdatedEmployees.GetRange(counter, Math.Min(maxListSize, employees.UpdatedEmployees.Count - counter));
								//Setup the Dictionary for the JSON Conversion
								Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
								intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
								intermediateObj.Add("finished", false.ToString());
								intermediateObj.Add("responseType", "Subscribe_EmployeesDelta");
								intermediateObj.Add("listType", "UpdatedEmployees");    // add type of record in delta
								String json = JsonConvert.SerializeObject(intermediateObj);
								//Convert to Base64 for easy transport
								string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

								//Here is our Broadcast to send our information
								string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
								GetDeviceInvoke().InvokeMethod(scriptCall);
								counter += maxListSize;
							}

							while (!finished);
						}

						// Broadcast any deleted employee ids
						if (employees.DeletedEmployeeIds != null && employees.DeletedEmployeeIds.Count > 0)
						{
							counter = 0;
							do
							{
								//Check if we are finished
								finished = counter + maxListSize >= employees.DeletedEmployeeIds.Count;
								//Add a subset of the full list to our broadcast list
								List<string> temp = employees.DeletedEmployeeIds.GetRange(counter, Math.Min(maxListSize, employees.DeletedEmployeeIds.Count - counter));
								//Setup the Dictionary for the JSON Conversion
								Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
								intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
								intermediateObj.Add("finished", false.ToString());
								intermediateObj.Add("responseType", "Subscribe_EmployeesDelta");
								intermediateObj.Add("listType", "DeletedEmployeeIds");    // add type of record in delta
								String json = JsonConvert.SerializeObject(intermediateObj);
								//Convert to Base64 for easy transport
								string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

								//Here is our Broadcast to send our information
								string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
								GetDeviceInvoke().InvokeMethod(scriptCall);
								counter += maxListSize;
							}

							while (!finished);
						}

						var closingObj = new Dictionary<String, String>();
						closingObj.Add("results", JsonConvert.SerializeObject(new List<object>()));
						closingObj.Add("finished", true.ToString());
						closingObj.Add("responseType", "Subscribe_EmployeesDelta");
						var closingJson = JsonConvert.SerializeObject(closingObj);
						var closingBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(closingJson));

						var closingScriptCall = String.Format("HandleBroadcastResponse('{0}')", closingBase64);
						GetDeviceInvoke().InvokeMethod(closingScriptCall);
					});
				}
			}
		}

		#region TimeCard
		public static void TimeCards()
		{
			ThreadUtils.ExecuteOnBackgroundThreadWithWait(delegate
			{
				List<TimeCard> allTimeCards = TimeCard.GetTimeCards();
				// Time cards that have a pending local delete are left out of the full list. That
				// way the UI does not show a record the user has already deleted but that has not
				// been synced yet.
				allTimeCards = allTimeCards.Where(item => !EntityMobileDelta.GetEntityMobileDelta(EntityTypes.TimeCard, EntityMobileDelta.DeltaTypes.Deleted).Any(entityItem => entityItem.Identifier == item.Identifier)).ToList();
                if (allTimeCards.Count != 0)
                {  //no point in sending data if the response is empty. Back end knows to always send atleast 1 item in list. If list is enpty lastCompletedSynctimeStamp wont update
					SendPaginatedBroadcasts(allTimeCards, "Subscribe_AddTimeCard");
                }
			});
		}

        public static void TimeCardsDelta(TimeCardDeltaDto timecards)
        {
            if (timecards != null)
            {
                // Added and updated time cards are prefilled before the size check and
                // serialization. Deleted ids need no prefill.
                StringUtils.PreFillInformation<TimeCard>(timecards.AddedTimeCards);
                StringUtils.PreFillInformation<TimeCard>(timecards.UpdatedTimeCards);
                if (timecards.AddedTimeCards.Count + timecards.UpdatedTimeCards.Count + timecards.DeletedTimeCardIds.Count <= maxListSize)
                {
                    string jsonItems = JsonConvert.SerializeObject(timecards);
                    string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonItems));

                    string scriptCall = String.Format("Publish_TimeCardsDelta('USER_DATA_BODY', '{0}')", resultToSendBase64);
                    GetDeviceInvoke().InvokeMethod(scriptCall);
                }
                else
                {
                    //This is done asynchronously so UI doesn't hang
                    ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(delegate
                    {  // fire off any operation, will not block the main UI thread.
                        Boolean finished = false;
                        int counter = 0;

                        // Broadcast any added time cards
                        if (timecards.AddedTimeCards != null && timecards.AddedTimeCards.Count > 0)
                        {
                            counter = 0;
                            do
                            {
                                //Check if we are finished
                                finished = counter + maxListSize >= timecards.AddedTimeCards.Count;
                                //Add a subset of the full list to our broadcast list
								List<TimeCard> temp = timecards.AddedTimeCards.GetRange(counter, Math.Min(maxListSize, timecards.AddedTimeCards.Count - counter));
                                //Setup the Dictionary for the JSON Conversion
                                Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
                                intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
                                intermediateObj.Add("finished", false.ToString());
                                intermediateObj.Add("responseType", "Subscribe_TimeCardsDelta");
                                intermediateObj.Add("listType", "AddedTimeCards");    // add type of record in delta
                                String json = JsonConvert.SerializeObject(intermediateObj);
                                //Convert to Base64 for easy transport
                                string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                                //Here is our Broadcast to send our information
                                string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
                                GetDeviceInvoke().InvokeMethod(scriptCall);
                                counter += maxListSize;
                            }

                            while (!finished);
                        }

                        if (timecards.UpdatedTimeCards != null && timecards.UpdatedTimeCards.Count > 0)
                        {
                            counter = 0;
                            do
                            {
                                //Check if we are finished
                                finished = counter + maxListSize >= timecards.UpdatedTimeCards.Count;
                                //Add a subset of the full list to our broadcast list
								List<TimeCard> temp = timecards.UpdatedTimeCards.GetRange(counter, Math.Min(maxListSize, timecards.UpdatedTimeCards.Count - counter));
                                //Setup the Dictionary for the JSON Conversion
                                Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
                                intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
                                intermediateObj.Add("finished", false.ToString());
                                intermediateObj.Add("responseType", "Subscribe_TimeCardsDelta");
                                intermediateObj.Add("listType", "UpdatedTimeCards");    // add type of record in delta
                                String json = JsonConvert.SerializeObject(intermediateObj);
                                //Convert to Base64 for easy transport
                                string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                                //Here is our Broadcast to send our information
                                string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
                                GetDeviceInvoke().InvokeMethod(scriptCall);
                                counter += maxListSize;
                            }

                            while (!finished);
                        }

                        if (timecards.DeletedTimeCardIds != null && timecards.DeletedTimeCardIds.Count > 0)
                        {
                            counter = 0;
                            do
                            {
                                //Check if we are finished
                                finished = counter + maxListSize >= timecards.DeletedTimeCardIds.Count;
                                //Add a subset of the full list to our broadcast list
								List<String> temp = timecards.DeletedTimeCardIds.GetRange(counter, Math.Min(maxListSize, timecards.DeletedTimeCardIds.Count - counter));
                                //Setup the Dictionary for the JSON Conversion
                                Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
                                intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
                                intermediateObj.Add("finished", false.ToString());
                                intermediateObj.Add("responseType", "Subscribe_TimeCardsDelta");
                                intermediateObj.Add("listType", "DeletedTimeCardIds");    // add type of record in delta
                                String json = JsonConvert.SerializeObject(intermediateObj);
                                //Convert to Base64 for easy transport
                                string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                                //Here is our Broadcast to send our information
                                string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
                                GetDeviceInvoke().InvokeMethod(scriptCall);
                                counter += maxListSize;
                            }

                            while (!finished);
                        }

                        var closingObj = new Dictionary<String, String>();
                        closingObj.Add("results", JsonConvert.SerializeObject(new List<object>()));
                        closingObj.Add("finished", true.ToString());
                        closingObj.Add("responseType", "Subscribe_TimeCardsDelta");
                        var closingJson = JsonConvert.SerializeObject(closingObj);
                        var closingBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(closingJson));

                        var closingScriptCall = String.Format("HandleBroadcastResponse('{0}')", closingBase64);
                        GetDeviceInvoke().InvokeMethod(closingScriptCall);
                    });
                }
            }
        }
		#endregion TimeCard

		#region ToDos
		public static void ToDos()
		{
			ThreadUtils.ExecuteOnBackgroundThreadWithWait(delegate
			{
				List<ToDos> allTodos = VelneNia.DataAccessLayer.ToDos.GetToDos();
				// To-dos that are deleted locally but still waiting in the delta table are
				// excluded before sending.
				allTodos = allTodos.Where(item => !EntityMobileDelta.GetEntityMobileDelta(EntityTypes.ToDos, EntityMobileDelta.DeltaTypes.Deleted).Any(entityItem => entityItem.Identifier == item.Identifier)).ToList();
                if (allTodos.Count != 0)
                {  //no point in sending data if the response is empty. Back end knows to always send atleast 1 item in list. If list is enpty lastCompletedSynctimeStamp wont update
                    SendPaginatedBroadcasts(allTodos, "Subscribe_AddToDo");
                }
			});
		}

        public static void ToDosDelta(ToDosDeltaDto todos)
        {
            if (todos != null)
            {
                // The to-do lists are prefilled before serialization in either the single-message
                // or the paged path.
                StringUtils.PreFillInformation<ToDos>(todos.AddedToDos);
                StringUtils.PreFillInformation<ToDos>(todos.UpdatedToDos);
                if (todos.AddedToDos.Count + todos.UpdatedToDos.Count + todos.DeletedToDoIds.Count <= maxListSize)
                {
                    string jsonItems = JsonConvert.SerializeObject(todos);
                    string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonItems));

                    string scriptCall = String.Format("Publish_ToDosDelta('USER_DATA_BODY', '{0}')", resultToSendBase64);
                    GetDeviceInvoke().InvokeMethod(scriptCall);
                }
                else
                {
                    //This is done asynchronously so UI doesn't hang
                    ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(delegate
                    {  // fire off any operation, will not block the main UI thread.
                        Boolean finished = false;
                        int counter = 0;

                        // Broadcast any added to-dos
                        if (todos.AddedToDos != null && todos.AddedToDos.Count > 0)
                        {
                            counter = 0;
                            do
                            {
                                //Check if we are finished
                                finished = counter + maxListSize >= todos.AddedToDos.Count;
                                //Add a subset of the full list to our broadcast list
                                List<ToDos> temp = todos.AddedToDos.GetRange(counter, Math.Min(maxListSize, todos.AddedToDos.Count - counter));
                                //Setup the Dictionary for the JSON Conversion
                                Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
                                intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
                                intermediateObj.Add("finished", false.ToString());
                                intermediateObj.Add("responseType", "Subscribe_ToDosDelta");
                                intermediateObj.Add("listType", "AddedToDos");    // add type of record in delta
                                String json = JsonConvert.SerializeObject(intermediateObj);
                                //Convert to Base64 for easy transport
                                string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                                //Here is our Broadcast to send our information
                                string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
                                GetDeviceInvoke().InvokeMethod(scriptCall);
                                counter += maxListSize;
                            }

                            while (!finished);
                        }

                        if (todos.UpdatedToDos != null && todos.UpdatedToDos.Count > 0)
                        {
                            counter = 0;
                            do
                            {
                                //Check if we are finished
                                finished = counter + maxListSize >= todos.UpdatedToDos.Count;
                                //Add a subset of the full list to our broadcast list
                                List<ToDos> temp = todos.UpdatedToDos.GetRange(counter, Math.Min(maxListSize, todos.UpdatedToDos.Count - counter));
                                //Setup the Dictionary for the JSON Conversion
                                Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
                                intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
                                intermediateObj.Add("finished", false.ToString());
                                intermediateObj.Add("responseType", "Subscribe_ToDosDelta");
                                intermediateObj.Add("listType", "UpdatedToDos");    // add type of record in delta
                                String json = JsonConvert.SerializeObject(intermediateObj);
                                //Convert to Base64 for easy transport
                                string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                                //Here is our Broadcast to send our information
                                string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
                                GetDeviceInvoke().InvokeMethod(scriptCall);
                                counter += maxListSize;
                            }

                            while (!finished);
                        }

                        if (todos.DeletedToDoIds != null && todos.DeletedToDoIds.Count > 0)
                        {
                            counter = 0;
                            do
                            {
                                //Check if we are finished
                                finished = counter + maxListSize >= todos.DeletedToDoIds.Count;
                                //Add a subset of the full list to our broadcast list
                                List<String> temp = todos.DeletedToDoIds.GetRange(counter, Math.Min(maxListSize, todos.DeletedToDoIds.Count - counter));
                                //Setup the Dictionary for the JSON Conversion
                                Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
                                intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
                                intermediateObj.Add("finished", false.ToString());
                                intermediateObj.Add("responseType", "Subscribe_ToDosDelta");
                                intermediateObj.Add("listType", "DeletedToDoIds");    // add type of record in delta
                                String json = JsonConvert.SerializeObject(intermediateObj);
                                //Convert to Base64 for easy transport
                                string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                                //Here is our Broadcast to send our information
                                string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
                                GetDeviceInvoke().InvokeMethod(scriptCall);
                                counter += maxListSize;
                            }

                            while (!finished);
                        }

                        var closingObj = new Dictionary<String, String>();
                        closingObj.Add("results", JsonConvert.SerializeObject(new List<object>()));
                        closingObj.Add("finished", true.ToString());
                        closingObj.Add("responseType", "Subscribe_ToDosDelta");
                        var closingJson = JsonConvert.SerializeObject(closingObj);
                        var closingBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(closingJson));

                        var closingScriptCall = String.Format("HandleBroadcastResponse('{0}')", closingBase64);
                        GetDeviceInvoke().InvokeMethod(closingScriptCall);
                    });
                }
            }
        }
		#endregion ToDos

		#region Note
		public static void Notes()
		{
			ThreadUtils.ExecuteOnBackgroundThreadWithWait(delegate
			{
				List<Note> allNotes = Note.GetNotes();
				// Notes with a pending local delete are removed before the full list is broadcast.
				allNotes = allNotes.Where(item => !EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Note, EntityMobileDelta.DeltaTypes.Deleted).Any(entityItem => entityItem.Identifier == item.Identifier)).ToList();
                if (allNotes.Count != 0)
                {  //no point in sending data if the response is empty. Back end knows to always send atleast 1 item in list. If list is enpty lastCompletedSynctimeStamp wont update
                    SendPaginatedBroadcasts(allNotes, "Subscribe_AddNote");
                }
			});
		}

        public static void NotesDelta(NoteDeltaDto notes)
        {
            if (notes != null)
            {
                // Note deltas go straight to the size check with no prefill.
                if (notes.AddedNotes.Count + notes.UpdatedNotes.Count  +  notes.DeletedNoteIds.Count <= maxListSize)
                {
                    string jsonItems = JsonConvert.SerializeObject(notes);
                    string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonItems));

                    string scriptCall = String.Format("Publish_NotesDelta('USER_DATA_BODY', '{0}')", resultToSendBase64);
                    GetDeviceInvoke().InvokeMethod(scriptCall);
                }
                else
                {
                    //This is done asynchronously so UI doesn't hang
                    ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(delegate
                    {  // fire off any operation, will not block the main UI thread.
                        Boolean finished = false;
                        int counter = 0;

                        // Broadcast any added notes
                        if (notes.AddedNotes != null && notes.AddedNotes.Count > 0)
                        {
                            counter = 0;
                            do
                            {
                                //Check if we are finished
                                finished = counter + maxListSize >= notes.AddedNotes.Count;
                                //Add a subset of the full list to our broadcast list
								List<Note> temp = notes.AddedNotes.GetRange(counter, Math.Min(maxListSize, notes.AddedNotes.Count - counter));
                                //Setup the Dictionary for the JSON Conversion
                                Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
                                intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
                                intermediateObj.Add("finished", false.ToString());
                                intermediateObj.Add("responseType", "Subscribe_NotesDelta");
                                intermediateObj.Add("listType", "AddedNotes");    // add type of record in delta
                                String json = JsonConvert.SerializeObject(intermediateObj);
                                //Convert to Base64 for easy transport
                                string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                                //Here is our Broadcast to send our information
                                string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
                                GetDeviceInvoke().InvokeMethod(scriptCall);
                                counter += maxListSize;
                            }

                            while (!finished);
                        }

                        if (notes.UpdatedNotes != null && notes.UpdatedNotes.Count > 0)
                        {
                            counter = 0;
                            do
                            {
                                //Check if we are finished
                                finished = counter + maxListSize >= notes.UpdatedNotes.Count;
                                //Add a subset of the full list to our broadcast list
								List<Note> temp = notes.UpdatedNotes.GetRange(counter, Math.Min(maxListSize, notes.UpdatedNotes.Count - counter));
                                //Setup the Dictionary for the JSON Conversion
                                Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
                                intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
                                intermediateObj.Add("finished", false.ToString());
                                intermediateObj.Add("responseType", "Subscribe_NotesDelta");
                                intermediateObj.Add("listType", "UpdatedNotes");    // add type of record in delta
                                String json = JsonConvert.SerializeObject(intermediateObj);
                                //Convert to Base64 for easy transport
                                string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                                //Here is our Broadcast to send our information
                                string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
                                GetDeviceInvoke().InvokeMethod(scriptCall);
                                counter += maxListSize;
                            }

                            while (!finished);
                        }

                        if (notes.DeletedNoteIds != null && notes.DeletedNoteIds.Count > 0)
                        {
                            counter = 0;
                            do
                            {
                                //Check if we are finished
                                finished = counter + maxListSize >= notes.DeletedNoteIds.Count;
                                //Add a subset of the full list to our broadcast list
								List<String> temp = notes.DeletedNoteIds.GetRange(counter, Math.Min(maxListSize, notes.DeletedNoteIds.Count - counter));
                                //Setup the Dictionary for the JSON Conversion
                                Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
                                intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
                                intermediateObj.Add("finished", false.ToString());
                                intermediateObj.Add("responseType", "Subscribe_NotesDelta");
                                intermediateObj.Add("listType", "DeletedNoteIds");    // add type of record in delta
                                String json = JsonConvert.SerializeObject(intermediateObj);
                                //Convert to Base64 for easy transport
                                string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                                //Here is our Broadcast to send our information
                                string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
                                GetDeviceInvoke().InvokeMethod(scriptCall);
                                counter += maxListSize;
                            }

                            while (!finished);
                        }

                        var closingObj = new Dictionary<String, String>();
                        closingObj.Add("results", JsonConvert.SerializeObject(new List<object>()));
                        closingObj.Add("finished", true.ToString());
                        closingObj.Add("responseType", "Subscribe_NotesDelta");
                        var closingJson = JsonConvert.SerializeObject(closingObj);
                        var closingBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(closingJson));

                        var closingScriptCall = String.Format("HandleBroadcastResponse('{0}')", closingBase64);
                        GetDeviceInvoke().InvokeMethod(closingScriptCall);
                    });
                }
            }
        }
        #endregion Note

        #region Calls
        public static void Calls()
		{
			ThreadUtils.ExecuteOnBackgroundThreadWithWait(delegate
			{
				List<Call> allCalls = Call.GetCalls();
				// Calls with a pending local delete are removed before the full list is broadcast.
				allCalls = allCalls.Where(item => !EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Call, EntityMobileDelta.DeltaTypes.Deleted).Any(entityItem => entityItem.Identifier == item.Identifier)).ToList();
                if (allCalls.Count != 0)
                {  //no point in sending data if the response is empty. Back end knows to always send atleast 1 item in list. If list is enpty lastCompletedSynctimeStamp wont update
                    SendPaginatedBroadcasts(allCalls, "Subscribe_AddCall");
                }
			});
		}

        public static void CallsDelta(CallDeltaDto calls)
        {
            if (calls != null)
            {
                // Call deltas go straight to the size check with no prefill.
                if (calls.AddedCalls.Count + calls.UpdatedCalls.Count + calls.DeletedCallIds.Count <= maxListSize)
                {
                    string jsonItems = JsonConvert.SerializeObject(calls);
                    string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonItems));

                    string scriptCall = String.Format("Publish_CallsDelta('USER_DATA_BODY', '{0}')", resultToSendBase64);
                    GetDeviceInvoke().InvokeMethod(scriptCall);
                }
                else
                {
                    //This is done asynchronously so UI doesn't hang
                    ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(delegate
                    {  // fire off any operation, will not block the main UI thread.
                        Boolean finished = false;
                        int counter = 0;

                        // Broadcast any added calls
                        if (calls.AddedCalls != null && calls.AddedCalls.Count > 0)
                        {
                            counter = 0;
                            do
                            {
                                //Check if we are finished
                                finished = counter + maxListSize >= calls.AddedCalls.Count;
                                //Add a subset of the full list to our broadcast list
								List<Call> temp = calls.AddedCalls.GetRange(counter, Math.Min(maxListSize, calls.AddedCalls.Count - counter));
                                //Setup the Dictionary for the JSON Conversion
                                Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
                                intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
                                intermediateObj.Add("finished", false.ToString());
                                intermediateObj.Add("responseType", "Subscribe_CallsDelta");
                                intermediateObj.Add("listType", "AddedCalls");    // add type of record in delta
                                String json = JsonConvert.SerializeObject(intermediateObj);
                                //Convert to Base64 for easy transport
                                string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                                //Here is our Broadcast to send our information
                                string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
                                GetDeviceInvoke().InvokeMethod(scriptCall);
                                counter += maxListSize;
                            }

                            while (!finished);
                        }

                        if (calls.UpdatedCalls != null && calls.UpdatedCalls.Count > 0)
                        {
                            counter = 0;
                            do
                            {
                                //Check if we are finished
                                finished = counter + maxListSize >= calls.UpdatedCalls.Count;
                                //Add a subset of the full list to our broadcast list
								List<Call> temp = calls.UpdatedCalls.GetRange(counter, Math.Min(maxListSize, calls.UpdatedCalls.Count - counter));
                                //Setup the Dictionary for the JSON Conversion
                                Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
                                intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
                                intermediateObj.Add("finished", false.ToString());
                                intermediateObj.Add("responseType", "Subscribe_CallsDelta");
                                intermediateObj.Add("listType", "UpdatedCalls");    // add type of record in delta
                                String json = JsonConvert.SerializeObject(intermediateObj);
                                //Convert to Base64 for easy transport
                                string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                                //Here is our Broadcast to send our information
                                string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
                                GetDeviceInvoke().InvokeMethod(scriptCall);
                                counter += maxListSize;
                            }

                            while (!finished);
                        }

                        if (calls.DeletedCallIds != null && calls.DeletedCallIds.Count > 0)
                        {
                            counter = 0;
                            do
                            {
                                //Check if we are finished
                                finished = counter + maxListSize >= calls.DeletedCallIds.Count;
                                //Add a subset of the full list to our broadcast list
								List<String> temp = calls.DeletedCallIds.GetRange(counter, Math.Min(maxListSize, calls.DeletedCallIds.Count - counter));
                                //Setup the Dictionary for the JSON Conversion
                                Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
                                intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
                                intermediateObj.Add("finished", false.ToString());
                                intermediateObj.Add("responseType", "Subscribe_CallsDelta");
                                intermediateObj.Add("listType", "DeletedCallIds");    // add type of record in delta
                                String json = JsonConvert.SerializeObject(intermediateObj);
                                //Convert to Base64 for easy transport
                                string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                                //Here is our Broadcast to send our information
                                string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
                                GetDeviceInvoke().InvokeMethod(scriptCall);
                                counter += maxListSize;
                            }

                            while (!finished);
                        }

                        var closingObj = new Dictionary<String, String>();
                        closingObj.Add("results", JsonConvert.SerializeObject(new List<object>()));
                        closingObj.Add("finished", true.ToString());
                        closingObj.Add("responseType", "Subscribe_CallsDelta");
                        var closingJson = JsonConvert.SerializeObject(closingObj);
                        var closingBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(closingJson));

                        var closingScriptCall = String.Format("HandleBroadcastResponse('{0}')", closingBase64);
                        GetDeviceInvoke().InvokeMethod(closingScriptCall);
                    });
                }
            }
        }
        #endregion Calls

        #region Matter
        public static void Matters()
		{
			ThreadUtils.ExecuteOnBackgroundThreadWithWait(delegate
			{
				// The parameterless overload sends matters from skip 0, take 50.
				Matters(Matter.GetMattersAsync(0, 50));
            });
        }
        public static void Matters(int skip, int take)
		{
			ThreadUtils.ExecuteOnBackgroundThreadWithWait(delegate
			{
				Matters(Matter.GetMattersAsync(skip, take));
			});
		}

        /// <summary>
        /// Sending here is wrapped in a background call again, even when the caller is already on
        /// one. Empty lists are not sent.
        /// </summary>
        public static void Matters(List<Matter> matters)
        {
			ThreadUtils.ExecuteOnBackgroundThreadWithWait(delegate
			{
            //no point in sending data if the response is empty. Back end knows to always send atleast 1 item in list. If list is enpty lastCompletedSynctimeStamp wont update
            if (matters.Count != 0)
            {
                SendPaginatedBroadcasts(matters, "Subscribe_AddMatter");
            }
			});
        }

		public static void Matters(Matter matter)
		{
			if (matter != null)
			{
				// A single matter goes through the paginated list path as a one-item list, unlike
				// a single contact, which is published directly.
				Matters(new List<Matter> { matter });
			}
		}

        public static void MattersDelta(MatterDeltaDto matters)
        {
            if (matters != null)
            {
                // Matter deltas are not filtered. All three lists count toward the 100-record
                // limit.
                if (matters.AddedMatters.Count + matters.UpdatedMatters.Count + matters.DeletedMatterIds.Count <= maxListSize)
                {
                    string jsonItems = JsonConvert.SerializeObject(matters);
                    string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(jsonItems));

                    string scriptCall = String.Format("Publish_MattersDelta('USER_DATA_BODY', '{0}')", resultToSendBase64);
                    GetDeviceInvoke().InvokeMethod(scriptCall);
                }
                else
                {
                    //This is done asynchronously so UI doesn't hang
                    ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(delegate
                    {  // fire off any operation, will not block the main UI thread.
                        Boolean finished = false;
                        int counter = 0;

                        // Broadcast any added matters
                        if (matters.AddedMatters != null && matters.AddedMatters.Count > 0)
                        {
                            counter = 0;
                            do
                            {
                                //Check if we are finished
                                finished = counter + maxListSize >= matters.AddedMatters.Count;
                                //Add a subset of the full list to our broadcast list
								List<Matter> temp = matters.AddedMatters.GetRange(counter, Math.Min(maxListSize, matters.AddedMatters.Count - counter));
                                //Setup the Dictionary for the JSON Conversion
                                Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
                                intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
                                intermediateObj.Add("finished", false.ToString());
                                intermediateObj.Add("responseType", "Subscribe_MattersDelta");
                                intermediateObj.Add("listType", "AddedMatters");    // add type of record in delta
                                String json = JsonConvert.SerializeObject(intermediateObj);
                                //Convert to Base64 for easy transport
                                string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                                //Here is our Broadcast to send our information
                                string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
                                GetDeviceInvoke().InvokeMethod(scriptCall);
                                counter += maxListSize;
                            }

                            while (!finished);
                        }

                        if (matters.UpdatedMatters != null && matters.UpdatedMatters.Count > 0)
                        {
                            counter = 0;
                            do
                            {
                                //Check if we are finished
                                finished = counter + maxListSize >= matters.UpdatedMatters.Count;
                                //Add a subset of the full list to our broadcast list
								List<Matter> temp = matters.UpdatedMatters.GetRange(counter, Math.Min(maxListSize, matters.UpdatedMatters.Count - counter));
                                //Setup the Dictionary for the JSON Conversion
                                Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
                                intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
                                intermediateObj.Add("finished", false.ToString());
                                intermediateObj.Add("responseType", "Subscribe_MattersDelta");
                                intermediateObj.Add("listType", "UpdatedMatters");    // add type of record in delta
                                String json = JsonConvert.SerializeObject(intermediateObj);
                                //Convert to Base64 for easy transport
                                string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                                //Here is our Broadcast to send our information
                                string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
                                GetDeviceInvoke().InvokeMethod(scriptCall);
                                counter += maxListSize;
                            }

                            while (!finished);
                        }

                        if (matters.DeletedMatterIds != null && matters.DeletedMatterIds.Count > 0)
                        {
                            counter = 0;
                            do
                            {
                                //Check if we are finished
                                finished = counter + maxListSize >= matters.DeletedMatterIds.Count;
                                //Add a subset of the full list to our broadcast list
								List<String> temp = matters.DeletedMatterIds.GetRange(counter, Math.Min(maxListSize, matters.DeletedMatterIds.Count - counter));
                                //Setup the Dictionary for the JSON Conversion
                                Dictionary<String, String> intermediateObj = new Dictionary<String, String>();
                                intermediateObj.Add("results", JsonConvert.SerializeObject(temp));
                                intermediateObj.Add("finished", false.ToString());
                                intermediateObj.Add("responseType", "Subscribe_MattersDelta");
                                intermediateObj.Add("listType", "DeletedMatterIds");    // add type of record in delta
                                String json = JsonConvert.SerializeObject(intermediateObj);
                                //Convert to Base64 for easy transport
                                string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

                                //Here is our Broadcast to send our information
                                string scriptCall = String.Format("HandleBroadcastResponse('{0}')", resultToSendBase64);
                                GetDeviceInvoke().InvokeMethod(scriptCall);
                                counter += maxListSize;
                            }

                            while (!finished);
                        }

                        var closingObj = new Dictionary<String, String>();
                        closingObj.Add("results", JsonConvert.SerializeObject(new List<object>()));
                        closingObj.Add("finished", true.ToString());
                        closingObj.Add("responseType", "Subscribe_MattersDelta");
                        var closingJson = JsonConvert.SerializeObject(closingObj);
                        var closingBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(closingJson));

                        var closingScriptCall = String.Format("HandleBroadcastResponse('{0}')", closingBase64);
                        GetDeviceInvoke().InvokeMethod(closingScriptCall);
                    });
                }
            }
        }
        #endregion Matter

        /// <summary>
        /// Sends Sync started notification.
        /// </summary>
        public static void SyncStarted()
        {
            // No payload is sent. The call only tells the UI that a sync has begun.
            String scriptCall = String.Format("Publish_SyncStarted('USER_DATA_BODY')");
            GetDeviceInvoke().InvokeMethod(scriptCall);
        }

		/// <summary>
		/// Sends Last Sync timestamp based on the most recently successful sync to ionic
		/// </summary>
		/// <param name="lastCompletedSynctimeStamp">timestamp to send, or null if we should query the database for the value</param>
        public static void LastSync(String lastCompletedSynctimeStamp = null)
        {
			// The stored value is expected to hold DateTime ticks as a string. "0" means no
			// completed sync yet.
			String completedTimeString = SessionParameter.GetSessionParameter("SYNCHRONIZATION_LAST_SYNC_TIMESTAMP").ParameterValue;
        	SessionParameter lastSyncOkFlagParameter = SessionParameter.GetSessionParameter("SYNCHRONIZATION_LAST_SYNC_WAS_OK");
			String lastSyncOkFlagValue = lastSyncOkFlagParameter == null ? "" : lastSyncOkFlagParameter.ParameterValue;
			//
			// if we were told a value to send, use that
			//
			if (lastCompletedSynctimeStamp != null)
			{
				Dictionary<String, String> lastSyncDict = new Dictionary<String, String>();
                lastSyncDict.Add("lastSync", lastCompletedSynctimeStamp);
				string json = JsonConvert.SerializeObject(lastSyncDict);
				string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
	            string broadcastResponse = String.Format("Publish_LastSync('USER_DATA_BODY', '{0}')", resultToSendBase64);
    	        GetDeviceInvoke().InvokeMethod(broadcastResponse);
			}
			//
			// Else, if the most recently successful sync time doesn't exist, or is zero (which it is for initial data may be), no need to send it to the UI
			//
            else if (completedTimeString != "0")
            {
            	long lastCompletedSyncTimeStamp;
            	//
				// if the value is a valid date or not, interpret it accordingly
				//
				if (long.TryParse(completedTimeString, out lastCompletedSyncTimeStamp))
				{
					string UIString = null;

					// put the server into .Net Datetime object, contains UTC 
					DateTime serverTime = new DateTime(lastCompletedSyncTimeStamp, DateTimeKind.Utc);

					// convert the server datetime to local time for display
					DateTime localTime = serverTime.ToLocalTime();

					//convert to string for UI
					UIString = localTime.ToString("MM/dd/yyyy") + " " + localTime.ToString("h:mm tt");

					if (UIString != null)
					{
						Dictionary<String, String> lastSyncDict = new Dictionary<String, String>();
						lastSyncDict.Add("lastSync", UIString);
						string json = JsonConvert.SerializeObject(lastSyncDict);
						string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));
						string broadcastResponse = String.Format("Publish_LastSync('USER_DATA_BODY', '{0}')", resultToSendBase64);
						GetDeviceInvoke().InvokeMethod(broadcastResponse);
					}
				}
			}
		}

        /// <summary>
        /// Sends a backen derror message and option to dismiss
        /// </summary>
        public static void BackendErrorMessage(BackendErrorCode errorCode, string errorMessage = "", Boolean errorDisplay = true, string errorTitle = "")
        {
            var errorHandler = new BackendErrorHandler();
            switch (errorCode)
            {
                // An invalid token and an expired session produce the same dialog. It offers
                // Dismiss and Logout, so the user can keep working offline or sign in again.
                case BackendErrorCode.FailedWithInvalidAccessToken:
                case BackendErrorCode.FailedWithExpiredBackendSession:
                    errorHandler.ErrorTitle = AppLexicon.GetCaption(AppCaptionId.BACKEND_ERROR_TITLE_DATA_CONNECTIVITY);
                    errorHandler.ErrorMessage = AppLexicon.GetCaption(AppCaptionId.BACKEND_ERROR_MESSAGE_UNABLE_TO_CONNECT);
                    errorHandler.ErrorButtons = new List<ErrorButton>();
                    var okButton = new ErrorButton
                    {
                        Text = AppLexicon.GetCaption(AppCaptionId.BACKEND_ERROR_BUTTON_OK),
                        Action = ButtonAction.Dismiss,
                    };
                    errorHandler.ErrorButtons.Add(okButton);
                    var logoutButton = new ErrorButton
                    {
                        Text = AppLexicon.GetCaption(AppCaptionId.BACKEND_ERROR_BUTTON_LOGOUT),
                        Action = ButtonAction.Logout,
                    };
                    errorHandler.ErrorButtons.Add(logoutButton);
                    break;

                case BackendErrorCode.Unknown:
                    errorHandler.ErrorTitle = AppLexicon.GetCaption(AppCaptionId.BACKEND_ERROR_TITLE_DATA_CONNECTIVITY);
                    // Only an exactly empty message is replaced by the generic sync-failed
                    // caption. A whitespace or null message is passed through unchanged.
                    if (errorMessage == "")
					{
                    	errorMessage = AppLexicon.GetCaption(AppCaptionId.LOGIN_SYNCHRONIZATION_FAILED);
					}
                    errorHandler.ErrorMessage = errorMessage;
                    errorHandler.ErrorButtons = new List<ErrorButton>();
                    var okButton1 = new ErrorButton
                    {
                        Text = AppLexicon.GetCaption(AppCaptionId.BACKEND_ERROR_BUTTON_OK),
                        Action = ButtonAction.Dismiss,
                    };
                    errorHandler.ErrorButtons.Add(okButton1);
                    break;

                case BackendErrorCode.FailedWithUnableToConnect:
                    errorHandler.ErrorTitle = AppLexicon.GetCaption(AppCaptionId.BACKEND_ERROR_TITLE_DATA_CONNECTIVITY);
                    errorHandler.ErrorMessage = AppLexicon.GetCaption(AppCaptionId.BACKEND_ERROR_MESSAGE_NO_WIRELESS_CONNECTION);
                    errorHandler.ErrorButtons = new List<ErrorButton>();
                    var okButton2 = new ErrorButton
                    {
                        Text = AppLexicon.GetCaption(AppCaptionId.BACKEND_ERROR_BUTTON_OK),
                        Action = ButtonAction.Dismiss,
                    };
                    errorHandler.ErrorButtons.Add(okButton2);
                    break;

                // An invalid mobile user gets only a Logout button. errorDisplay is forced to
                // false whatever the caller passed.
                case BackendErrorCode.FailedWithInvalidMobileUser:
                    errorHandler.ErrorTitle = AppLexicon.GetCaption(AppCaptionId.BACKEND_ERROR_TITLE_DATA_CONNECTIVITY);
                    errorHandler.ErrorMessage = AppLexicon.GetCaption(AppCaptionId.BACKEND_ERROR_MESSAGE_UNABLE_TO_CONNECT);
                    errorHandler.ErrorButtons = new List<ErrorButton>();
                    var logoutButton2 = new ErrorButton
                    {
                        Text = AppLexicon.GetCaption(AppCaptionId.BACKEND_ERROR_BUTTON_LOGOUT),
                        Action = ButtonAction.Logout,
                    };
                    errorHandler.ErrorButtons.Add(logoutButton2);
                    errorDisplay = false;
                    break;

                // Any other code uses the caller's title and message. An empty title falls back to
                // the connectivity caption, and an empty message falls back to "Unknown Error".
                default:
					if (errorTitle == "")
					{
                    	errorTitle = AppLexicon.GetCaption(AppCaptionId.BACKEND_ERROR_TITLE_DATA_CONNECTIVITY);
					}
                    errorHandler.ErrorTitle = errorTitle;
					if (errorMessage == "")
					{
						errorMessage = "Unknown Error";
					}
                    errorHandler.ErrorMessage = errorMessage;
                    errorHandler.ErrorButtons = new List<ErrorButton>();
                    var okButton3 = new ErrorButton
                    {
                        Text = AppLexicon.GetCaption(AppCaptionId.BACKEND_ERROR_BUTTON_OK),
                        Action = ButtonAction.Dismiss,
                    };
                    errorHandler.ErrorButtons.Add(okButton3);
                    break;
            }

            // The timestamp is left empty when errorCode equals the enum's default value.
            // Otherwise it is the device's local time, formatted as "MM/dd/yyyy h:mm tt".
            errorHandler.ErrorTimestamp = errorCode != default(BackendErrorCode) ? DateTime.Now.ToString("MM/dd/yyyy") + " " + DateTime.Now.ToString("h:mm tt") : "";
            // This is applied after the switch so that the override in the invalid-mobile-user
            // case takes effect.
            errorHandler.ErrorDisplay = errorDisplay;

            //Convert to string we can send

            var json = JsonConvert.SerializeObject(errorHandler);
            string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

            //Call Broadcast to Ionic
            String scriptCall = String.Format("Publish_BackendErrorMessage('USER_DATA_BODY', '{0}')", resultToSendBase64);
            GetDeviceInvoke().InvokeMethod(scriptCall);
        }

        public static void BackendNeedToRefreshWarning()
        {
            // The dialog is skipped only when the session flag is exactly "NO". Any other value,
            // including an empty one, goes on to show the warning.
            if (SessionParameter.GetSessionParameter("SESSION_LOGGED_IN").ParameterValue == "NO")
            {
                return;
            }

            // This is only the warning ahead of a data reset. Its button simply dismisses, while
            // BackendNeedToRefresh uses a ResetData button.
            var errorHandler = new BackendErrorHandler()
            {
                ErrorTitle = "Policy Changed",
                ErrorMessage = "<p>WARNING! Data Policy has been changed</p><ol><li> Please save all your unsaved entires in 2 minutes</li><li>Data will be wiped out on this device</li><li>Data will be redownload onto your device and will require login</li></ol>",
                ErrorButtons = new List<ErrorButton>()
            };

            var okButton = new ErrorButton
            {
                Text = AppLexicon.GetCaption(AppCaptionId.BACKEND_ERROR_BUTTON_OK),
                Action = ButtonAction.Dismiss,
            };
            errorHandler.ErrorButtons.Add(okButton);

            errorHandler.ErrorTimestamp = null;
            errorHandler.ErrorDisplay = true;

            var json = JsonConvert.SerializeObject(errorHandler);
            string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

            String scriptCall = String.Format("Publish_BackendErrorMessage('USER_DATA_BODY', '{0}')", resultToSendBase64);
            GetDeviceInvoke().InvokeMethod(scriptCall);
        }

        public static void BackendNeedToRefresh()
        {
            if (SessionParameter.GetSessionParameter("SESSION_LOGGED_IN").ParameterValue == "NO")
            {
                return;
            }

            var errorHandler = new BackendErrorHandler()
            {
                ErrorTitle = "Policy Changed",
                ErrorMessage = "<p>WARNING! Data Policy has been changed</p><ol><li>Data will now be wiped out on this device</li><li>Re-downloading will start immediately and will require login</li></ol>",
                ErrorButtons = new List<ErrorButton>()
            };

            // Pressing OK triggers ResetData, so the dialog cannot be closed without starting the
            // wipe and reload.
            var okButton = new ErrorButton
            {
                Text = AppLexicon.GetCaption(AppCaptionId.BACKEND_ERROR_BUTTON_OK),
                Action = ButtonAction.ResetData,
            };
            errorHandler.ErrorButtons.Add(okButton);

            errorHandler.ErrorTimestamp = null;
            errorHandler.ErrorDisplay = true;

            var json = JsonConvert.SerializeObject(errorHandler);
            string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

            String scriptCall = String.Format("Publish_BackendErrorMessage('USER_DATA_BODY', '{0}')", resultToSendBase64);
            GetDeviceInvoke().InvokeMethod(scriptCall);
        }

        public static void OfflineLogoutWarning()
        {
            if (SessionParameter.GetSessionParameter("SESSION_LOGGED_IN").ParameterValue == "NO")
            {
                return;
            }

            // The interval comes from firm settings and is shown in hours in the message text.
            int offlineLogoutInterval = FirmSettings.GetFirmSettings().cronSettings.OfflineLogoutIntervalHours;
            String offlineLogoutMessage = String.Format("You will be logged out in two minutes.Your firm's security policy requires a device to login after {0} hours of offline access. Please save your work.", offlineLogoutInterval.ToString());

            var errorHandler = new BackendErrorHandler()
            {
                ErrorTitle = "Offline Logout",
                ErrorMessage = offlineLogoutMessage,
                ErrorButtons = new List<ErrorButton>()
            };

            var okButton = new ErrorButton
            {
                Text = AppLexicon.GetCaption(AppCaptionId.BACKEND_ERROR_BUTTON_OK),
                Action = ButtonAction.Dismiss,
            };
            errorHandler.ErrorButtons.Add(okButton);

            errorHandler.ErrorTimestamp = null;
            errorHandler.ErrorDisplay = true;

            var json = JsonConvert.SerializeObject(errorHandler);
            string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

            String scriptCall = String.Format("Publish_BackendErrorMessage('USER_DATA_BODY', '{0}')", resultToSendBase64);
            GetDeviceInvoke().InvokeMethod(scriptCall);
        }

        public static void BackendForceLogout()
        {
            if (SessionParameter.GetSessionParameter("SESSION_LOGGED_IN").ParameterValue == "NO")
            {
                return;
            }

            // No title or message is set. The only content is a Logout action, and display is off,
            // so the receiver logs out without showing a dialog.
            var errorHandler = new BackendErrorHandler()
            {
                ErrorButtons = new List<ErrorButton>()
            };

            var okButton = new ErrorButton
            {
                Text = AppLexicon.GetCaption(AppCaptionId.BACKEND_ERROR_BUTTON_OK),
                Action = ButtonAction.Logout,
            };
            errorHandler.ErrorButtons.Add(okButton);

            errorHandler.ErrorTimestamp = null;
            errorHandler.ErrorDisplay = false; // do not force a dialog, logout can happen in background

            var json = JsonConvert.SerializeObject(errorHandler);
            string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

            String scriptCall = String.Format("Publish_BackendErrorMessage('USER_DATA_BODY', '{0}')", resultToSendBase64);
            GetDeviceInvoke().InvokeMethod(scriptCall);
        }

        public static void WarningAndAction(
              string title = "Warning"
            , string message = "You will be logged out due to server request."
            , ErrorButton button1 = null
            , ErrorButton button2 = null
        )
        {
            // Like the other prompts, this is suppressed only when the session flag is exactly
            // "NO".
            if (SessionParameter.GetSessionParameter("SESSION_LOGGED_IN").ParameterValue == "NO")
            {
                return;
            }

            var errorHandler = new BackendErrorHandler()
            {
                ErrorTitle = title,
                ErrorMessage = message,
                ErrorButtons = new List<ErrorButton>()
            };

            // Buttons are added in argument order and null ones are skipped. When both are null,
            // the dialog is sent with an empty button list.
            if (button1 != null)
            {
                errorHandler.ErrorButtons.Add(button1);
            }

            if (button2 != null)
            {
                errorHandler.ErrorButtons.Add(button2);
            }

            errorHandler.ErrorTimestamp = null;
            errorHandler.ErrorDisplay = true;
            var json = JsonConvert.SerializeObject(errorHandler);
            string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

            String scriptCall = String.Format("Publish_BackendErrorMessage('USER_DATA_BODY', '{0}')", resultToSendBase64);
            GetDeviceInvoke().InvokeMethod(scriptCall);
        }

        public static void LoadingSpinner(string text, string action ="Hide")
        {

            // Spinner updates are dropped while logged out. The default action is "Hide" when none
            // is given.
            if (SessionParameter.GetSessionParameter("SESSION_LOGGED_IN").ParameterValue == "NO")
            {
                return;
            }

            Dictionary<String, String> loadingSpinner = new Dictionary<String, String>();
            loadingSpinner.Add("Text", text);
            loadingSpinner.Add("Action", action);

            String json = JsonConvert.SerializeObject(loadingSpinner);
            string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

            String scriptCall = String.Format("Publish_Loading_Spinner('USER_DATA_BODY', '{0}')", resultToSendBase64);
            GetDeviceInvoke().InvokeMethod(scriptCall);
        }

        public static void NetworkConnection()
        {
            var networkUtility = DependencyService.Get<INetworkUtility>();
            var networkInformation = new Dictionary<String, String>();
            // Online state is sent as the string "True" or "False" from bool.ToString, not as a
            // JSON boolean.
            networkInformation.Add("isOnline", networkUtility.DeviceHasNetworkConnection().ToString());
            String json = JsonConvert.SerializeObject(networkInformation);
            string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

            String scriptCall = String.Format("Publish_NetworkConnection('USER_DATA_BODY', '{0}')", resultToSendBase64);
            GetDeviceInvoke().InvokeMethod(scriptCall);
        }

        public static void ExternalTypeReady()
        {
            // The payload is always an empty JSON object, "{}". Only the call itself matters to
            // the receiver.
            String json = JsonConvert.SerializeObject(new Dictionary<String, String>());
            string resultToSendBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(json));

            String scriptCall = String.Format("Publish_ExternalTypes('USER_DATA_BODY', '{0}')", resultToSendBase64);
            GetDeviceInvoke().InvokeMethod(scriptCall);
        }
    }
}
