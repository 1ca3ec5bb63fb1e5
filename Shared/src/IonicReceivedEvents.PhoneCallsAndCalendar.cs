/*
 * Bridge methods that the web page calls through the WebView's JavaScript interface, each taking
 * one JSON string and reading named fields from it with JObject. Most of them hand the values to
 * the view models or the data-access classes, then report back through IonicCallback or
 * IonicBroadcast and hide the page's spinner. The calendar writers follow a fixed order: store the
 * record, record a mobile delta, then build the relation rows to contacts, matters and reminder
 * targets. Failures are caught and logged to the console, and most methods also send a failure
 * callback.
 */
using Android.Graphics;
using VelneNia.IonicRelated;
using VelneNia.ViewModels;
using Android.Webkit;
using Java.Interop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Linq;
using VelneNia.DataAccessLayer;
using VelneNia;

namespace Shared
{
    public partial class IonicReceivedEvents : Java.Lang.Object
    {
        #region Unique

        //Contact number account number is unique
    
        [Android.Webkit.JavascriptInterface]
        [Export("ContactAccountNumberIsUnique")]
        public void ContactAccountNumberIsUnique(string json)
        {
            // The JSON is parsed outside the try, so malformed input or a missing key throws out
            // of the method without sending any callback.
            JObject jData = JObject.Parse(json);
            string accountNumber = jData["accountNumber"].ToString();
            string identifier = jData["identifier"].ToString();

            try
            {
                bool isUnique = Contact.ContactAccountNumberIsUnique(accountNumber, identifier);
                IonicCallback.ContactAccountNumberIsUnique(isUnique);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error ContactAccountNumberIsUnique: " + ex.Message);
                // Any failure during the lookup is reported to the page as not unique (false).
                IonicCallback.ContactAccountNumberIsUnique(false);
            }
        }

        #endregion //Unique

        #region CommunicationRelated
                
        //Call a phone number
        [Android.Webkit.JavascriptInterface]
        [Export("CallPhone")]
        public void CallPhone(string json)
        {
            try {
                JObject jData = JObject.Parse(json);
                string phone = jData["phone"].ToString();
                string ext = jData["ext"].ToString();
                string props = jData["props"].ToString();

                // An empty phone number ends the call silently, with no callback.
                if (phone == null || phone.Equals(""))
                {
                    return;
                }

                if (ext != null && !ext.Equals(""))
                {
                    // The extension is joined after a comma, so phone "5551234" with ext "22" is
                    // dialled as "5551234,22".
                    phone = phone + "," + ext;
                }

                ContactViewModel.MakeCall(phone, props);
            }
            catch (Exception ex) {
                System.Console.WriteLine("Error CallPhone: " + ex.Message);
            }

        }

        //Add a new phone call
        [Android.Webkit.JavascriptInterface]
        [Export("AddPhoneCall")]
        public void AddPhoneCall(string json)
        {
            try {
                JObject jData = JObject.Parse(json);
                string phone = jData["phone"].ToString();
                string contactId = jData["contactId"].ToString();
                // Convert.ToDateTime reads the text using the current culture's date format.
                DateTime startTime = Convert.ToDateTime(jData["startTime"].ToString());
                // The TimeSpan(long) constructor takes ticks of 100 ns, so a duration of
                // "600000000" becomes 60 seconds, not 600000000 seconds.
                TimeSpan duration = new TimeSpan(Convert.ToInt64(jData["duration"].ToString()));

                if (phone == null || phone.Equals(""))
                {
                    return;
                }

                // The empty first argument is passed as given; the view model does the insert with
                // the parsed values.
                PhoneCallViewModel.AddPhoneCall("", phone, contactId, startTime, duration);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error AddPhoneCall: " + ex.Message);
            }

        }

        //Update an existing phone call
        [Android.Webkit.JavascriptInterface]
        [Export("UpdatePhoneCall")]
        public void UpdatePhoneCall(string json)
        {
            try {
                JObject jData = JObject.Parse(json);
                // callId must be integer text; anything else throws and lands in the catch, which
                // only logs.
                int callId = Convert.ToInt32(jData["callId"].ToString());
                string phone = jData["phone"].ToString();
                string contactId = jData["contactId"].ToString();
                DateTime startTime = Convert.ToDateTime(jData["startTime"].ToString());
                TimeSpan duration = new TimeSpan(Convert.ToInt64(jData["duration"].ToString()));

                if (phone == null || phone.Equals(""))
                {
                    return;
                }

                // Same argument shape as AddPhoneCall, plus the callId of the row being replaced.
                PhoneCallViewModel.UpdatePhoneCall("", callId, phone, contactId, startTime, duration);
            }
            catch (Exception ex) {
                System.Console.WriteLine("Error UpdatePhoneCall: " + ex.Message);
            }

        }

        //Delete an existing phone call
        [Android.Webkit.JavascriptInterface]
        [Export("DeletePhoneCall")]
        public void DeletePhoneCall(string json)
        {
            try {
                JObject jData = JObject.Parse(json);
                int callId = Convert.ToInt32(jData["callId"].ToString());
                string contactId = jData["contactId"].ToString();

                // No phone number is needed here; only the call id and the owning contact id are
                // read.
                PhoneCallViewModel.DeletePhoneCall("", callId, contactId);
            }
            catch (Exception ex) {
                System.Console.WriteLine("Error DeletePhoneCall: " + ex.Message);
            }

        }

        #endregion //CommunicationRelated

        #region CalendarRelated
        //From mobile to app db

        //Add new calendar
        [Android.Webkit.JavascriptInterface]
        [Export("AddCalendar")]
        public void AddCalendar(string json)
        {
            // Declared before the try so that the finally block can serialize whatever state it
            // holds when the method ends.
            Calendar blRecord = null;
            bool success = false;

            JObject jData = JObject.Parse(json);
            string data = jData["data"].ToString();
            string notifyJid = (string)jData["relatedId"];
            string notifyXid = (string)jData["relatedExtId"];
            string notifyEntityType = (string)jData["relatedEntityType"];
            // An empty or missing relatedEntityType gives 0, which matches none of the switch
            // cases below, so no reminder relation is made; "5" would be cast straight to
            // (EntityTypes)5.
            EntityTypes entityType = notifyEntityType != null && !notifyEntityType.Equals("") ? (EntityTypes)Convert.ToInt32(notifyEntityType) : 0;

            try
            {
                // A missing Contacts or Matters list makes the Count checks below throw, which the
                // catch reports as a failed add.
                blRecord = JsonConvert.DeserializeObject<Calendar>(data);

                //Assign external ids If we dont have them
                if (blRecord.Contacts.Count > 0)
                {
                    foreach (Contact contact in blRecord.Contacts)
                    {
                        // Contacts that were created earlier in the same session may only exist
                        // locally, so the stored copy is looked up by Identifier to borrow its
                        // ExternalIdentifier; if none is found, the field stays null.
                        if (contact.ExternalIdentifier == null)
                        {
                            //dependent on contact running first and getting the external identifier
                            Contact foundContact = Contact.GetContactWithIdentifier(contact.Identifier);
                            if (foundContact != null)
                            {
                                contact.ExternalIdentifier = foundContact.ExternalIdentifier;
                            }
                        }
                    }
                }

                if (blRecord.Matters.Count > 0)
                {
                    foreach (Matter matter in blRecord.Matters)
                    {
                        // Same lookup as for contacts, using the stored matter's
                        // ExternalIdentifier.
                        if (matter.ExternalIdentifier == null)
                        {
                            //dependent on matter running first and getting the external identifier
                            Matter foundMatter = Matter.GetMatterWithIdentifier(matter.Identifier);
                            if (foundMatter != null)
                            {
                                matter.ExternalIdentifier = foundMatter.ExternalIdentifier;
                            }
                        }
                    }
                }

                // New records are flagged with NewToUpload; EditCalendar uses NotSynced instead
                // and falls back to NewToUpload only when the record has no external identifier
                // yet.
                blRecord.HasError = true;
                blRecord.ErrorType = ErrorType.NewToUpload;

                Calendar.InsertCalendar(blRecord);

                // The delta is recorded after the insert, so it refers to a row that already
                // exists.
                EntityMobileDelta.ProcessEntityMobileDelta(new EntityMobileDelta() { EntityType = EntityTypes.Calendar, Identifier = blRecord.Identifier, DeltaType = EntityMobileDelta.DeltaTypes.Added });

                //Create reminder relations as needed
                if (blRecord.IsReminder && !string.IsNullOrEmpty(notifyJid))
                {
                    switch (entityType)
                    {
                        case EntityTypes.Calendar:
                            Calendar foundCalendar = Calendar.GetCalendarWithIdentifier(notifyJid);
                            TangoRelation.UpsertRelation(EntityTypes.Calendar, foundCalendar, EntityTypes.Calendar, blRecord, "", TangoRelation.StatusTypes.Added);
                            break;

                        case EntityTypes.ToDos:
                            ToDos foundToDo = ToDos.GetToDosWithIdentifier(notifyJid);
                            TangoRelation.UpsertRelation(EntityTypes.ToDos, foundToDo, EntityTypes.Calendar, blRecord, "", TangoRelation.StatusTypes.Added);

                            break;
                    }
                }

                //Create the relations
                if (blRecord.Contacts.Count > 0)
                {
                    for (int i = 0; i < blRecord.Contacts.Count; i++)
                    {
                        // Each linked contact becomes the left side of a relation, with this
                        // calendar on the right and status Added.
                        TangoRelation.UpsertRelation(EntityTypes.Contact, blRecord.Contacts[i], EntityTypes.Calendar, blRecord, "", TangoRelation.StatusTypes.Added);
                    }
                }

                if (blRecord.Matters.Count > 0)
                {
                    for (int i = 0; i < blRecord.Matters.Count; i++)
                    {
                        TangoRelation.UpsertRelation(EntityTypes.Matter, blRecord.Matters[i], EntityTypes.Calendar, blRecord, "", TangoRelation.StatusTypes.Added);
                    }
                }

                //Get the mobile object that was added
                blRecord = Calendar.GetCalendarDetails(blRecord.Identifier, blRecord.ExternalIdentifier, true);
                // Success depends on re-reading the stored record; if the reload returns null, the
                // page is told the add failed even though the insert ran.
                if (blRecord != null)
                {
                    success = true;
                }
            }
            catch (Exception ex)
            {
                // Cleared so that the finally block sends the serialized null object ("null")
                // rather than a half-built record.
                blRecord = null;
                success = false;
                System.Console.WriteLine("Error AddCalendar: " + ex.Message);

            }
            finally
            {
                // Runs on success and on failure, so the spinner is always hidden and exactly one
                // AddCalendar callback is sent for input that parsed.
                HideSpinner("");
                IonicCallback.AddCalendar(success, JsonConvert.SerializeObject(blRecord));
            }
        }

        //Edit an exising calendar
        [Android.Webkit.JavascriptInterface]
        [Export("EditCalendar")]
        public void EditCalendar(string json)
        {
            JObject jData = JObject.Parse(json);
            string data = jData["data"].ToString();

            try
            {
                Calendar blRecord = JsonConvert.DeserializeObject<Calendar>(data);
                // The modification time is stamped in UTC on the server side, whatever value the
                // page sent.
                blRecord.LastModified = DateTime.UtcNow;

                if (blRecord.Contacts.Count > 0)
                {
                    foreach (Contact contact in blRecord.Contacts)
                    {
                        if (contact.ExternalIdentifier == null)
                        {
                            //dependent on contact running first and getting the external identifier
                            Contact foundContact = Contact.GetContactWithIdentifier(contact.Identifier);
                            if (foundContact != null)
                            {
                                contact.ExternalIdentifier = foundContact.ExternalIdentifier;
                            }
                        }
                    }
                }

                blRecord.HasError = true;
                blRecord.ErrorType = ErrorType.NotSynced;

                // A record that was never uploaded keeps NewToUpload, so an edit does not
                // downgrade it to a plain update.
                if (blRecord.ExternalIdentifier == null)
                {
                    blRecord.ErrorType = ErrorType.NewToUpload;
                }

                Calendar.UpdateCalendar(blRecord);

                EntityMobileDelta.ProcessEntityMobileDelta(new EntityMobileDelta() { EntityType = EntityTypes.Calendar, Identifier = blRecord.Identifier, DeltaType = EntityMobileDelta.DeltaTypes.Updated });

                //Delete an existing relations
                TangoRelation.DeleteRelationWithRightIdentifier(blRecord.Identifier, EntityTypes.Contact, EntityTypes.Calendar);

                //Create the relations
                if (blRecord.Contacts.Count > 0)
                {
                    for (int i = 0; i < blRecord.Contacts.Count; i++)
                    {
                        TangoRelation.UpsertRelation(EntityTypes.Contact, blRecord.Contacts[i], EntityTypes.Calendar, blRecord, "", TangoRelation.StatusTypes.Updated);
                    }
                }
                //Delete an existing relations
                TangoRelation.DeleteRelationWithRightIdentifier(blRecord.Identifier, EntityTypes.Matter, EntityTypes.Calendar);

                //Create the relations
                if (blRecord.Matters.Count > 0)
                {
                    for (int i = 0; i < blRecord.Matters.Count; i++)
                    {
                        TangoRelation.UpsertRelation(EntityTypes.Matter, blRecord.Matters[i], EntityTypes.Calendar, blRecord, "", TangoRelation.StatusTypes.Updated);
                    }
                }
                // The spinner is hidden before the reload, so a failure in GetCalendarDetails
                // still reaches the catch, which hides it again and reports false.
                HideSpinner("");

                // The page receives the reloaded stored record, not the object it sent.
                blRecord = Calendar.GetCalendarDetails(blRecord.Identifier, blRecord.ExternalIdentifier, true);
                IonicCallback.EditCalendar(true, JsonConvert.SerializeObject(blRecord));

            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error EditCalendar: " + ex.Message);
                HideSpinner("");

                IonicCallback.EditCalendar(false, null);
            }
        }

        //Delete an existing calendar
        [Android.Webkit.JavascriptInterface]
        [Export("DeleteCalendar")]
        public void DeleteCalendar(string json)
        {
            JObject jData = JObject.Parse(json);
            string data = jData["data"].ToString();

            try
            {
                Calendar blRecord = JsonConvert.DeserializeObject<Calendar>(data);

                // Only a Deleted delta is recorded here, keyed by the identifier from the
                // submitted record.
                EntityMobileDelta.ProcessEntityMobileDelta(new EntityMobileDelta() { EntityType = EntityTypes.Calendar, Identifier = blRecord.Identifier, DeltaType = EntityMobileDelta.DeltaTypes.Deleted });

                //Also remove relationship with reminder
                if (blRecord.IsReminder)
                {
                    // For reminders, every relation that has this calendar as its right side is
                    // removed, whatever its left entity type.
                    TangoRelation.DeleteRelationWithRightIdentifier(blRecord.Identifier);
                }

                HideSpinner("");
                // On success the callback carries the identifier; on failure it carries the
                // exception text instead.
                IonicCallback.DeleteCalendar(true, blRecord.Identifier);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error DeleteCalendar: " + ex.Message);
                HideSpinner("");
                IonicCallback.DeleteCalendar(false, ex.ToString());
            }
        }

        //Apply a filter to your calendar
        [Android.Webkit.JavascriptInterface]
        [Export("ApplyCalendarFilter")]
        public void ApplyCalendarFilter(string json)
        {
            // The data field is read but not used, so the page gets no callback from this method.
            JObject jData = JObject.Parse(json);

            //Filter not yet supported
            string data = jData["data"].ToString();
        }

        //Search your calendar
        [Android.Webkit.JavascriptInterface]
        [Export("SearchCalendar")]
        public async void SearchCalendar(string json)
        {
            JObject jData = JObject.Parse(json);

            string searchText = jData["searchText"].ToString();

            try
            {
                // The search text is lower-cased before it is passed on.
                searchText = searchText.ToLower();

                // This method sends no callback on success; IonicCallback.SearchCalendar is only
                // called from the catch. Because the method is async void and the call is awaited,
                // exceptions from the search still reach the catch below.
                await Calendar.SearchCalendar(searchText, ActivityCompletionTypes.all, false, false);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error SearchCalendar: " + ex.Message);
                HideSpinner("");
                IonicCallback.SearchCalendar(false, null);
            }

        }

        //From app db to mobile
        //Calendar Calendars
        [Android.Webkit.JavascriptInterface]
        [Export("GetCalendars")]
        public void GetCalendars(string json)
        {
            JObject jData = JObject.Parse(json);

            try
            {
                // skipCount and limitCount are passed through unchecked; non-numeric text throws
                // and is only logged, with no callback to the page.
                int skipCount = Convert.ToInt32(jData["skipCount"].ToString());
                int limitCount = Convert.ToInt32(jData["limitCount"].ToString());

                IonicBroadcast.Calendars(skipCount, limitCount);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error GetCalendars: " + ex.Message);
            }
        }

        //Calendar Calendars

        [Android.Webkit.JavascriptInterface]
        [Export("GetCalendarsByDate")]
        public void GetCalendarsByDate(string json)
        {
            JObject jData = JObject.Parse(json);

            try
            {
                string unit = jData["unit"].ToString();
                string startDate = jData["startDate"].ToString();
                int offsetFromCurrent = Convert.ToInt32(jData["offsetFromCurrent"].ToString());

                // The returned task is not awaited, so this method returns at once, and the catch
                // only sees errors raised before the broadcast first yields.
                IonicBroadcast.GetCalendarsByDateRangeAsync(unit, startDate, offsetFromCurrent);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error GetCalendarsByDate: " + ex.Message);
            }
        }

        //Details about a single calendar
        [Android.Webkit.JavascriptInterface]
        [Export("GetCalendarDetail")]
        public void GetCalendarDetail(string json)
        {
            JObject jData = JObject.Parse(json);

            try
            {
                // These keys are capitalized, unlike the camel-case keys the other methods read; a
                // missing key throws when ToString is called on null.
                string identifier = jData["Identifier"].ToString();
                string externalIdentifier = jData["ExternalIdentifier"].ToString();

                Calendar mobileObj = Calendar.GetCalendarDetails(identifier, externalIdentifier, true);
                HideSpinner("");

                // A null lookup result hides the spinner but sends no detail callback.
                if (mobileObj != null)
                {
                    IonicCallback.GetCalendarDetail(true, mobileObj);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error GetCalendarDetail: " + ex.Message);
                HideSpinner("");
                IonicCallback.GetCalendarDetail(false, null);
            }
        }

        //Calendar entries that collide with a time range
        [Android.Webkit.JavascriptInterface]
        [Export("GetCalendarCollisions")]
        public void GetCalendarCollisions(string json)
        {
            JObject jData = JObject.Parse(json);

            try
            {
                string identifier = jData["Identifier"].ToString();
                string externalIdentifier = jData["ExternalIdentifier"].ToString();

                string startTime = jData["StartTime"].ToString();
                string endTime = jData["EndTime"].ToString();
                string staffId = jData["StaffId"].ToString();

                // The times are normalized to UTC with their offset; an input at 10:00 with offset
                // +02:00 becomes 08:00, and text with no offset is taken as local time.
                DateTime sDate = DateTimeOffset.Parse(startTime).UtcDateTime;
                DateTime eDate = DateTimeOffset.Parse(endTime).UtcDateTime;

                // The collision results are not handled here; only the catch calls
                // IonicCallback.GetCalendarCollisions.
                Calendar.GetCalendarCollisions(identifier, externalIdentifier, sDate, eDate, staffId);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error GetCalendarCollisions: " + ex.Message);
                HideSpinner("");
                IonicCallback.GetCalendarCollisions(true, "");
            }
        }
        #endregion //CalendarRelated

    }
}
