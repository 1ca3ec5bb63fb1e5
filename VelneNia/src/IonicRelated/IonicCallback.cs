/*
 * Sends results from the native side to the hybrid client as command strings shaped like function
 * calls, which are handed to an IDeviceInvoke implementation resolved lazily through Xamarin.Forms
 * DependencyService. Every message takes the same path: values go into a string-to-string
 * dictionary, Json.NET serializes it, the JSON is UTF-8 encoded and then Base64 encoded, and the
 * Base64 text is placed as a single-quoted argument in a call such as AddNoteCallback('...').
 * Single results go straight to a handler named after the operation. Lists are split into pages of
 * maxListSize items and sent to HandleCallbackResponse, and each page carries a responseType
 * naming the handler, a finished flag and sometimes a reset flag. The paged senders hand their
 * work to ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay with a delay of 0. The only shared
 * state is the static page size and the cached IDeviceInvoke.
 */
using System;
using System.Collections.Generic;
using VelneNia.DependencyInterfaces;
using System.Text;
using System.Linq;
using VelneNia.DataAccessLayer;
using Xamarin.Forms;
using VelneNia.ViewModels;
using Newtonsoft.Json;
using VelneNia.Utilities;
using System.Threading.Tasks;
using System.Diagnostics;
namespace VelneNia.IonicRelated {
    /// <summary>
    /// Holds no instance state. The static page size and the cached IDeviceInvoke are the only
    /// state, and every sender reads them, including work that runs through the ThreadUtils helper.
    /// </summary>
    public static class IonicCallback
    {
        /// <summary>
        /// Single-list pagers take whole pages of this size. GetAssociatedContacts,
        /// GetContactsForMatter and GetMattersForContact use maxListSize / 2, which is 10 with
        /// integer division, from each list. The value must stay positive, and at least 2 for the
        /// halved form, or index never grows and the do-while loops never reach done.
        /// </summary>
        static int maxListSize = 20;//this determines how many results will be sent at a time from the app to the client (hybrid side).

        /// <summary>
        /// This field is public, so an implementation assigned before the first send is used as is.
        /// GetDeviceInvoke only asks DependencyService while the field is still null, and every
        /// sender in this class goes through GetDeviceInvoke instead of reading the field directly.
        /// </summary>
        public static IDeviceInvoke OnDeviceInvoke = null;

        /// <summary>
        /// Resolves the platform implementation the first time it is needed and caches it in
        /// OnDeviceInvoke, so later sends skip the DependencyService lookup.
        /// </summary>
        public static IDeviceInvoke GetDeviceInvoke ()
        {

            // If DependencyService yields null, the field stays null and the next call tries the
            // lookup again.
            if (OnDeviceInvoke == null) {
                OnDeviceInvoke = DependencyService.Get<IDeviceInvoke> ();
                return OnDeviceInvoke;
            } else {

                return OnDeviceInvoke;
            }
        }

        /// <summary>
        /// Only CallPhone, SendEmail and SendSMS use this helper. The other methods repeat the same
        /// serialize, UTF-8 encode and Base64 encode steps inline, so their output is the same.
        /// </summary>
        private static string ConvertDictToBase64JSON(Dictionary<string, string> data)
        {
            string dataAsJSON;
            string dataAsJSONBase64;
            dataAsJSON = JsonConvert.SerializeObject(data);
            // Base64 output uses only letters, digits, '+', '/' and '=', so it cannot close the
            // single-quoted argument it is placed in. It also contains no braces that
            // string.Format would treat as placeholders.
            dataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataAsJSON));
            return dataAsJSONBase64;
        }

        /// <summary>
        /// The type parameter is named dynamic, so inside this method that word means the element
        /// type of the list passed in, not the C# dynamic keyword. Callers pass
        /// List&lt;Contact&gt;, List&lt;Calendar&gt; and similar lists, and the compiler infers the
        /// type. Each page goes to HandleCallbackResponse, and responseType tells the receiver
        /// which handler the page is for.
        /// </summary>
        private static void SendPaginatedCallbacks<dynamic>(List<dynamic> list, string responseType, bool reset)
        {
            ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(() =>
            {
                try
                {
                    // A null list is treated like an empty one, so the receiver still gets exactly
                    // one message, with empty results and finished True.
                    if (list == null)
                    {
                        list = new List<dynamic> { };
                    }

                    int index = 0;
                    bool done = false;

                    // A do-while loop sends at least one message, even for an empty list. With 45
                    // items, index 0 sends items 0 to 19 (done is false because 20 < 45), index 20
                    // sends items 20 to 39 (40 < 45), and index 40 sends items 40 to 44 with done
                    // true because 60 >= 45. With 0 items the first pass sets done to true, and
                    // GetRange(0, 0) yields an empty page.
                    do
                    {
                        // done is worked out before the slice, so the page being built already
                        // carries the flag that says it is the last one.
                        done = (index + maxListSize >= list.Count);

                        // Math.Min limits the count to the items left, so the last page is shorter
                        // rather than reaching past the end of the list.
                        List<dynamic> listSubset = list.GetRange(index, Math.Min(maxListSize, list.Count - index));

                        Dictionary<string, string> data = new Dictionary<string, string>();
                        // results holds the page as JSON text stored as a string inside the outer
                        // JSON object, so the receiver has to parse it a second time after
                        // decoding.
                        data.Add("results", JsonConvert.SerializeObject(listSubset));
                        // bool.ToString gives "True" or "False" with a capital first letter. That
                        // is the spelling the receiver sees in finished and reset.
                        data.Add("finished", done.ToString());
                        data.Add("responseType", responseType);

                        // Only the first page gets the reset key; the flag is then cleared, so
                        // later pages leave the key out entirely. Callers pass !result, so the
                        // first page carries reset exactly when their result was false.
                        if (reset)
                        {
                            data.Add("reset", reset.ToString());
                            reset = false;
                        }

                        string dataAsJSON = JsonConvert.SerializeObject(data);
                        string dataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataAsJSON));

                        // string.Format gets the already joined text and no arguments. The fixed
                        // text and the Base64 part contain no braces, so the string comes back
                        // unchanged.
                        var commandString = string.Format("HandleCallbackResponse('" + dataAsJSONBase64 + "')");
                        GetDeviceInvoke().InvokeMethod(commandString);

                        index += maxListSize;
                    } while (!done);
                }
                catch (Exception)
                {
                    // Any exception while building or sending pages stops the remaining pages and
                    // asks the client to hide its spinner. Pages already sent are not recalled.
                    HideSpinner();
                }

            } ,0);
        }

        private static void SendActivitiesCallback(bool result, Activity activities, string responseType)
        {
            ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(() =>
            {
                // isNew stays true only when all five lists were null or empty. It becomes the
                // reset value of the closing message, so an activity with no items still gives the
                // receiver reset True.
                bool isNew = true;
                bool done = false;

                // index is shared by the five blocks and set back to 0 before each list, so every
                // list is sliced from its own start.
                int index = 0;
                if (activities.calendars != null && activities.calendars.Count > 0)
                {
                    index = 0;
                    do
                    {
                        isNew = false;
                        // done only ends the loop for this list. It is not sent, because list
                        // pages always say finished False.
                        done = (index + maxListSize >= activities.calendars.Count);

                        List<Calendar> listSubset = activities.calendars.GetRange(index, Math.Min(maxListSize, activities.calendars.Count - index));

                        Dictionary<string, string> data = new Dictionary<string, string>();
                        data.Add("results", JsonConvert.SerializeObject(listSubset));
                        // Even the last page of the last non-empty list says False here. Only the
                        // closing message built after all lists marks the end.
                        data.Add("finished", false.ToString());
                        data.Add("responseType", responseType);
                        data.Add("listType", "calendars");

                        // result serves as a one-shot flag across all five lists. If it arrives
                        // false, the first page sent from any list carries reset True, then result
                        // is set true so no later page does. Example: result false, 25 calendars,
                        // 3 notes, nothing else: calendars 0 to 19 carry reset; calendars 20 to 24
                        // and notes 0 to 2 do not. The closing message says reset False, because
                        // isNew was cleared.
                        if (!result)
                        {
                            data.Add("reset", true.ToString());
                            result = true;
                        }

                        string dataAsJSON = JsonConvert.SerializeObject(data);
                        string dataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataAsJSON));

                        var commandString = string.Format("HandleCallbackResponse('" + dataAsJSONBase64 + "')");
                        GetDeviceInvoke().InvokeMethod(commandString);

                        index += maxListSize;
                    } while (!done);
                }

                // Notes are paged the same way as calendars, restarting at index 0 and tagged
                // "notes".
                if (activities.notes != null && activities.notes.Count > 0)
                {
                    index = 0;
                    do
                    {
                        isNew = false;
                        done = (index + maxListSize >= activities.notes.Count);

                        List<Note> listSubset = activities.notes.GetRange(index, Math.Min(maxListSize, activities.notes.Count - index));

                        Dictionary<string, string> data = new Dictionary<string, string>();
                        data.Add("results", JsonConvert.SerializeObject(listSubset));
                        data.Add("finished", false.ToString());
                        data.Add("responseType", responseType);
                        data.Add("listType", "notes");

                        if (!result)
                        {
                            data.Add("reset", true.ToString());
                            result = true;
                        }

                        string dataAsJSON = JsonConvert.SerializeObject(data);
                        string dataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataAsJSON));

                        var commandString = string.Format("HandleCallbackResponse('" + dataAsJSONBase64 + "')");
                        GetDeviceInvoke().InvokeMethod(commandString);

                        index += maxListSize;
                    } while (!done);
                }

                if (activities.todos != null && activities.todos.Count > 0)
                {
                    index = 0;
                    do
                    {
                        isNew = false;
                        done = (index + maxListSize >= activities.todos.Count);

                        List<ToDos> listSubset = activities.todos.GetRange(index, Math.Min(maxListSize, activities.todos.Count - index));

                        Dictionary<string, string> data = new Dictionary<string, string>();
                        data.Add("results", JsonConvert.SerializeObject(listSubset));
                        data.Add("finished", false.ToString());
                        data.Add("responseType", responseType);
                        data.Add("listType", "todos");

                        if (!result)
                        {
                            data.Add("reset", true.ToString());
                            result = true;
                        }

                        string dataAsJSON = JsonConvert.SerializeObject(data);
                        string dataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataAsJSON));

                        var commandString = string.Format("HandleCallbackResponse('" + dataAsJSONBase64 + "')");
                        GetDeviceInvoke().InvokeMethod(commandString);

                        index += maxListSize;
                    } while (!done);
                }

                if (activities.calls != null && activities.calls.Count > 0)
                {
                    index = 0;
                    do
                    {
                        isNew = false;
                        done = (index + maxListSize >= activities.calls.Count);

                        List<Call> listSubset = activities.calls.GetRange(index, Math.Min(maxListSize, activities.calls.Count - index));

                        Dictionary<string, string> data = new Dictionary<string, string>();
                        data.Add("results", JsonConvert.SerializeObject(listSubset));
                        data.Add("finished", false.ToString());
                        data.Add("responseType", responseType);
                        data.Add("listType", "calls");

                        if (!result)
                        {
                            data.Add("reset", true.ToString());
                            result = true;
                        }

                        string dataAsJSON = JsonConvert.SerializeObject(data);
                        string dataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataAsJSON));

                        var commandString = string.Format("HandleCallbackResponse('" + dataAsJSONBase64 + "')");
                        GetDeviceInvoke().InvokeMethod(commandString);

                        index += maxListSize;
                    } while (!done);
                }

                // Tasks are the last list, with the same paging, tagged "tasks".
                if (activities.tasks != null && activities.tasks.Count > 0)
                {
                    index = 0;
                    do
                    {
                        isNew = false;
                        done = (index + maxListSize >= activities.tasks.Count);

                        List<Task> listSubset = activities.tasks.GetRange(index, Math.Min(maxListSize, activities.tasks.Count - index));

                        Dictionary<string, string> data = new Dictionary<string, string>();
                        data.Add("results", JsonConvert.SerializeObject(listSubset));
                        data.Add("finished", false.ToString());
                        data.Add("responseType", responseType);
                        data.Add("listType", "tasks");

                        if (!result)
                        {
                            data.Add("reset", true.ToString());
                            result = true;
                        }

                        string dataAsJSON = JsonConvert.SerializeObject(data);
                        string dataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataAsJSON));

                        var commandString = string.Format("HandleCallbackResponse('" + dataAsJSONBase64 + "')");
                        GetDeviceInvoke().InvokeMethod(commandString);

                        index += maxListSize;
                    } while (!done);
                }

                // The closing message has no listType and always carries the reset key, unlike
                // list pages, where the key appears at most once in the whole sequence.
                Dictionary<string, string> doneData = new Dictionary<string, string>();
                doneData.Add("results", JsonConvert.SerializeObject(new List<Object> { }));
                doneData.Add("finished", true.ToString());
                doneData.Add("reset", isNew.ToString());
                doneData.Add("responseType", responseType);

                string finishedDataAsJSON = JsonConvert.SerializeObject(doneData);
                string finishedDataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(finishedDataAsJSON));

                string finishedCommandString = string.Format("HandleCallbackResponse('" + finishedDataAsJSONBase64 + "')");
                // This call runs after every list page, so the receiver sees finished True only
                // once, at the very end.
                GetDeviceInvoke().InvokeMethod(finishedCommandString);
            },0);
        }

        /// <summary>
        /// Sends the current local time to EnteredForegroundHandler. It runs on the calling thread,
        /// unlike the paged senders.
        /// </summary>
        public static void EnteredForeground()
        {
            DateTime endTime = DateTime.Now;

            // The "o" format is the round-trip ISO 8601 form. DateTime.Now has Local kind, so the
            // text includes the local UTC offset.
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "endTime", endTime.ToString("o") },
            };

            string endTimeAsJson = JsonConvert.SerializeObject(data);
            string endTimeAsJsonBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(endTimeAsJson));

            string commandString = string.Format("EnteredForegroundHandler('" + endTimeAsJsonBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Sends two Base64 arguments to LoginCallback, so unlike most methods here it uses real
        /// {0} and {1} placeholders in string.Format. If the login succeeded, it then starts the
        /// IonicBroadcast sends, always after LoginCallback has been invoked.
        /// </summary>
        public static void Login(bool loginResult, string username, ErrorHandler loginErrors, string appOperator = "")
        {
            // loggedIn is sent in lower case as "true" or "false", while the other methods in this
            // class send bool values as "True" or "False".
            string loginResultAsString = loginResult.ToString().ToLower();

            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "loggedIn", loginResultAsString },
                { "username", username },
                { "appOperator", appOperator }
            };

            string loginResponseJSON = JsonConvert.SerializeObject(data);
            string loginResponseBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(loginResponseJSON));

            // The ErrorHandler object is serialized as its own JSON document and sent as the
            // second argument. A null loginErrors becomes the JSON text null.
            string errorsAsJSON = JsonConvert.SerializeObject(loginErrors);
            string errorsAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(errorsAsJSON));

            string commandString = string.Format("LoginCallback('{0}', '{1}')", loginResponseBase64, errorsAsBase64);
            GetDeviceInvoke().InvokeMethod(commandString);

            // No broadcasts are sent when login failed. On success they run in the order written,
            // starting with LastSync(null).
            if (loginResult)
            {
                IonicBroadcast.LastSync(null);
                IonicBroadcast.Settings();
                IonicBroadcast.Employees();
                IonicBroadcast.Matters();
                IonicBroadcast.Contacts();
                IonicBroadcast.Calendars();
                IonicBroadcast.TimeCards();
                IonicBroadcast.ToDos();
                IonicBroadcast.Notes();
                IonicBroadcast.Calls();
            }

        }

        /// <summary>
        /// Keys are sent exactly as spelled: "result", "IsLoggedIn" with a capital I, and
        /// "appOperator". JSON keys are case-sensitive, so the receiver must use the same
        /// spellings. appOperator is an empty string when the caller leaves it out.
        /// </summary>
        public static void IsReady(bool result,bool isLoggedIn,string appOperator = "")
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "IsLoggedIn",isLoggedIn.ToString() },
                { "appOperator",appOperator }
            };

            string contactDetailAsJSON = JsonConvert.SerializeObject(data);
            string contactDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(contactDetailAsJSON));

            string commandString = string.Format("IsReadyCallback('" + contactDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// syncInterval is passed through as text, and a null value is written as JSON null. result
        /// is sent as "True" or "False".
        /// </summary>
        public static void GetSyncInterval(bool result, string syncInterval)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                {"syncInterval",syncInterval}
            };

            string contactDetailAsJSON = JsonConvert.SerializeObject(data);
            string contactDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(contactDetailAsJSON));

            string commandString = string.Format("GetSyncIntervalCallback('" + contactDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// contact is placed in the payload as a string value. Whatever text the caller passes
        /// reaches the receiver as a quoted string, not as a nested object, and must be parsed
        /// there if it holds JSON.
        /// </summary>
        public static void AddContact(bool result, string contact)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                {"contact", contact }
            };

            string contactDetailAsJSON = JsonConvert.SerializeObject(data);
            string contactDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(contactDetailAsJSON));

            string commandString = string.Format("AddContactCallback('" + contactDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Same payload shape as AddContact; only the handler name EditContactCallback differs.
        /// </summary>
        public static void EditContact(bool result, string contact)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                {"contact", contact }
            };

            string contactDetailAsJSON = JsonConvert.SerializeObject(data);
            string contactDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(contactDetailAsJSON));

            string commandString = string.Format("EditContactCallback('" + contactDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        public static void DeleteContact (string contactId, bool result, bool isPrimaryContact)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "Identifier", contactId.ToString() },
                { "result", result.ToString() },
                { "isPrimaryContact", isPrimaryContact.ToString() }
            };

            string contactDetailAsJSON = JsonConvert.SerializeObject(data);
            string contactDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(contactDetailAsJSON));

            string commandString = string.Format("DeleteContactCallback('" + contactDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Uses the lowercase key "identifier", unlike the capitalized "Identifier" in
        /// DeleteContact and the other delete methods. Because JSON keys are case-sensitive, the
        /// receiver has to read each spelling separately.
        /// </summary>
        public static void DeleteRelation(string identifier, bool result)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "identifier", identifier },
                { "result", result.ToString() }
            };

            string contactDetailAsJSON = JsonConvert.SerializeObject(data);
            string contactDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(contactDetailAsJSON));

            string commandString = string.Format("DeleteRelationCallback('" + contactDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// The Contact is serialized to JSON first, and that text is stored as a string value, so
        /// the outer JSON holds the contact as an escaped string that the receiver parses again. A
        /// null contact becomes the text "null".
        /// </summary>
        public static void GetContactDetail (bool result, Contact contact)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "contact", JsonConvert.SerializeObject(contact) }
            };

            string contactDetailAsJSON = JsonConvert.SerializeObject(data);
            string contactDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(contactDetailAsJSON));

            string commandString = string.Format("GetContactDetailCallback('" + contactDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Sends under the keys fileName and contactImage. The overload that takes a bool result
        /// sends to the same GetContactImageCallback under the keys result, image and fileName, so
        /// that handler receives two payload shapes.
        /// </summary>
        public static void GetContactImage(string fileName, string contactImage)
        {
            Dictionary<string, string> contactImageData = new Dictionary<string, string>()
            {
                {"fileName",fileName.ToString()},
                {"contactImage", contactImage.ToString()}
            };

            string contactImageDataAsJSON = JsonConvert.SerializeObject(contactImageData);
            string contactImageDataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(contactImageDataAsJSON));

            string commandString = string.Format("GetContactImageCallback('" + contactImageDataAsJSONBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// imageB64 is wrapped in JSON and Base64 encoded again. The receiver decodes the outer
        /// layer first, and if the value was itself Base64 text it gets that text back unchanged.
        /// </summary>
        public static void GetMedia(string imageB64)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "imageB64", imageB64.ToString() }
            };

            string contactImageDataAsJSON = JsonConvert.SerializeObject(data);
            string contactImageDataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(contactImageDataAsJSON));

            string commandString = string.Format("GetMediaCallback('" + contactImageDataAsJSONBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Takes the list before the flag. It negates result, so the first page is marked reset
        /// when result was false.
        /// </summary>
        public static void SearchContact (List<Contact> contacts, bool result)
        {
            SendPaginatedCallbacks(contacts, "SearchContactCallback", !result);
        }

        /// <summary>
        /// Pages two lists together, up to maxListSize / 2 (10) items from each per message, under
        /// the keys contacts and associations. Both lists are sliced from the same index, and done
        /// looks only at contacts.Count. Example with 15 contacts: index 0 gives done false because
        /// 10 &lt; 15; index 10 gives done true because 20 &gt;= 15 and sends contacts 10 to 14.
        /// </summary>
        public static void GetAssociatedContacts(bool result, List<Contact> contacts, List<TangoRelation> associatedContacts, string contactId)
        {

            ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(() =>
            {
                int index = 0;
                bool done = false;

                do
                {
                    // With no contacts, the first pass already has done true (0 + 10 >= 0), so
                    // exactly one message goes out.
                    done = (index + (maxListSize / 2) >= contacts.Count);

                    List<Contact> listSubsetOne = contacts.GetRange(index, Math.Min((maxListSize / 2), contacts.Count - index));
                    List<TangoRelation> listSubsetTwo = associatedContacts.GetRange(index, Math.Min((maxListSize / 2), associatedContacts.Count - index));

                    Dictionary<string, string> data = new Dictionary<string, string>();
                    data.Add("contacts", JsonConvert.SerializeObject(listSubsetOne));
                    data.Add("associations", JsonConvert.SerializeObject(listSubsetTwo));
                    data.Add("contactId", contactId);
                    data.Add("finished", done.ToString());
                    data.Add("responseType", "GetAssociatedContactsCallback");

                    // Only the first message carries reset, and only when result arrived false;
                    // setting result to true keeps it off later pages.
                    if (!result)
                    {
                        data.Add("reset", true.ToString());
                        result = true;
                    }


                    string dataAsJSON = JsonConvert.SerializeObject(data);
                    string dataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataAsJSON));

                    var commandString = string.Format("HandleCallbackResponse('" + dataAsJSONBase64 + "')");
                    GetDeviceInvoke().InvokeMethod(commandString);

                    // The step is half the page size, matching the slice length used for both
                    // lists.
                    index += (maxListSize / 2);
                } while (!done);
            },0);

        }


        /// <summary>
        /// Pages projects like SendPaginatedCallbacks, but adds contactId to each page, reports
        /// under GetProjectsCallback, and uses result directly as the one-shot reset trigger. The
        /// page arithmetic is the same: 45 projects go out as 20, 20 and 5.
        /// </summary>
        public static void GetProjectRelations(bool result, List<Project> projects, string contactId)
        {
            ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(() =>
            {
                int index = 0;
                bool done = false;

                do
                {
                    done = (index + maxListSize >= projects.Count);

                    List<Project> listSubset = projects.GetRange(index, Math.Min(maxListSize, projects.Count - index));

                    Dictionary<string, string> data = new Dictionary<string, string>();
                    data.Add("projects", JsonConvert.SerializeObject(listSubset));
                    data.Add("contactId", contactId);
                    data.Add("finished", done.ToString());
                    data.Add("responseType", "GetProjectsCallback");

                    if (!result)
                    {
                        data.Add("reset", true.ToString());
                        result = true;
                    }

                    string dataAsJSON = JsonConvert.SerializeObject(data);
                    string dataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataAsJSON));

                    var commandString = string.Format("HandleCallbackResponse('" + dataAsJSONBase64 + "')");
                    GetDeviceInvoke().InvokeMethod(commandString);

                    index += maxListSize;
                } while (!done);
            },0);
        }

        /// <summary>
        /// Sends the whole list in one message to GetContactsCallback, without paging and without
        /// HandleCallbackResponse, though it runs through the same ThreadUtils helper. Here result
        /// is sent as its own key rather than turned into a reset flag.
        /// </summary>
        public static void GetContactRelations(bool result, List<Contact> contacts, string contactId)
        {

            ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(() =>
            {
                Dictionary<string, string> data = new Dictionary<string, string>()
                {
                    { "result", result.ToString() },
                    { "contacts", JsonConvert.SerializeObject(contacts) },
                    { "contactId", contactId },
                };

                string contactRelationsAsJSON = JsonConvert.SerializeObject(data);
                string contactRelationsAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(contactRelationsAsJSON));

                string commandString = string.Format("GetContactsCallback('" + contactRelationsAsJSONBase64 + "')");
                GetDeviceInvoke().InvokeMethod(commandString);
            },0);
        }

        /// <summary>
        /// This and the wrappers below differ only in the list type and the responseType the
        /// receiver routes on. Each negates result, so the first page is marked reset when result
        /// was false.
        /// </summary>
        public static void GetCalendarRelations(bool result, List<Calendar> calendars)
        {
            SendPaginatedCallbacks(calendars, "GetAppointmentsCallback", !result);
        }

        /// <summary>
        /// Same paging as GetCalendarRelations, sent under GetCalendarsForContactCallback.
        /// </summary>
        public static void GetCalendarsForContact(bool result, List<Calendar> calendars)
        {
            SendPaginatedCallbacks(calendars, "GetCalendarsForContactCallback", !result);
        }

        public static void GetNoteRelations(bool result, List<Note> notes)
        {
            SendPaginatedCallbacks(notes, "GetNotesCallback", !result);
        }

        public static void GetToDosRelations(bool result, List<ToDos> todos)
        {
            SendPaginatedCallbacks(todos, "GetToDosCallback", !result);
        }

        public static void GetCallRelations(bool result, List<Call> calls)
        {
            SendPaginatedCallbacks(calls, "GetCallsCallback", !result);
        }

        /// <summary>
        /// Time cards use the same paging, reported under GetRelatedTimeCardsCallback.
        /// </summary>
        public static void GetTimeCardRelations(bool result, List<TimeCard> timecards)
        {
            SendPaginatedCallbacks(timecards, "GetRelatedTimeCardsCallback", !result);
        }

        /// <summary>
        /// The list holds TangoRelation entries, reported under GetRelatedGroupsCallback.
        /// </summary>
        public static void GetUserGroupRelations(bool result, List<TangoRelation> usergroups)
        {
            SendPaginatedCallbacks(usergroups, "GetRelatedGroupsCallback", !result);
        }

        /// <summary>
        /// Sends the same responseType, GetRelatedCalendarsCallback, as
        /// GetActivityToCalendarRelations, so the receiver cannot tell the two apart by that field.
        /// </summary>
        public static void GetCalendarToCalendarRelations(bool result, List<Calendar> calendars)
        {
            SendPaginatedCallbacks(calendars, "GetRelatedCalendarsCallback", !result);
        }

        public static void GetActivityToCalendarRelations(bool result, List<Calendar> calendars)
        {
            SendPaginatedCallbacks(calendars, "GetRelatedCalendarsCallback", !result);
        }

        /// <summary>
        /// timeSpan uses TimeSpan's default constant format, for example 00:05:30 for five and a
        /// half minutes. startTime and endTime use the "o" round-trip format, which adds an offset
        /// for Local kind, a Z for Utc kind, and nothing for Unspecified kind.
        /// </summary>
        public static void CallPhone (bool result, string phoneNumber, string props, TimeSpan timeSpan, DateTime startTime, DateTime endTime)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                {"result", result.ToString() },
                {"phoneNumber", phoneNumber },
                {"props", props},
                {"timeSpan", timeSpan.ToString() },
                {"startTime", startTime.ToString("o") },
                {"endTime", endTime.ToString("o") },
            };

            // Goes through ConvertDictToBase64JSON, which yields the same Base64 JSON that the
            // inline steps in other methods produce.
            string dataAsJSONBase64 = ConvertDictToBase64JSON(data);

            string commandString = string.Format("CallPhoneCallback('" + dataAsJSONBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Same shape as CallPhone, with emailAddress in place of phoneNumber, sent to
        /// SendEmailCallback.
        /// </summary>
        public static void SendEmail(bool result, string emailAddress, string props, TimeSpan timeSpan, DateTime startTime, DateTime endTime)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                {"result", result.ToString() },
                {"emailAddress", emailAddress },
                {"props", props},
                {"timeSpan", timeSpan.ToString() },
                {"startTime", startTime.ToString("o") },
                {"endTime", endTime.ToString("o") },
            };

            string dataAsJSONBase64 = ConvertDictToBase64JSON(data);

            string commandString = string.Format("SendEmailCallback('" + dataAsJSONBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Same shape as CallPhone, including the key phoneNumber, sent to SendSMSCallback.
        /// </summary>
        public static void SendSMS(bool result, string phoneNumber, string props, TimeSpan timeSpan, DateTime startTime, DateTime endTime)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                {"result", result.ToString() },
                {"phoneNumber", phoneNumber },
                { "props", props },
                {"timeSpan", timeSpan.ToString() },
                {"startTime", startTime.ToString("o") },
                {"endTime", endTime.ToString("o") },
            };

            string dataAsJSONBase64 = ConvertDictToBase64JSON(data);

            string commandString = string.Format("SendSMSCallback('" + dataAsJSONBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// This overload sends result, image and fileName to GetContactImageCallback. The
        /// string-only overload uses the key contactImage instead of image and sends no result.
        /// </summary>
        public static void GetContactImage(bool result, string image, string fileName)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "image", image },
                {"fileName", fileName }
            };

            string dataAsJSON = JsonConvert.SerializeObject(data);
            string dataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataAsJSON));

            string commandString = string.Format("GetContactImageCallback('" + dataAsJSONBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Uses the plural key "results", unlike the "result" key in the other single-value
        /// callbacks.
        /// </summary>
        public static void ContactAccountNumberIsUnique(bool results)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "results", results.ToString() }
            };

            string dataAsJSON = JsonConvert.SerializeObject(data);
            string dataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataAsJSON));

            string commandString = string.Format("ContactAccountNumberIsUniqueCallback('" + dataAsJSONBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        public static void PhoneCallAdded(bool result, int errorCode, string errorMessage)
        {
        }

        public static void PhoneCallUpdated(bool result, int errorCode, string errorMessage)
        {
        }

        public static void PhoneCallDeleted(bool result, int errorCode, string errorMessage)
        {
        }

        /// <summary>
        /// timecard is passed through as a string value, like the contact in AddContact, so any
        /// JSON inside it arrives as escaped text.
        /// </summary>
        public static void AddTimeCard(bool result, string timecard)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "timecard", timecard }
            };

            string timecardDetailAsJSON = JsonConvert.SerializeObject(data);
            string timecardDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(timecardDetailAsJSON));

            string commandString = string.Format("AddTimeCardCallback('" + timecardDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Same payload shape as AddTimeCard, sent to EditTimeCardCallback.
        /// </summary>
        public static void EditTimeCard(bool result, string timecard)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                {"timecard", timecard }
            };

            string timecardDetailAsJSON = JsonConvert.SerializeObject(data);
            string timecardDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(timecardDetailAsJSON));

            string commandString = string.Format("EditTimeCardCallback('" + timecardDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// The id is sent under "Identifier", the key shared by most delete callbacks.
        /// </summary>
        public static void DeleteTimeCard (bool result, string mobileID)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "Identifier", mobileID  }
            };

            string timecardDetailAsJSON = JsonConvert.SerializeObject(data);
            string timecardDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(timecardDetailAsJSON));

            string commandString = string.Format("DeleteTimeCardCallback('" + timecardDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Negates result, so the first page of time cards is marked reset when result was false.
        /// </summary>
        public static void SearchTimeCard(bool result, List<TimeCard> timecards)
        {
            SendPaginatedCallbacks(timecards, "SearchTimeCardCallback", !result);
        }

        /// <summary>
        /// The key is "timeCard" with a capital C, while AddTimeCard and EditTimeCard use
        /// "timecard". The object is serialized twice, as in the other detail methods.
        /// </summary>
        public static void GetTimeCardDetail(bool result, TimeCard timeCard)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                {"result", result.ToString() },
                {"timeCard", JsonConvert.SerializeObject(timeCard) }
            };

            string timecardDetailAsJSON = JsonConvert.SerializeObject(data);
            string timecardDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(timecardDetailAsJSON));

            string commandString = string.Format("GetTimeCardDetailCallback('" + timecardDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// The whole list goes out in one message without paging. workCodes is JSON text nested
        /// inside the outer JSON, and a null list becomes the text "null".
        /// </summary>
        public static void GetWorkCodes(bool result, List<WorkCode> workcodes)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "workCodes", JsonConvert.SerializeObject(workcodes) }
            };

            string workcodeAsJSON = JsonConvert.SerializeObject(data);
            string workcodeAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(workcodeAsJSON));

            string commandString = string.Format("GetWorkCodesCallback('" + workcodeAsJSONBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// externalEntityType is sent back alongside the list. The list is nested as JSON text and
        /// not paged.
        /// </summary>
        public static void GetExternalTypes(bool result, List<ExternalTypes> externaltypes, string externalEntityType)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "externalTypes", JsonConvert.SerializeObject(externaltypes) },
                {"externalEntityType", externalEntityType.ToString() }
            };

            string entitylistAsJSON = JsonConvert.SerializeObject(data);
            string entitylistAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(entitylistAsJSON));

            string commandString = string.Format("GetExternalTypesCallback('" + entitylistAsJSONBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// note is passed through as a string value and reaches the receiver as text.
        /// </summary>
        public static void AddNote(bool result, string note)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                {"note", note }
            };

            string noteDetailAsJSON = JsonConvert.SerializeObject(data);
            string noteDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(noteDetailAsJSON));

            string commandString = string.Format("AddNoteCallback('" + noteDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Same payload shape as AddNote, sent to EditNoteCallback.
        /// </summary>
        public static void EditNote(bool result, string note)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                {"result", result.ToString() },
                { "note", note }
            };

            string noteDetailAsJSON = JsonConvert.SerializeObject(data);
            string noteDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(noteDetailAsJSON));

            string commandString = string.Format("EditNoteCallback('" + noteDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// The id goes out under "Identifier" to DeleteNoteCallback.
        /// </summary>
        public static void DeleteNote(bool result, string mobileID)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "Identifier", mobileID }
            };

            string noteDetailAsJSON = JsonConvert.SerializeObject(data);
            string noteDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(noteDetailAsJSON));

            string commandString = string.Format("DeleteNoteCallback('" + noteDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Negates result, so the first page is marked reset when result was false.
        /// </summary>
        public static void SearchNote(bool result, List<Note> notes)
        {
            SendPaginatedCallbacks(notes, "SearchNoteCallback", !result);
        }

        /// <summary>
        /// The Note is nested as JSON text under "note"; a null note becomes the text "null".
        /// </summary>
        public static void GetNoteDetail(bool result, Note note)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "note", JsonConvert.SerializeObject(note) }
            };

            string noteDetailAsJSON = JsonConvert.SerializeObject(data);
            string noteDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(noteDetailAsJSON));

            string commandString = string.Format("GetNoteDetailCallback('" + noteDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        public static void AddToDo(bool result, string todo)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                {"todo", todo }
            };

            string todoDetailAsJSON = JsonConvert.SerializeObject(data);
            string todoDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(todoDetailAsJSON));

            string commandString = string.Format("AddToDoCallback('" + todoDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Same payload shape as AddToDo, sent to EditToDoCallback.
        /// </summary>
        public static void EditToDo(bool result, string todo)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "todo", todo }
            };

            string todoDetailAsJSON = JsonConvert.SerializeObject(data);
            string todoDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(todoDetailAsJSON));

            string commandString = string.Format("EditToDoCallback('" + todoDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// The id goes out under "Identifier" to DeleteToDoCallback.
        /// </summary>
        public static void DeleteToDo(bool result, string mobileID)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "Identifier", mobileID }
            };

            string todoDetailAsJSON = JsonConvert.SerializeObject(data);
            string todoDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(todoDetailAsJSON));

            string commandString = string.Format("DeleteToDoCallback('" + todoDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Negates result, so the first page is marked reset when result was false.
        /// </summary>
        public static void SearchToDo(bool result, List<ToDos> todos)
        {
            SendPaginatedCallbacks(todos, "SearchToDoCallback", !result);
        }

        public static void GetToDoDetail(bool result, ToDos todo)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "todo", JsonConvert.SerializeObject(todo) }
            };

            string todoDetailAsJSON = JsonConvert.SerializeObject(data);
            string todoDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(todoDetailAsJSON));

            string commandString = string.Format("GetToDoDetailCallback('" + todoDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// call is passed through as a string value to AddCallCallback.
        /// </summary>
        public static void AddCall(bool result, string call)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                {"call", call }
            };

            string callDetailAsJSON = JsonConvert.SerializeObject(data);
            string callDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(callDetailAsJSON));

            string commandString = string.Format("AddCallCallback('" + callDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Same payload shape as AddCall, sent to EditCallCallback.
        /// </summary>
        public static void EditCall(bool result, string call)
        {

            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "call", call }
            };

            string callDetailAsJSON = JsonConvert.SerializeObject(data);
            string callDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(callDetailAsJSON));

            string commandString = string.Format("EditCallCallback('" + callDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);


        }

        /// <summary>
        /// The id goes out under "Identifier" to DeleteCallCallback.
        /// </summary>
        public static void DeleteCall(bool result, string mobileID)
        {

            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "Identifier", mobileID }
            };

            string callDetailAsJSON = JsonConvert.SerializeObject(data);
            string callDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(callDetailAsJSON));

            string commandString = string.Format("DeleteCallCallback('" + callDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }


        /// <summary>
        /// Negates result, so the first page is marked reset when result was false.
        /// </summary>
        public static void SearchCall(bool result, List<Call> calls)
        {
            SendPaginatedCallbacks(calls, "SearchCallCallback", !result);
        }

        /// <summary>
        /// The Call object is nested as JSON text under "call".
        /// </summary>
        public static void GetCallDetail(bool result, Call call)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "call", JsonConvert.SerializeObject(call) }
            };

            string callDetailAsJSON = JsonConvert.SerializeObject(data);
            string callDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(callDetailAsJSON));

            string commandString = string.Format("GetCallDetailCallback('" + callDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// calendar is passed through as a string value to AddCalendarCallback.
        /// </summary>
        public static void AddCalendar(bool result, string calendar)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "calendar", calendar }
            };

            string calendarDetailAsJSON = JsonConvert.SerializeObject(data);
            string calendarDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(calendarDetailAsJSON));

            string commandString = string.Format("AddCalendarCallback('" + calendarDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Same payload shape as AddCalendar, sent to EditCalendarCallback.
        /// </summary>
        public static void EditCalendar(bool result, string calendar)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                {"result", result.ToString() },
                { "calendar", calendar }
            };

            string calendarDetailAsJSON = JsonConvert.SerializeObject(data);
            string calendarDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(calendarDetailAsJSON));

            string commandString = string.Format("EditCalendarCallback('" + calendarDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// The id goes out under "Identifier" to DeleteCalendarCallback.
        /// </summary>
        public static void DeleteCalendar(bool result, string mobileID)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "Identifier", mobileID }
            };

            string contactDetailAsJSON = JsonConvert.SerializeObject(data);
            string contactDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(contactDetailAsJSON));

            string commandString = string.Format("DeleteCalendarCallback('" + contactDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Negates result, so the first page is marked reset when result was false.
        /// </summary>
        public static void SearchCalendar(bool result, List<Calendar> calendars)
        {
            SendPaginatedCallbacks(calendars, "SearchCalendarCallback", !result);
        }

        /// <summary>
        /// The Calendar object is nested as JSON text under "calendar".
        /// </summary>
        public static void GetCalendarDetail(bool result, Calendar calendar)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "calendar", JsonConvert.SerializeObject(calendar) }
            };

            string calendarDetailAsJSON = JsonConvert.SerializeObject(data);
            string calendarDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(calendarDetailAsJSON));

            string commandString = string.Format("GetCalendarDetailCallback('" + calendarDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Sends only result and contactName; no list of collisions is included.
        /// </summary>
        public static void GetCalendarCollisions(bool result, string contactName)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                {"contactName", contactName}
            };

            string calendarCollisionsAsJSON = JsonConvert.SerializeObject(data);
            string calendarCollisionsAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(calendarCollisionsAsJSON));

            string commandString = string.Format("GetCalendarCollisionsCallback('" + calendarCollisionsAsJSONBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        public static void SearchActivity (bool result, Activity activities)
        {
            ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(() =>
            {
                // isNew becomes the closing message's reset value and is cleared as soon as any
                // list sends a page.
                bool isNew = true;
                bool done = false;

                int index = 0;
                if (activities.calendars != null && activities.calendars.Count > 0)
                {
                    index = 0;
                    do
                    {
                        isNew = false;
                        done = (index + maxListSize >= activities.calendars.Count);

                        List<Calendar> listSubset = activities.calendars.GetRange(index, Math.Min(maxListSize, activities.calendars.Count - index));

                        Dictionary<string, string> data = new Dictionary<string, string>();
                        data.Add("results", JsonConvert.SerializeObject(listSubset));
                        data.Add("finished", false.ToString());
                        data.Add("responseType", "SearchActivityCallback");
                        data.Add("listType", "calendars");

                        // result works as a one-shot flag here too: the first page of any list
                        // carries reset when result arrived false, and no later page does.
                        if (!result)
                        {
                            data.Add("reset", true.ToString());
                            result = true;
                        }

                        string dataAsJSON = JsonConvert.SerializeObject(data);
                        string dataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataAsJSON));

                        var commandString = string.Format("HandleCallbackResponse('" + dataAsJSONBase64 + "')");
                        GetDeviceInvoke().InvokeMethod(commandString);

                        index += maxListSize;
                    } while (!done);
                }

                // Notes follow the calendars, with index set back to 0.
                if (activities.notes != null && activities.notes.Count > 0)
                {
                    index = 0;
                    do
                    {
                        isNew = false;
                        done = (index + maxListSize >= activities.notes.Count);

                        List<Note> listSubset = activities.notes.GetRange(index, Math.Min(maxListSize, activities.notes.Count - index));

                        Dictionary<string, string> data = new Dictionary<string, string>();
                        data.Add("results", JsonConvert.SerializeObject(listSubset));
                        data.Add("finished", false.ToString());
                        data.Add("responseType", "SearchActivityCallback");
                        data.Add("listType", "notes");

                        if (!result)
                        {
                            data.Add("reset", true.ToString());
                            result = true;
                        }

                        string dataAsJSON = JsonConvert.SerializeObject(data);
                        string dataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataAsJSON));

                        var commandString = string.Format("HandleCallbackResponse('" + dataAsJSONBase64 + "')");
                        GetDeviceInvoke().InvokeMethod(commandString);

                        index += maxListSize;
                    } while (!done);
                }

                if (activities.todos != null && activities.todos.Count > 0)
                {
                    index = 0;
                    do
                    {
                        isNew = false;
                        done = (index + maxListSize >= activities.todos.Count);

                        List<ToDos> listSubset = activities.todos.GetRange(index, Math.Min(maxListSize, activities.todos.Count - index));

                        Dictionary<string, string> data = new Dictionary<string, string>();
                        data.Add("results", JsonConvert.SerializeObject(listSubset));
                        data.Add("finished", false.ToString());
                        data.Add("responseType", "SearchActivityCallback");
                        data.Add("listType", "todos");

                        if (!result)
                        {
                            data.Add("reset", true.ToString());
                            result = true;
                        }

                        string dataAsJSON = JsonConvert.SerializeObject(data);
                        string dataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataAsJSON));

                        var commandString = string.Format("HandleCallbackResponse('" + dataAsJSONBase64 + "')");
                        GetDeviceInvoke().InvokeMethod(commandString);

                        index += maxListSize;
                    } while (!done);
                }

                if (activities.calls != null && activities.calls.Count > 0)
                {
                    index = 0;
                    do
                    {
                        isNew = false;
                        done = (index + maxListSize >= activities.calls.Count);

                        List<Call> listSubset = activities.calls.GetRange(index, Math.Min(maxListSize, activities.calls.Count - index));

                        Dictionary<string, string> data = new Dictionary<string, string>();
                        data.Add("results", JsonConvert.SerializeObject(listSubset));
                        data.Add("finished", false.ToString());
                        data.Add("responseType", "SearchActivityCallback");
                        data.Add("listType", "calls");

                        if (!result)
                        {
                            data.Add("reset", true.ToString());
                            result = true;
                        }

                        string dataAsJSON = JsonConvert.SerializeObject(data);
                        string dataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataAsJSON));

                        var commandString = string.Format("HandleCallbackResponse('" + dataAsJSONBase64 + "')");
                        GetDeviceInvoke().InvokeMethod(commandString);

                        index += maxListSize;
                    } while (!done);
                }

                // Tasks are the last list, with index set back to 0.
                if (activities.tasks != null && activities.tasks.Count > 0)
                {
                    index = 0;
                    do
                    {
                        isNew = false;
                        done = (index + maxListSize >= activities.tasks.Count);

                        List<Task> listSubset = activities.tasks.GetRange(index, Math.Min(maxListSize, activities.tasks.Count - index));

                        Dictionary<string, string> data = new Dictionary<string, string>();
                        data.Add("results", JsonConvert.SerializeObject(listSubset));
                        data.Add("finished", false.ToString());
                        data.Add("responseType", "SearchActivityCallback");
                        data.Add("listType", "tasks");

                        if (!result)
                        {
                            data.Add("reset", true.ToString());
                            result = true;
                        }

                        string dataAsJSON = JsonConvert.SerializeObject(data);
                        string dataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataAsJSON));

                        var commandString = string.Format("HandleCallbackResponse('" + dataAsJSONBase64 + "')");
                        GetDeviceInvoke().InvokeMethod(commandString);

                        index += maxListSize;
                    } while (!done);
                }

                // The closing message always carries reset and has no listType. Example: with all
                // five lists empty, it is the only message, and it says reset True.
                Dictionary<string, string> doneData = new Dictionary<string, string>();
                doneData.Add("results", JsonConvert.SerializeObject(new List<Object> { }));
                doneData.Add("finished", true.ToString());
                doneData.Add("reset", isNew.ToString());
                doneData.Add("responseType", "SearchActivityCallback");

                string finishedDataAsJSON = JsonConvert.SerializeObject(doneData);
                string finishedDataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(finishedDataAsJSON));

                string finishedCommandString = string.Format("HandleCallbackResponse('" + finishedDataAsJSONBase64 + "')");
                GetDeviceInvoke().InvokeMethod(finishedCommandString);
            },0);
        }

        /// <summary>
        /// Passes result unchanged, not negated, because SendActivitiesCallback adds reset itself
        /// when result is false.
        /// </summary>
        public static void GetActivitiesForContact (bool result, Activity activities)
        {
            SendActivitiesCallback(result, activities, "GetActivitiesForContactCallback");
            
        }

        /// <summary>
        /// matter is passed through as a string value to AddMatterCallback.
        /// </summary>
        public static void AddMatter(bool result, string matter)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "matter", matter }
            };

            string matterDetailAsJSON = JsonConvert.SerializeObject(data);
            string matterDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(matterDetailAsJSON));

            string commandString = string.Format("AddMatterCallback('" + matterDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
            
        }

        /// <summary>
        /// Same payload shape as AddMatter, sent to EditMatterCallback.
        /// </summary>
        public static void EditMatter(bool result, string matter)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "matter", matter }
            };

            string matterDetailAsJSON = JsonConvert.SerializeObject(data);
            string matterDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(matterDetailAsJSON));

            string commandString = string.Format("EditMatterCallback('" + matterDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
            
        }

        /// <summary>
        /// Takes the id first and the flag second, like DeleteContact, and sends the id under
        /// "Identifier".
        /// </summary>
        public static void DeleteMatter(string matterId, bool result)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "Identifier", matterId.ToString() },
                { "result", result.ToString() }
            };

            string matterDetailAsJSON = JsonConvert.SerializeObject(data);
            string matterDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(matterDetailAsJSON));

            string commandString = string.Format("DeleteMatterCallback('" + matterDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// The Matter object is nested as JSON text under "matter".
        /// </summary>
        public static void GetMatterDetail(bool result, Matter matter)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "matter", JsonConvert.SerializeObject(matter) }
            };

            string matterDetailAsJSON = JsonConvert.SerializeObject(data);
            string matterDetailAsBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(matterDetailAsJSON));

            string commandString = string.Format("GetMatterDetailCallback('" + matterDetailAsBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Takes the list before the flag, like SearchContact, and negates result.
        /// </summary>
        public static void SearchMatter(List<Matter> matters, bool result)
        {
            SendPaginatedCallbacks(matters, "SearchMatterCallback", !result);
        }

        /// <summary>
        /// Negates result, so the first page is marked reset when result was false.
        /// </summary>
        public static void GetMatterRelations (bool result, List<Matter> matters)
        {
            SendPaginatedCallbacks(matters, "GetMattersCallback", !result);
        }

        /// <summary>
        /// Sends both the mobile id under "Identifier" and the external id under
        /// "ExternalIdentifier".
        /// </summary>
        public static void AddMatterRelation(bool result, string mobileId, string externalId)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "Identifier", mobileId },
                { "ExternalIdentifier", externalId }
            };

            string relationAsJson = JsonConvert.SerializeObject(data);
            string relationAsJsonBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(relationAsJson));

            string commandString = string.Format("AddMatterRelationCallback('" + relationAsJsonBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Sends only the result flag.
        /// </summary>
        public static void EditMatterRelation(bool result)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() }
            };

            string relationAsJson = JsonConvert.SerializeObject(data);
            string relationAsJsonBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(relationAsJson));

            string commandString = string.Format("EditMatterRelationCallback('" + relationAsJsonBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// The mobile id goes out under "Identifier" to DeleteMatterRelationCallback.
        /// </summary>
        public static void DeleteMatterRelation(bool result, string mobileId)
        {
            Dictionary<string, string> data = new Dictionary<string, string>()
            {
                { "result", result.ToString() },
                { "Identifier", mobileId }
            };

            string relationAsJson = JsonConvert.SerializeObject(data);
            string relationAsJsonBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(relationAsJson));

            string commandString = string.Format("DeleteMatterRelationCallback('" + relationAsJsonBase64 + "')");
            GetDeviceInvoke().InvokeMethod(commandString);
        }

        /// <summary>
        /// Negates result, so the first page is marked reset when result was false.
        /// </summary>
        public static void GetMatterContactRelations(bool result, List<Contact> contacts)
        {
            SendPaginatedCallbacks(contacts, "GetMatterContactRelationsCallback", !result);
        }

        /// <summary>
        /// Passes result unchanged, because SendActivitiesCallback handles the reset itself.
        /// </summary>
        public static void GetActivitiesForMatter (bool result, Activity activities)
        {
            SendActivitiesCallback(result, activities, "GetActivitiesForMatterCallback");
        }

        /// <summary>
        /// Negates result, so the first page is marked reset when result was false.
        /// </summary>
        public static void GetCalendarsForMatter(bool result, List<Calendar> calendars)
        {
            SendPaginatedCallbacks(calendars, "GetCalendarsForMatterCallback", !result);
        }

        /// <summary>
        /// Negates result, so the first page is marked reset when result was false.
        /// </summary>
        public static void GetTimeCardsForMatter(bool result, List<TimeCard> timecards)
        {
            SendPaginatedCallbacks(timecards, "GetTimeCardsForMatterCallback", !result);
        }

        /// <summary>
        /// Pages two lists side by side, up to maxListSize / 2 (10) items from each per message.
        /// done tracks the longer list, and a list that has run out contributes an empty array.
        /// Example with 12 contacts and 3 relations: the first message has contacts 0 to 9 and
        /// relations 0 to 2, with done false since 10 &lt; 12. The second has contacts 10 to 11 and
        /// no relations, with done true since 20 &gt;= 12.
        /// </summary>
        public static void GetContactsForMatter(bool result, List<Contact> contacts, List<TangoRelation> relations, string matterId)
        {
            ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(() =>
            {
                int index = 0;
                bool done = false;
                do
                {
                    // The conditional picks the larger of the two counts, so paging continues
                    // until both lists are fully sent.
                    done = (index + (maxListSize / 2) >= ((contacts.Count > relations.Count) ? contacts.Count : relations.Count));

                    List<Contact> listSubsetOne = new List<Contact>();
                    // This guard keeps GetRange from starting past the end of a list that is
                    // shorter than the other one.
                    if (contacts.Count > index)
                    {
                        listSubsetOne = contacts.GetRange(index, Math.Min((maxListSize / 2), contacts.Count - index));
                    }
                    List<TangoRelation> listSubsetTwo = new List<TangoRelation>();
                    if (relations.Count > index)
                    {
                        listSubsetTwo = relations.GetRange(index, Math.Min((maxListSize / 2), relations.Count - index));
                    }

                    Dictionary<string, string> data = new Dictionary<string, string>();
                    data.Add("contacts", JsonConvert.SerializeObject(listSubsetOne));
                    data.Add("relations", JsonConvert.SerializeObject(listSubsetTwo));
                    data.Add("matterId", matterId);
                    data.Add("finished", done.ToString());
                    data.Add("responseType", "GetContactsForMatterCallback");

                    // Only the first message carries reset, and only when result arrived false.
                    if (!result)
                    {
                        data.Add("reset", true.ToString());
                        result = true;
                    }

                    string dataAsJSON = JsonConvert.SerializeObject(data);
                    string dataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataAsJSON));

                    var commandString = string.Format("HandleCallbackResponse('" + dataAsJSONBase64 + "')");
                    GetDeviceInvoke().InvokeMethod(commandString);

                    // The step is half the page size, the same as the slice length for each list.
                    index += (maxListSize / 2);
                } while (!done);
            },0);
        }

        /// <summary>
        /// Mirrors GetContactsForMatter with matters in place of contacts and contactId in place of
        /// matterId. done tracks the longer list, and a list that has run out sends an empty array.
        /// </summary>
        public static void GetMattersForContact(bool result, List<Matter> matters, List<TangoRelation> relations, string contactId)
        {
            ThreadUtils.ExecuteOnBackgroundSearchThreadWithDelay(() =>
            {
                int index = 0;
                bool done = false;

                do
                {
                    // With 0 matters and 0 relations, the first pass has done true, so one message
                    // with two empty arrays goes out.
                    done = (index + (maxListSize / 2) >= ((matters.Count > relations.Count) ? matters.Count : relations.Count) );

                    List<Matter> listSubsetOne = new List<Matter>();
                    // This guard skips the slice once index has passed the end of the matters
                    // list.
                    if (matters.Count > index) {
                        listSubsetOne = matters.GetRange(index, Math.Min((maxListSize / 2), matters.Count - index));
                    }
                    List<TangoRelation> listSubsetTwo = new List<TangoRelation>();
                    // The same guard for relations, which may be shorter or longer than matters.
                    if (relations.Count > index) {
                        listSubsetTwo = relations.GetRange(index, Math.Min((maxListSize / 2), relations.Count - index));
                    }

                    Dictionary<string, string> data = new Dictionary<string, string>();
                    data.Add("matters", JsonConvert.SerializeObject(listSubsetOne));
                    data.Add("relations", JsonConvert.SerializeObject(listSubsetTwo));
                    data.Add("contactId", contactId);
                    data.Add("finished", done.ToString());
                    data.Add("responseType", "GetMattersForContactCallback");

                    if (!result)
                    {
                        data.Add("reset", true.ToString());
                        result = true;
                    }

                    string dataAsJSON = JsonConvert.SerializeObject(data);
                    string dataAsJSONBase64 = Convert.ToBase64String(Encoding.UTF8.GetBytes(dataAsJSON));

                    var commandString = string.Format("HandleCallbackResponse('" + dataAsJSONBase64 + "')");
                    GetDeviceInvoke().InvokeMethod(commandString);

                    index += (maxListSize / 2);
                } while (!done);
            },0);

        }


        /// <summary>
        /// Tells the client to hide its spinner with a call that takes no arguments.
        /// SendPaginatedCallbacks calls it when a page fails, and it runs on whichever thread calls
        /// it.
        /// </summary>
        public static void HideSpinner()
        {
            var commandString = string.Format("HideSpinnerCallback()");
            GetDeviceInvoke().InvokeMethod(commandString);
        }



    }
}
