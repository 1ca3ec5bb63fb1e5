/*
 * Exposes time card operations to JavaScript running in an Android WebView: each exported method
 * takes a JSON string, reads or writes time cards and their links through the data layer, hides
 * the spinner in most paths and reports back through IonicCallback. Add and Edit keep only
 * external identifiers on the work code and projects, set the employee from the session login,
 * flag the card for upload, store it, queue a mobile delta and rebuild its relations. They then
 * re-read the stored card so the reply carries relation data. Delete only queues a Deleted delta,
 * Remove drops a pending delta, and the remaining methods run lookups and return what they find.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelneNia.DataAccessLayer;
using Android.Webkit;
using VelneNia.IonicRelated;
using Java.Interop;
using Java.Lang;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shared
{
    /// <summary>
    /// Class that handles the call from web to the native app.
    /// </summary>
    public partial class IonicReceivedEvents : Java.Lang.Object
    {
        #region TimeCardManagement

        /// <summary>
        /// Adds the TimeCard with the specified json.
        /// </summary>
        /// <param name="json">JSON.</param>
        [JavascriptInterface]
        [Export("AddTimeCard")]
        public void AddTimeCard(string json)
        {
            // Parsing runs before the try block, so malformed JSON or a missing "data" key throws
            // back to the JavaScript caller with no IonicCallback and no HideSpinner call.
            JObject parameters = JObject.Parse(json);
            string timeCardData = parameters["data"].ToString();
            // A missing relationType or relationIdentifier becomes an empty string, which makes
            // the relation block further down skip entirely.
            string relationType = parameters["relationType"] != null ? parameters["relationType"].ToString() : "";
            string relationIdentifier = parameters["relationIdentifier"] != null ? parameters["relationIdentifier"].ToString() : "";
            // The conditional yields a JToken (false is implicitly wrapped) that is then cast to
            // bool; an absent key gives false, and a non-boolean value throws here, outside the
            // try.
            bool timerActive = (bool) (parameters["timerActive"] != null ? parameters["timerActive"] : false);
            try
            {
                TimeCard timeCard = JsonConvert.DeserializeObject<TimeCard>(timeCardData);
                // The work code sent by the web is replaced by a new object carrying only the
                // ExternalIdentifier of the locally stored match; if no local match exists the
                // deserialized work code is kept unchanged.
                if (timeCard.WorkCode != null)
                {
                    WorkCode workCode = WorkCode.GetWorkCodeWithIdentifier(timeCard.WorkCode.Identifier);
                    if (workCode != null)
                        timeCard.WorkCode = new WorkCode { ExternalIdentifier = workCode.ExternalIdentifier };
                }

                // Projects must be non-null here; a null list throws and ends in the catch block
                // with a failed callback.
                if (timeCard.Projects.Count > 0)
                {
                    // Projects with no local match are dropped: three projects sent with one
                    // unknown identifier leave a list of two, each holding only its
                    // ExternalIdentifier.
                    List<Project> list = new List<Project>();
                    foreach (Project project in timeCard.Projects)
                    {
                        Project itemProject = Project.GetProjectWithIdentifier(project.Identifier);
                        if (itemProject != null)
                            list.Add(new Project {ExternalIdentifier = itemProject.ExternalIdentifier});
                    }

                    timeCard.Projects = list;
                }

                // The employee always comes from the logged-in operator when the session parameter
                // exists, overriding any employee sent in the JSON; otherwise the deserialized
                // value stays.
                SessionParameter sessionParameter = SessionParameter.GetSessionParameter("SESSION_APPOPERATOR");
                if (sessionParameter != null)
                    timeCard.Employee = Employee.GetEmployeeWithLoginUser(sessionParameter.ParameterValue);

                
                // HasError with NewToUpload marks a record that has never reached the server and
                // must be uploaded at the next sync.
                timeCard.HasError = true;
                timeCard.ErrorType = ErrorType.NewToUpload;

                TimeCard.InsertTimeCard(timeCard);

                // While a timer is running no Added delta is queued for the new card; the card is
                // still inserted and linked.
                if (!timerActive)
                    EntityMobileDelta.ProcessEntityMobileDelta(new EntityMobileDelta
                    {
                        EntityType = EntityTypes.TimeCard,
                        Identifier = timeCard.Identifier,
                        DeltaType = EntityMobileDelta.DeltaTypes.Added
                    });

                //Guardando las relaciones
                if (timeCard.Contacts.Count > 0)
                {
                    // Each contact is linked to the card as an Added relation; Contacts, like
                    // Matters below, must be non-null or the catch block runs after the insert has
                    // already happened.
                    for (int i = 0; i < timeCard.Contacts.Count; i++)
                    {
                        TangoRelation.UpsertRelation(EntityTypes.Contact, timeCard.Contacts[i], EntityTypes.TimeCard, timeCard, "", TangoRelation.StatusTypes.Added);
                    }
                }

                if (timeCard.Matters.Count > 0)
                {
                    for (int i = 0; i < timeCard.Matters.Count; i++)
                    {
                        TangoRelation.UpsertRelation(EntityTypes.Matter, timeCard.Matters[i], EntityTypes.TimeCard, timeCard, "", TangoRelation.StatusTypes.Added);
                    }
                }

                #region Cuando el time card se guarda como resumen es necesario guardar la relacion

                // Both values must be non-empty for the card to be linked back to the activity it
                // summarizes, such as a call or a meeting.
                if (relationType != null && !relationType.Equals("") && relationIdentifier != null && !relationIdentifier.Equals(""))
                {
                    // relationType carries the numeric value of EntityTypes; a non-numeric string
                    // throws here, and the insert and relations above are not undone.
                    EntityTypes myRelationType = (EntityTypes)System.Convert.ToInt32(relationType);
                    switch (myRelationType)
                    {
                        case EntityTypes.Call:
                            // If no call has this identifier the lookup result is null and the
                            // next lines throw into the catch block.
                            Call call = Call.GetCallWithIdentifier(relationIdentifier);
                            TangoRelation.UpsertRelation(EntityTypes.Call, call, EntityTypes.TimeCard, timeCard, "", TangoRelation.StatusTypes.Added);
                            // The activity is flagged as billed and pending sync: NotSynced when
                            // it already has an ExternalIdentifier, NewToUpload when it was never
                            // uploaded.
                            call.IsBilled = true;
                            call.HasError = true;
                            call.ErrorType = ErrorType.NotSynced;
                            if (call.ExternalIdentifier == null)
                            {
                                call.ErrorType = ErrorType.NewToUpload;
                            }
                            Call.UpdateCall(call);

                            // Process Mobile Delta
                            EntityMobileDelta.ProcessEntityMobileDelta(EntityTypes.Call, call.Identifier, EntityMobileDelta.DeltaTypes.Updated);
                            CallDeltaDto callDelta = new CallDeltaDto();
                            callDelta.UpdatedCalls.Add(call);
                            IonicBroadcast.CallsDelta(callDelta);

                            break;
                        case EntityTypes.Calendar:
                            // Same steps as the call case: link, mark billed and pending, update,
                            // queue an Updated delta, then broadcast.
                            Calendar calendar = Calendar.GetCalendarWithIdentifier(relationIdentifier);
                            TangoRelation.UpsertRelation(EntityTypes.Calendar, calendar, EntityTypes.TimeCard, timeCard, "", TangoRelation.StatusTypes.Added);
                            calendar.IsBilled = true;
                            calendar.HasError = true;
                            calendar.ErrorType = ErrorType.NotSynced;
                            if (calendar.ExternalIdentifier == null)
                            {
                                calendar.ErrorType = ErrorType.NewToUpload;
                            }
                            Calendar.UpdateCalendar(calendar);

                            // Process Mobile Delta
                            EntityMobileDelta.ProcessEntityMobileDelta(EntityTypes.Calendar, calendar.Identifier, EntityMobileDelta.DeltaTypes.Updated);
                            CalendarDeltaDto calendarDelta = new CalendarDeltaDto();
                            calendarDelta.UpdatedCalendars.Add(calendar);
                            IonicBroadcast.CalendarsDelta(calendarDelta);

                            break;
                        case EntityTypes.ToDos:
                            // Same steps as the call case, applied to the to-do.
                            ToDos toDos = ToDos.GetToDosWithIdentifier(relationIdentifier);
                            TangoRelation.UpsertRelation(EntityTypes.ToDos, toDos, EntityTypes.TimeCard, timeCard, "", TangoRelation.StatusTypes.Added);
                            toDos.IsBilled = true;
                            toDos.HasError = true;
                            toDos.ErrorType = ErrorType.NotSynced;
                            if (toDos.ExternalIdentifier == null)
                            {
                                toDos.ErrorType = ErrorType.NewToUpload;
                            }
                            ToDos.UpdateToDos(toDos);

                            // Process Mobile Delta
                            EntityMobileDelta.ProcessEntityMobileDelta(EntityTypes.ToDos, toDos.Identifier, EntityMobileDelta.DeltaTypes.Updated);
                            ToDosDeltaDto toDosDelta = new ToDosDeltaDto();
                            toDosDelta.UpdatedToDos.Add(toDos);
                            IonicBroadcast.ToDosDelta(toDosDelta);

                            break;
                        case EntityTypes.Note:
                            // Same steps as the call case, applied to the note.
                            Note note = Note.GetNoteWithIdentifier(relationIdentifier);
                            TangoRelation.UpsertRelation(EntityTypes.Note, note, EntityTypes.TimeCard, timeCard, "", TangoRelation.StatusTypes.Added);
                            note.IsBilled = true;
                            note.HasError = true;
                            note.ErrorType = ErrorType.NotSynced;
                            if (note.ExternalIdentifier == null)
                            {
                                note.ErrorType = ErrorType.NewToUpload;
                            }
                            Note.UpdateNote(note);

                            // Process Mobile Delta
                            EntityMobileDelta.ProcessEntityMobileDelta(EntityTypes.Note, note.Identifier, EntityMobileDelta.DeltaTypes.Updated);
                            NoteDeltaDto noteDelta = new NoteDeltaDto();
                            noteDelta.UpdatedNotes.Add(note);
                            IonicBroadcast.NotesDelta(noteDelta);

                            break;
                        default:
                            break;
                    }
                }

                #endregion

                HideSpinner("");

                // Query the time card to correctly return the relation data.
                timeCard = TimeCard.GetTimeCardDetails(timeCard.Identifier, timeCard.ExternalIdentifier, true);
                // The card sent back is the freshly read copy from the store, not the deserialized
                // input, so it includes the relations just written.
                IonicCallback.AddTimeCard(true, JsonConvert.SerializeObject(timeCard));
            }
            catch (System.Exception exception)
            {
                // Any failure after parsing ends here, with a false flag and no card data.
                System.Console.WriteLine("Error AddTimeCard: " + exception.Message);
                HideSpinner("");
                IonicCallback.AddTimeCard(false, null);
            }
        }

        /// <summary>
        /// Edits the TimeCard with the specified json.
        /// </summary>
        /// <param name="json">JSON.</param>
        [JavascriptInterface]
        [Export("EditTimeCard")]
        public void EditTimeCard(string json)
        {
            // As in AddTimeCard, parsing and the "data" lookup sit outside the try block.
            JObject parameters = JObject.Parse(json);
            string timeCardData = parameters["data"].ToString();
            try
            {
                TimeCard timeCard = Newtonsoft.Json.JsonConvert.DeserializeObject<TimeCard>(timeCardData);
                // The modification time is stamped in UTC on every edit, whatever the web sent.
                timeCard.LastModified = DateTime.UtcNow;
                // When the web omits the ExternalIdentifier it is taken from the stored card; if
                // no stored card exists the null-conditional leaves it null.
                if (string.IsNullOrEmpty(timeCard.ExternalIdentifier))
                {
                    timeCard.ExternalIdentifier = TimeCard.GetTimeCardWithIdentifier(timeCard.Identifier)?.ExternalIdentifier;
                }

                // Saving just the ExternalIdentifier of the relations
                if (timeCard.Contacts != null && timeCard.Contacts.Count > 0)
                {
                    // Unlike the work code and projects, contacts keep their other fields and only
                    // gain a missing ExternalIdentifier from the local store, in place.
                    foreach (Contact contact in timeCard.Contacts)
                    {
                        if (contact.ExternalIdentifier == null)
                        {
                            Contact itemContact = Contact.GetContactWithIdentifier(contact.Identifier);
                            if (itemContact != null)
                                contact.ExternalIdentifier = itemContact.ExternalIdentifier;
                        }
                    }
                }

                // Same rewrite as in AddTimeCard: only the ExternalIdentifier of a known work code
                // is kept.
                if (timeCard.WorkCode != null)
                {
                    WorkCode workCode = WorkCode.GetWorkCodeWithIdentifier(timeCard.WorkCode.Identifier);
                    if (workCode != null)
                        timeCard.WorkCode = new WorkCode { ExternalIdentifier = workCode.ExternalIdentifier };
                }

                // Here a null list is skipped instead of throwing; unknown projects are still
                // dropped.
                if (timeCard.Projects != null)
                {
                    List<Project> list = new List<Project>();
                    foreach (Project project in timeCard.Projects)
                    {
                        Project itemProject = Project.GetProjectWithIdentifier(project.Identifier);
                        if (itemProject != null)
                            list.Add(new Project { ExternalIdentifier = itemProject.ExternalIdentifier });
                    }

                    timeCard.Projects = list;
                }

                SessionParameter sessionParameter = SessionParameter.GetSessionParameter("SESSION_APPOPERATOR");
                if (sessionParameter != null)
                    timeCard.Employee = Employee.GetEmployeeWithLoginUser(sessionParameter.ParameterValue);

                // A card already known to the server is marked NotSynced; one without an
                // ExternalIdentifier is still NewToUpload.
                timeCard.HasError = true;
                timeCard.ErrorType = ErrorType.NotSynced;
                if (string.IsNullOrEmpty(timeCard.ExternalIdentifier))
                {
                    timeCard.ErrorType = ErrorType.NewToUpload;
                }
                // The delta queued next is Added when ExternalIdentifier is empty and Updated
                // otherwise, so a card created offline and edited before any sync is still sent as
                // a new record.
                TimeCard.UpdateTimeCard(timeCard);

                // Process Mobile Delta
                EntityMobileDelta.ProcessEntityMobileDelta(new EntityMobileDelta
                {
                    EntityType = EntityTypes.TimeCard,
                    Identifier = timeCard.Identifier,
                    ExternalIdentifier = timeCard.ExternalIdentifier,
                    DeltaType = string.IsNullOrEmpty(timeCard.ExternalIdentifier) ? EntityMobileDelta.DeltaTypes.Added : EntityMobileDelta.DeltaTypes.Updated
                });

                //Guardando cambios en las relaciones
                TangoRelation.DeleteRelationWithRightIdentifier(timeCard.Identifier, EntityTypes.Contact, EntityTypes.TimeCard);
                // The delete just above removes every contact relation of this card, so the list
                // from the web replaces the old links instead of merging with them; removed
                // contacts lose their link.
                if (timeCard.Contacts.Count > 0)
                {
                    for (int i = 0; i < timeCard.Contacts.Count; i++)
                    {
                        TangoRelation.UpsertRelation(EntityTypes.Contact, timeCard.Contacts[i], EntityTypes.TimeCard, timeCard, "", TangoRelation.StatusTypes.Updated);
                    }
                }

                // Matter relations are replaced the same way, with delete first and then one
                // Updated relation per matter.
                TangoRelation.DeleteRelationWithRightIdentifier(timeCard.Identifier, EntityTypes.Matter, EntityTypes.TimeCard);
                if (timeCard.Matters.Count > 0)
                {
                    for (int i = 0; i < timeCard.Matters.Count; i++)
                    {
                        TangoRelation.UpsertRelation(EntityTypes.Matter, timeCard.Matters[i], EntityTypes.TimeCard, timeCard, "", TangoRelation.StatusTypes.Updated);
                    }
                }

                // The link to a summarized activity is not rebuilt; only its status is touched.
                TangoRelation relation = TimeCard.GetTimeCardRelationWithActivities(timeCard.Identifier);
                if (relation != null)
                {
                    // A relation with status None becomes Updated so it is sent again; any other
                    // status, such as Added, is kept so an unsynced link is not downgraded.
                    if (relation.RelationStatus == TangoRelation.StatusTypes.None)
                        relation.RelationStatus = TangoRelation.StatusTypes.Updated;
                    TangoRelation.UpsertRelation(relation);
                }

                // The spinner is hidden before the card is re-read for the reply.
                HideSpinner("");

                // Query the time card to correctly return the relation data.
                timeCard = TimeCard.GetTimeCardDetails(timeCard.Identifier, timeCard.ExternalIdentifier, true);
                // As in AddTimeCard, the reply is the re-read card with its current relations.
                IonicCallback.EditTimeCard(true, JsonConvert.SerializeObject(timeCard));
            }
            catch (System.Exception exception)
            {
                System.Console.WriteLine("Error EditTimeCard: " + exception.Message);
                HideSpinner("");
                IonicCallback.EditTimeCard(false, null);
            }
        }

        /// <summary>
        /// Deletes the TimeCard with the specified json.
        /// </summary>
        /// <param name="json">JSON.</param>
        [JavascriptInterface]
        [Export("DeleteTimeCard")]
        public void DeleteTimeCard(string json)
        {
            JObject parameters = JObject.Parse(json);
            string timeCardData = parameters["data"].ToString();
            try
            {
                // Only a Deleted delta is queued here; this method itself calls no delete on the
                // stored time card.
                TimeCard timeCard = Newtonsoft.Json.JsonConvert.DeserializeObject<TimeCard>(timeCardData);

                // Process Mobile Delta
                EntityMobileDelta.ProcessEntityMobileDelta(new EntityMobileDelta
                {
                    EntityType = EntityTypes.TimeCard,
                    Identifier = timeCard.Identifier,
                    DeltaType = EntityMobileDelta.DeltaTypes.Deleted
                });

                HideSpinner("");
                // Success returns the card identifier, while the failure path below returns the
                // exception text in the same argument.
                IonicCallback.DeleteTimeCard(true, timeCard.Identifier);
            }
            catch (System.Exception exception)
            {
                System.Console.WriteLine("Error DeleteTimeCard: " + exception.Message);
                HideSpinner("");
                IonicCallback.DeleteTimeCard(false, exception.ToString());
            }
        }

        /// <summary>
        /// Remove the Time Card from list of pending deltas
        /// </summary>
        /// <param name="json">JSON.</param>
        [JavascriptInterface]
        [Export("RemoveTimeCard")]
        public void RemoveTimeCard(string json)
        {
            JObject parameters = JObject.Parse(json);
            // Here "data" is the card identifier string itself, not a serialized card.
            string timeCardId = parameters["data"].ToString();
            try
            {
                // An empty identifier does nothing; in every path this method sends no callback
                // and does not hide the spinner.
                if (!string.IsNullOrEmpty(timeCardId))
                {
                    // The pending delta found by identifier is deleted, so the card's queued
                    // change is not sent at the next sync.
                    EntityMobileDelta entityMobileDelta = EntityMobileDelta.GetEntityMobileDeltaWithIdentifier(timeCardId);
                    if (entityMobileDelta != null)
                    {
                        EntityMobileDelta.DeleteEntityMobileDelta(entityMobileDelta);
                    }
                }
            }
            catch (System.Exception exception)
            {
                // Errors are only logged; the web gets no failure notice.
                System.Console.WriteLine("Error RemoveTimeCard: " + exception.Message);
            }
        }

        /// <summary>
        /// Searches the TimeCard with the specified json.
        /// </summary>
        /// <param name="json">JSON.</param>
        [JavascriptInterface]
        [Export("SearchTimeCard")]
        public void SearchTimeCard(string json)
        {
            JObject parameters = JObject.Parse(json);
            // A missing searchText key throws here, outside the try, like the other parses.
            string text = parameters["searchText"].ToString();
            try
            {
                // The empty list is replaced by the search result at once.
                List<TimeCard> timeCards = new List<TimeCard>();
                timeCards = TimeCard.SearchTimeCard(text);
                HideSpinner("");
                // Success is reported whenever the search returns a list, including an empty one;
                // only a null result counts as failure.
                IonicCallback.SearchTimeCard(timeCards != null, timeCards);
            }
            catch (System.Exception exception)
            {
                System.Console.WriteLine("Error SearchTimeCard: " + exception.Message);
                HideSpinner("");
                IonicCallback.SearchTimeCard(false, null);
            }
        }

        /// <summary>
        /// Gets the TimeCard with the specified json.
        /// </summary>
        /// <param name="json">JSON.</param>
        [JavascriptInterface]
        [Export("GetTimeCardDetail")]
        public void GetTimeCardDetail(string json)
        {
            JObject parameters = JObject.Parse(json);
            try
            {
                // The keys are read inside the try, so a missing Identifier or ExternalIdentifier
                // ends in the catch with a failed callback.
                string timeCardI = parameters["Identifier"].ToString();
                string timeCardEI = parameters["ExternalIdentifier"].ToString();

                TimeCard timeCard = TimeCard.GetTimeCardDetails(timeCardI, timeCardEI, true);
                HideSpinner("");
                // When no card is found the spinner is hidden but no callback is sent.
                if (timeCard != null)
                {
                    IonicCallback.GetTimeCardDetail(true, timeCard);
                }
            }
            catch (System.Exception exception)
            {
                System.Console.WriteLine("Error GetTimeCardDetail: " + exception.Message);
                HideSpinner("");
                IonicCallback.GetTimeCardDetail(false, null);
            }
        }

        /// <summary>
        /// Get work codes with the specified json.
        /// </summary>
        /// <param name="json">JSON.</param>
        [JavascriptInterface]
        [Export("GetWorkCodes")]
        public void GetWorkCodes(string json)
        {
            JObject parameters = JObject.Parse(json);
            try
            {
                // All work codes are returned; nothing in the request narrows the list, and the
                // spinner is not hidden in either path.
                List<WorkCode> workCodes = WorkCode.GetWorkCodes();
                IonicCallback.GetWorkCodes(true, workCodes);
            }
            catch (System.Exception exception)
            {
                System.Console.WriteLine("Error GetWorkCodes: " + exception.Message);
                IonicCallback.GetWorkCodes(false, null);
            }
        }

        /// <summary>
        /// Gets the external types with the specified json.
        /// </summary>
        /// <param name="json">JSON.</param>
        [JavascriptInterface]
        [Export("GetExternalTypes")]
        public void GetExternalTypes(string json)
        {
            JObject parameters = JObject.Parse(json);
            // The requested type string is passed to the lookup and echoed back in the callback;
            // the failure path echoes "0" instead.
            string externalEntityType = parameters["externalEntityType"].ToString();
            try
            {
                List<ExternalTypes> externalList = ExternalTypes.GetExternalTypes(externalEntityType);
                IonicCallback.GetExternalTypes(true, externalList, externalEntityType);
            }
            catch (System.Exception exception)
            {
                System.Console.WriteLine("Error GetExternalTypes: " + exception.Message);
                IonicCallback.GetExternalTypes(false, null, "0");
            }
        }

        #endregion
    }
}
