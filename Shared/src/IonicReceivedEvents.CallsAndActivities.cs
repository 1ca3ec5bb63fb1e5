/*
 * Exposes bridge methods that the web layer calls through the Android WebView JavaScript
 * interface, each taking a JSON string and answering through a matching IonicCallback method.
 * Adding or editing a call saves it locally flagged for upload and records a mobile delta. It then
 * rebuilds the contact and matter relations, reloads the stored call and sends it back. Deleting
 * only records a Deleted delta, which the contact activity lookup later uses to hide the item. The
 * activity methods search calendars, calls, notes and to-dos, or collect those linked to one
 * contact through relations. Every method except GetActivitiesForContact hides the spinner before
 * answering.
 */
using System;
using System.Threading.Tasks;
using Android.Webkit;
using Android.Widget;
using VelneNia;
using VelneNia.DataAccessLayer;
using VelneNia.IonicRelated;
using Java.Interop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shared
{

    public partial class IonicReceivedEvents : Java.Lang.Object
    {

        #region calls

        /// <summary>
        /// Expects json whose data property holds a serialized Call. The call is stored as a new
        /// record pending upload and linked to its contacts and matters. It is then reloaded from
        /// storage and returned serialized. Any exception inside the try sends false with a null
        /// payload.
        /// </summary>
        [JavascriptInterfaceAttribute]
        [Export("AddCall")]
        public void AddCall(string json)
        {
            // The data token is turned back into JSON text so it can be deserialized as a Call
            // below; a missing data key throws here, outside the try.
            string data = JObject.Parse(json)["data"].ToString();
            try
            {
                var CallData = JsonConvert.DeserializeObject<VelneNia.DataAccessLayer.Call>(data);
                if(CallData.Contacts.Count > 0)
                {
                    foreach(Contact con in CallData.Contacts)
                    {
                        // Contacts sent by the web layer may carry only the local Identifier, so
                        // the stored contact supplies the ExternalIdentifier before the relation
                        // upserts below; if no stored contact is found, the contact keeps a null
                        // ExternalIdentifier.
                        if (con.ExternalIdentifier == null)
                        {
                            Contact contactDetails = Contact.GetContactWithIdentifier(con.Identifier);
                            if (contactDetails != null)
                            {
                                con.ExternalIdentifier = contactDetails.ExternalIdentifier;
                            }
                        }
                    }
                }
                if (CallData.Matters.Count > 0)
                {
                    foreach (Matter mat in CallData.Matters)
                    {
                        // Same lookup as for contacts, filling each matter's ExternalIdentifier
                        // from the stored matter when it is missing.
                        if (mat.ExternalIdentifier == null)
                        {
                            Matter matterDetails = Matter.GetMatterWithIdentifier(mat.Identifier);
                            if (matterDetails != null)
                            {
                                mat.ExternalIdentifier = matterDetails.ExternalIdentifier;
                            }
                        }
                    }
                }

                // HasError with NewToUpload marks the record as never uploaded; EditCall uses
                // NotSynced instead once the call has an ExternalIdentifier.
                CallData.HasError = true;
                CallData.ErrorType = ErrorType.NewToUpload;

                // The row is inserted before the delta and relations, which all refer to
                // CallData.Identifier.
                Call.InsertCall(CallData);

                EntityMobileDelta.ProcessEntityMobileDelta(new EntityMobileDelta() { EntityType = EntityTypes.Call, Identifier = CallData.Identifier, DeltaType = EntityMobileDelta.DeltaTypes.Added });
                if (CallData.Contacts.Count > 0)
                {
                    // One Added relation per contact, with the contact as the left entity and the
                    // call as the right one; GetActivitiesForContact reads these relations back by
                    // their left side.
                    for (int i = 0; i < CallData.Contacts.Count; i++)
                    {
                        TangoRelation.UpsertRelation(EntityTypes.Contact, CallData.Contacts[i], EntityTypes.Call, CallData, "", TangoRelation.StatusTypes.Added, "");
                    }
                }
                if (CallData.Matters.Count > 0)
                {
                    for (int i = 0; i < CallData.Matters.Count; i++)
                    {
                        TangoRelation.UpsertRelation(EntityTypes.Matter, CallData.Matters[i], EntityTypes.Call, CallData, "", TangoRelation.StatusTypes.Added, "");
                    }
                }
                // The reply is built from the call reloaded from storage, not from the posted
                // object, so the web layer gets the record as the store now holds it.
                HideSpinner("");

                CallData = Call.GetCallDetails(CallData.Identifier, CallData.ExternalIdentifier, true);

                IonicCallback.AddCall(true, JsonConvert.SerializeObject(CallData));
            }
            catch (Exception e)
            {
                // On failure the message is logged, the spinner is hidden and the web layer gets
                // false with no data.
                System.Console.WriteLine("Error AddCall: " + e.Message);
                HideSpinner("");
                IonicCallback.AddCall(false, null);
            }
        }

        /// <summary>
        /// Follows the same steps as AddCall, but it updates the existing row and stamps
        /// LastModified. It replaces the call's contact and matter relations instead of only adding
        /// them, and it records an Updated delta.
        /// </summary>
        [JavascriptInterfaceAttribute]
        [Export("EditCall")]
        public void EditCall(string json)
        {
            string data = JObject.Parse(json)["data"].ToString();
            try
            {
                var CallData = JsonConvert.DeserializeObject<VelneNia.DataAccessLayer.Call>(data);
                // The modification time comes from the device clock in UTC and is set before the
                // update so it is saved with the row.
                CallData.LastModified = DateTime.UtcNow;
                if (CallData.Contacts.Count > 0)
                {
                    foreach (Contact con in CallData.Contacts)
                    {
                        if (con.ExternalIdentifier == null)
                        {
                            Contact contactDetails = Contact.GetContactWithIdentifier(con.Identifier);
                            if (contactDetails != null)
                            {
                                con.ExternalIdentifier = contactDetails.ExternalIdentifier;
                            }
                        }
                    }
                }
                if (CallData.Matters.Count > 0)
                {
                    foreach (Matter mat in CallData.Matters)
                    {
                        if (mat.ExternalIdentifier == null)
                        {
                            Matter matterDetails = Matter.GetMatterWithIdentifier(mat.Identifier);
                            if (matterDetails != null)
                            {
                                mat.ExternalIdentifier = matterDetails.ExternalIdentifier;
                            }
                        }
                    }
                }
                // The error type depends on whether the call was ever uploaded. With an
                // ExternalIdentifier it becomes NotSynced. With a null ExternalIdentifier it stays
                // NewToUpload, as for a call added offline and edited before syncing.
                CallData.HasError = true;
                CallData.ErrorType = ErrorType.NotSynced;

                if (CallData.ExternalIdentifier == null)
                {
                    CallData.ErrorType = ErrorType.NewToUpload;
                }
                Call.UpdateCall(CallData);

                EntityMobileDelta.ProcessEntityMobileDelta(new EntityMobileDelta() { EntityType = EntityTypes.Call, Identifier = CallData.Identifier, DeltaType = EntityMobileDelta.DeltaTypes.Updated });
                // All contact-to-call relations for this call are removed before the current
                // contacts are upserted, so contacts dropped in the edit lose their link. For
                // example, editing contacts A and B down to B alone leaves only B's relation.
                // Upserting first would let this delete remove the new links.
                TangoRelation.DeleteRelationWithRightIdentifier(CallData.Identifier, EntityTypes.Contact, EntityTypes.Call);
                if (CallData.Contacts.Count > 0)
                {
                    for (int i = 0; i < CallData.Contacts.Count; i++)
                    {
                        TangoRelation.UpsertRelation(EntityTypes.Contact, CallData.Contacts[i], EntityTypes.Call, CallData, "", TangoRelation.StatusTypes.Updated, "");
                    }
                }
                // Same delete-then-upsert step for matters, done only after the contact relations
                // are finished.
                TangoRelation.DeleteRelationWithRightIdentifier(CallData.Identifier, EntityTypes.Matter, EntityTypes.Call);
                if (CallData.Matters.Count > 0)
                {
                    for (int i = 0; i < CallData.Matters.Count; i++)
                    {
                        TangoRelation.UpsertRelation(EntityTypes.Matter, CallData.Matters[i], EntityTypes.Call, CallData, "", TangoRelation.StatusTypes.Updated, "");
                    }
                }

                HideSpinner("");

                CallData = Call.GetCallDetails(CallData.Identifier, CallData.ExternalIdentifier, true);
                IonicCallback.EditCall(true, JsonConvert.SerializeObject(CallData));
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error EditCall: " + e.Message);
                HideSpinner("");
                IonicCallback.EditCall(false, null);
            }
        }

        /// <summary>
        /// Expects the data property to hold a serialized Call, of which only Identifier is used.
        /// The method records a Deleted delta and reports success with that identifier. On failure,
        /// the callback receives the full exception text rather than null.
        /// </summary>
        [JavascriptInterfaceAttribute]
        [Export("DeleteCall")]
        public void DeleteCall(string json)
        {
            string identifier = JObject.Parse(json)["data"].ToString();
            try
            {
                // The local named identifier holds the whole data JSON; it is deserialized as a
                // Call to read its Identifier.
                var CallData = JsonConvert.DeserializeObject<VelneNia.DataAccessLayer.Call>(identifier);
                EntityMobileDelta.ProcessEntityMobileDelta(new EntityMobileDelta() { EntityType = EntityTypes.Call, Identifier = CallData.Identifier, DeltaType = EntityMobileDelta.DeltaTypes.Deleted });
                HideSpinner("");

                IonicCallback.DeleteCall(true, CallData.Identifier);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error DeleteCall: " + e.Message);
                HideSpinner("");
                IonicCallback.DeleteCall(false, e.ToString());
            }
        }

        /// <summary>
        /// Runs as async void, so the web layer's call returns at once. An exception thrown after
        /// the await is still caught here, because it surfaces inside this try.
        /// </summary>
        [JavascriptInterfaceAttribute]
        [Export("SearchCall")]
        public async void SearchCall(string json)
        {
            string searchText = JObject.Parse(json)["searchText"].ToString();
            try
            {
                // The search text is lowercased before being passed on, as every search in
                // SearchActivity also does.
                searchText = searchText.ToLower();

                await Call.SearchCall(searchText, ActivityCompletionTypes.all, false);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error SearchCall: " + e.Message);
                HideSpinner("");
                IonicCallback.SearchCall(false, null);
            }
        }

        /// <summary>
        /// Expects top-level Identifier and ExternalIdentifier keys, which are capitalized unlike
        /// the camelCase keys of GetActivitiesForContact. Unlike AddCall and EditCall, it passes
        /// the Call object to the callback without serializing it.
        /// </summary>
        [JavascriptInterfaceAttribute]
        [Export("GetCallDetail")]
        public void GetCallDetail(string json)
        {
            JObject obj = JObject.Parse(json);
            try
            {
                string identifier = obj["Identifier"].ToString();
                // A missing key makes the indexer return null and ToString throw, which lands in
                // the catch; a JSON null value gives an empty string instead.
                string externalIdentifier = obj["ExternalIdentifier"].ToString();

                var CallData = Call.GetCallDetails(identifier, externalIdentifier, true);

                HideSpinner("");

                if (CallData != null)
                {
                    IonicCallback.GetCallDetail(true, CallData);
                }
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error GetCallDetail: " + e.Message);
                HideSpinner("");
                IonicCallback.GetCallDetail(false, null);
            }
        }

        #endregion

        #region activity

        /// <summary>
        /// Reads searchText, returnEntityType and completionType, running each matching search in
        /// turn and collecting the results in one Activity. EntityTypes.All runs every search, and
        /// any other single type runs only its own.
        /// </summary>
        [JavascriptInterfaceAttribute]
        [Export("SearchActivity")]
        public async void SearchActivity(string json)
        {
            JObject searchData = JObject.Parse(json);
            try
            {

                string searchString = searchData["searchText"].ToString();
                // Both numbers are parsed with Convert.ToInt32, so non-numeric text throws into
                // the catch. The casts are not range-checked, so a number matching no branch
                // yields an empty Activity and a false success flag.
                EntityTypes searchArea = (EntityTypes)(Convert.ToInt32(searchData["returnEntityType"].ToString()));
                ActivityCompletionTypes completionType = (ActivityCompletionTypes)(Convert.ToInt32(searchData["completionType"].ToString()));


                Activity activities = new Activity();

                if (searchArea == EntityTypes.Calendar || searchArea == EntityTypes.All)
                {
                    // Each search receives the lowercased text and the chosen completion type; the
                    // calendar search takes one more true argument than the others.
                    var response = await Calendar.SearchCalendar(searchString.ToLower(), completionType, true, true);
                    activities.calendars = response;
                }

                if (searchArea == EntityTypes.Call || searchArea == EntityTypes.All)
                {
                    var response = await Call.SearchCall(searchString.ToLower(), completionType, true);
                    activities.calls = response;
                }

                if (searchArea == EntityTypes.Note || searchArea == EntityTypes.All)
                {
                    var response = await Note.SearchNote(searchString.ToLower(), completionType, true);
                    activities.notes = response;
                }

                if (searchArea == EntityTypes.ToDos || searchArea == EntityTypes.All)
                {
                    var response = await ToDos.SearchToDos(searchString.ToLower(), completionType, true);
                    activities.todos = response;
                }

                if (searchArea == EntityTypes.Document || searchArea == EntityTypes.All)
                {
                    var response = new System.Collections.Generic.List<Task>();
                }

                HideSpinner("");

                // Success means at least one item was found, according to getCount. For example, a
                // Call search with three matches reports true, while a search with no matches
                // reports false but still sends the empty Activity.
                IonicCallback.SearchActivity((activities != null && activities.getCount() > 0) ? true : false, activities);
            }
            catch (Exception e)
            {
                System.Console.WriteLine("Error Search Activity: " + e.Message);
                HideSpinner("");
                // On failure the spinner is hidden and the web layer gets false with a null
                // Activity.
                IonicCallback.SearchActivity(false, null);
            }
        }

        /// <summary>
        /// Sends the activities linked to one contact through the callback and also returns their
        /// total count directly to the JavaScript caller. Four flags select which types are
        /// gathered. For each enabled type, the relations with this contact on the left are read
        /// and each right-side entity is loaded. An entity is kept only if it exists, has
        /// AddToActivity set and has no pending Deleted delta.
        /// </summary>
        [JavascriptInterfaceAttribute]
        [Export("GetActivitiesForContact")]
        public int GetActivitiesForContact(string json)
        {
            JObject jobj = JObject.Parse(json);
            try
            {
                string identifier = jobj["identifier"].ToString();
                string externalIdentifier = jobj["externalIdentifier"].ToString();

                // Boolean.Parse accepts True or true, which matches how a JSON boolean token
                // prints; a missing flag or other text throws and the method returns 0.
                bool isCalendarEnabled = Boolean.Parse(jobj["isCalendarEnabled"].ToString());
                bool isCallEnabled = Boolean.Parse(jobj["isCallEnabled"].ToString());
                bool isNoteEnabled = Boolean.Parse(jobj["isNoteEnabled"].ToString());
                bool isToDoEnabled = Boolean.Parse(jobj["isToDoEnabled"].ToString());

                var calendarsList = new System.Collections.Generic.List<Calendar>();
                var callsList = new System.Collections.Generic.List<Call>();
                var notesList = new System.Collections.Generic.List<Note>();
                var todoList = new System.Collections.Generic.List<ToDos>();

                // The contact is loaded once and then set as the only entry in each kept item's
                // Contacts list, replacing whatever contacts that item had.
                Contact contact = Contact.GetContactDetails(identifier, "");

                var activities = new Activity();

                if (isCalendarEnabled)
                {
                    var relations = TangoRelation.GetRelationsWithLeft(identifier, externalIdentifier, EntityTypes.Contact, EntityTypes.Calendar);
                    if (relations.Count > 0)
                    {
                        foreach (TangoRelation relation in relations)
                        {
                            Calendar cal = null;
                            cal = Calendar.GetCalendarDetails(relation.RightEntityIdentifier, relation.RightEntityExternalIdentifier, false);

                            // Items deleted on the device keep their relations until synced, so
                            // the Deleted deltas are checked by Identifier. For example, a
                            // calendar entry with a Deleted delta is skipped even though its
                            // relation still exists. The delta list is fetched again on every loop
                            // pass.
                            if (cal != null && cal.AddToActivity && !EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Calendar, EntityMobileDelta.DeltaTypes.Deleted).Exists(item => item.Identifier == cal.Identifier))
                            {
                                cal.Contacts = new System.Collections.Generic.List<Contact>() { contact };
                                calendarsList.Add(cal);
                            }
                        }
                    }
                }

                if (isCallEnabled)
                {
                    var relations = TangoRelation.GetRelationsWithLeft(identifier, externalIdentifier, EntityTypes.Contact, EntityTypes.Call);
                    if (relations.Count > 0)
                    {
                        foreach (TangoRelation relation in relations)
                        {
                            Call call = null;
                            call = Call.GetCallDetails(relation.RightEntityIdentifier, relation.RightEntityExternalIdentifier, false);
                            // Same filter as for calendars; a call removed through DeleteCall has
                            // a Deleted delta and is skipped here.
                            if (call != null && call.AddToActivity && !EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Call, EntityMobileDelta.DeltaTypes.Deleted).Exists(item => item.Identifier == call.Identifier))
                            {
                                call.Contacts = new System.Collections.Generic.List<Contact>() { contact };
                                callsList.Add(call);
                            }
                        }
                    }
                }

                if (isNoteEnabled)
                {
                    var relations = TangoRelation.GetRelationsWithLeft(identifier, externalIdentifier, EntityTypes.Contact, EntityTypes.Note);
                    if (relations.Count > 0)
                    {
                        foreach (TangoRelation relation in relations)
                        {
                            Note note = null;
                            note = Note.GetNoteDetails(relation.RightEntityIdentifier, relation.RightEntityExternalIdentifier, false);
                            // Same filter applied to notes, using the Deleted deltas recorded for
                            // the Note entity type.
                            if (note != null && note.AddToActivity && !EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Note, EntityMobileDelta.DeltaTypes.Deleted).Exists(item => item.Identifier == note.Identifier))
                            {
                                note.Contacts = new System.Collections.Generic.List<Contact>() { contact };
                                notesList.Add(note);
                            }
                        }
                    }
                }

                if (isToDoEnabled)
                {
                    var relations = TangoRelation.GetRelationsWithLeft(identifier, externalIdentifier, EntityTypes.Contact, EntityTypes.ToDos);
                    if (relations.Count > 0)
                    {
                        foreach (TangoRelation relation in relations)
                        {
                            ToDos todo = null;
                            todo = ToDos.GetToDosDetails(relation.RightEntityIdentifier, relation.RightEntityExternalIdentifier, false);
                            if (todo != null && todo.AddToActivity && !EntityMobileDelta.GetEntityMobileDelta(EntityTypes.ToDos, EntityMobileDelta.DeltaTypes.Deleted).Exists(item => item.Identifier == todo.Identifier))
                            {
                                todo.Contacts = new System.Collections.Generic.List<Contact>() { contact };
                                todoList.Add(todo);
                            }
                        }
                    }
                }

                // Disabled types still get empty lists rather than null, so the count sum below
                // never meets a null list.
                activities.calendars = calendarsList;
                activities.calls = callsList;
                activities.notes = notesList;
                activities.todos = todoList;

                IonicCallback.GetActivitiesForContact(true, activities);

                // For example, 2 calendars, 0 calls, 3 notes and 1 to-do return 6.
                return activities.calendars.Count + activities.calls.Count + activities.notes.Count + activities.todos.Count;
            }
            catch (Exception e)
            {
                // Unlike the other handlers, this one does not hide the spinner; on failure it
                // sends false with null and returns 0.
                System.Console.WriteLine("Error Get Activities for Contact: " + e.Message);
                IonicCallback.GetActivitiesForContact(false, null);
                return 0;
            }
        }

        #endregion
    }
}
