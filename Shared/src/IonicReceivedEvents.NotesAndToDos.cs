/*
 * Receives note and to-do requests from the web page through the JavaScript bridge, each as a JSON
 * string, and answers through IonicCallback. Add and edit deserialize the item, fill in each
 * linked contact's or matter's missing ExternalIdentifier from the stored record, flag the item
 * for upload, write it, record an EntityMobileDelta, rebuild the contact and matter relations,
 * then re-read the stored details to send back. Delete only records a Deleted delta, search hands
 * the lowercased text to the model's search, and detail lookups read by both identifiers. Every
 * path that reaches its try block calls HideSpinner, except a successful search.
 */
using System;
using VelneNia.DataAccessLayer;
using VelneNia.IonicRelated;
using Android.Webkit;
using Java.Interop;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Shared
{
    public partial class IonicReceivedEvents : Java.Lang.Object
    {
        #region Note

        //Notes
        [JavascriptInterface]
        [Export("AddNote")]
        public void AddNote(String json)
        {
            // The data property is read before the try block, so invalid JSON or a missing data
            // property throws out of this method without hiding the spinner or calling back; for a
            // missing property the indexer yields null and ToString throws.
            String value = JObject.Parse(json)["data"].ToString();
            try
            {
                Note note = JsonConvert.DeserializeObject<Note>(value);
                // A null Contacts or Matters list throws here and is reported through the failure
                // callback; an empty list skips the loop.
                if (note.Contacts.Count > 0)
                {
                    foreach (Contact contact in note.Contacts)
                    {
                        // Only links whose ExternalIdentifier is null are backfilled, by copying
                        // it from the stored contact found by local Identifier; it stays null when
                        // no stored contact matches.
                        if(contact.ExternalIdentifier == null)
                        {
                            var con = Contact.GetContactWithIdentifier(contact.Identifier);
                            if(con != null)
                            {
                                contact.ExternalIdentifier = con.ExternalIdentifier;

                            }
                        }
                    }
                }
                if (note.Matters.Count > 0)
                {
                    foreach (Matter matter in note.Matters)
                    {
                        // Same backfill for linked matters, keyed on the matter's local
                        // Identifier.
                        if (matter.ExternalIdentifier == null)
                        {
                            var mat = Matter.GetMatterWithIdentifier(matter.Identifier);
                            if (mat != null)
                            {
                                matter.ExternalIdentifier = mat.ExternalIdentifier;

                            }
                        }
                    }
                }
                // Every new note is flagged with HasError and ErrorType.NewToUpload when it is stored.
                // This flag is set before the insert so the stored row carries it from the start.
                note.HasError = true;
                note.ErrorType = ErrorType.NewToUpload;
                // The insert runs before the delta and the relation writes, so if it throws none
                // of those steps run and the page gets the failure callback.
                Note.InsertNote(note);
                var mobileDelta = new EntityMobileDelta
                {
                    EntityType = EntityTypes.Note,
                    Identifier = note.Identifier,
                    DeltaType = EntityMobileDelta.DeltaTypes.Added
                };

                // The Added delta is keyed on the note's local Identifier, not the
                // ExternalIdentifier, which may still be null.
                EntityMobileDelta.ProcessEntityMobileDelta(mobileDelta);

                // Each linked contact and then each matter gets a relation with the note on the
                // right side; the objects passed already carry any ExternalIdentifier filled in
                // above.
                if (note.Contacts.Count > 0)
                {
                    for (int i = 0; i < note.Contacts.Count; i++)
                    {
                        TangoRelation.UpsertRelation(EntityTypes.Contact, note.Contacts[i], EntityTypes.Note, note);
                    }
                }
                if (note.Matters.Count > 0)
                {
                    for (int i = 0; i < note.Matters.Count; i++)
                    {
                        TangoRelation.UpsertRelation(EntityTypes.Matter, note.Matters[i], EntityTypes.Note, note);
                    }
                }

                // The spinner is hidden before the re-read, so a failure in GetNoteDetails lands
                // in the catch, which hides it again and reports failure even though the note is
                // already inserted.
                HideSpinner("");
                
                // The note is re-read by both identifiers so the page gets the stored form rather
                // than the submitted JSON; it is serialized to a string for the callback, whereas
                // GetNoteDetail passes the object itself.
                note = Note.GetNoteDetails(note.Identifier, note.ExternalIdentifier, true);
                    
                IonicCallback.AddNote(true, JsonConvert.SerializeObject(note));
            }
            catch (Exception err)
            {
                Console.WriteLine("Error AddNote: " + err.Message);
                HideSpinner("");
                IonicCallback.AddNote(false, null);
            }
        }

        [JavascriptInterface]
        [Export("EditNote")]
        public void EditNote(String json)
        {
            // Read outside the try, as in AddNote.
            String value = JObject.Parse(json)["data"].ToString();
            try
            {
                Note note = JsonConvert.DeserializeObject<Note>(value);
                // LastModified is always overwritten with the current UTC time, whatever the page
                // sent.
                note.LastModified = DateTime.UtcNow;
                if (note.Contacts.Count > 0)
                {
                    foreach (Contact contact in note.Contacts)
                    {
                        if (contact.ExternalIdentifier == null)
                        {
                            var con = Contact.GetContactWithIdentifier(contact.Identifier);
                            if (con != null)
                            {
                                contact.ExternalIdentifier = con.ExternalIdentifier;

                            }
                        }
                    }
                }
                if (note.Matters.Count > 0)
                {
                    foreach (Matter matter in note.Matters)
                    {
                        if (matter.ExternalIdentifier == null)
                        {
                            var mat = Matter.GetMatterWithIdentifier(matter.Identifier);
                            if (mat != null)
                            {
                                matter.ExternalIdentifier = mat.ExternalIdentifier;

                            }
                        }
                    }
                }
                // An edited note is flagged NotSynced when it has an ExternalIdentifier and
                // NewToUpload when it has none, so editing a note that never got one leaves it in
                // the same state AddNote gives.
                note.HasError = true;
                note.ErrorType = ErrorType.NotSynced;
                if (note.ExternalIdentifier == null)
                {
                    note.ErrorType = ErrorType.NewToUpload;
                }
                Note.UpdateNote(note);

                var mobileDelta = new EntityMobileDelta
                {
                    EntityType = EntityTypes.Note,
                    Identifier = note.Identifier,
                    DeltaType = EntityMobileDelta.DeltaTypes.Updated
                };

                EntityMobileDelta.ProcessEntityMobileDelta(mobileDelta);

                // All stored contact relations for this note are removed before the submitted ones
                // are upserted, so the stored links end up matching the edited list and a contact
                // dropped on the page loses its link; if an upsert then throws, the removed
                // relations are not put back.
                TangoRelation.DeleteRelationWithRightIdentifier(note.Identifier, EntityTypes.Contact, EntityTypes.Note);

                if (note.Contacts.Count > 0)
                {
                    for (int i = 0; i < note.Contacts.Count; i++)
                    {
                        // These upserts pass an empty string and StatusTypes.Updated explicitly,
                        // while AddNote relies on the method's defaults.
                        TangoRelation.UpsertRelation(EntityTypes.Contact, note.Contacts[i], EntityTypes.Note, note, "", TangoRelation.StatusTypes.Updated);
                    }
                }

                // Matter relations are replaced the same way, only after all contact relations are
                // done.
                TangoRelation.DeleteRelationWithRightIdentifier(note.Identifier, EntityTypes.Matter, EntityTypes.Note);

                if (note.Matters.Count > 0)
                {
                    for (int i = 0; i < note.Matters.Count; i++)
                    {
                        TangoRelation.UpsertRelation(EntityTypes.Matter, note.Matters[i], EntityTypes.Note, note, "", TangoRelation.StatusTypes.Updated);
                    }
                }
                HideSpinner("");
                
                // Re-read and serialized for the page, as in AddNote.
                note = Note.GetNoteDetails(note.Identifier, note.ExternalIdentifier, true);
                    
                IonicCallback.EditNote(true, JsonConvert.SerializeObject(note));
            }
            catch (Exception err)
            {
                Console.WriteLine("Error EditNote: " + err.Message);
                HideSpinner("");
                IonicCallback.EditNote(false, null);
            }
        }

        [JavascriptInterface]
        [Export("DeleteNote")]
        public void DeleteNote(String json)
        {

            // Read outside the try, as in AddNote.
            String value = JObject.Parse(json)["data"].ToString();
            try
            {
                Note note = JsonConvert.DeserializeObject<Note>(value);
                // Only the deserialized Identifier is used; this method removes nothing itself and
                // records a Deleted delta keyed on that local Identifier.
                var mobileDelta = new EntityMobileDelta
                {
                    EntityType = EntityTypes.Note,
                    Identifier = note.Identifier,
                    DeltaType = EntityMobileDelta.DeltaTypes.Deleted
                };

                EntityMobileDelta.ProcessEntityMobileDelta(mobileDelta);

                HideSpinner("");
                IonicCallback.DeleteNote(true, note.Identifier);
            }
            catch (Exception err)
            {
                Console.WriteLine("Error DeleteNote: " + err.Message);
                HideSpinner("");
                // On failure the page receives the full exception text rather than null, unlike
                // add and edit.
                IonicCallback.DeleteNote(false, err.ToString());
            }
        }

        /// <summary>
        /// Being async void, the method returns to the bridge at the first await; an exception from
        /// SearchNote is still caught below because the await sits inside the try.
        /// </summary>
        [JavascriptInterface]
        [Export("SearchNote")]
        public async void SearchNote(String json)
        {
            // The text comes from searchText rather than data, and is read outside the try, so a
            // missing property is not caught.
            String value = JObject.Parse(json)["searchText"].ToString();
            try
            {
                // The search text is lowercased before searching; the search itself reports its
                // results to the page.
                value = value.ToLower();

                // Passing ActivityCompletionTypes.all keeps the search from being narrowed by
                // completion state.
                await Note.SearchNote(value,ActivityCompletionTypes.all, false);
            }
            catch (Exception err)
            {
                Console.WriteLine("Error SearchNote: " + err.Message);
                HideSpinner("");
                IonicCallback.SearchNote(false, null);
            }
        }

        [JavascriptInterface]
        [Export("GetNoteDetail")]

        public void GetNoteDetail(String json)
        {
            JObject jobject = JObject.Parse(json);
            try
            {
                // A missing Identifier or ExternalIdentifier property yields null from the indexer
                // and ToString throws inside the try, which reports failure.
                string Identifier = jobject["Identifier"].ToString();
                string ExternalIdentifier = jobject["ExternalIdentifier"].ToString();
                Note note = Note.GetNoteDetails(Identifier,ExternalIdentifier,true);
                HideSpinner("");
                // When no note is found the spinner is hidden but no callback is made, so the page
                // gets no answer.
                if (note != null)
                {
                    IonicCallback.GetNoteDetail(true,note);
                }
            }
            catch (Exception err)
            {
                Console.WriteLine("Error GetNoteDetail: " + err.Message);
                HideSpinner("");
                IonicCallback.GetNoteDetail(false, null);
            }
        }


        #endregion

        #region To Do

        [JavascriptInterface]
        [Export("AddToDo")]
        public void AddToDo(String json)
        {
            // Read outside the try, so a parse failure skips the spinner and the callback, as for
            // notes.
            String value = JObject.Parse(json)["data"].ToString();
            try
            {
                ToDos toDo = JsonConvert.DeserializeObject<ToDos>(value);
                // Linked contacts and matters are backfilled exactly as in AddNote; a null list
                // throws into the failure callback.
                if (toDo.Contacts.Count > 0)
                {
                    foreach (Contact contact in toDo.Contacts)
                    {
                        if (contact.ExternalIdentifier == null)
                        {
                            var con = Contact.GetContactWithIdentifier(contact.Identifier);
                            if (con != null)
                            {
                                contact.ExternalIdentifier = con.ExternalIdentifier;

                            }
                        }
                    }
                }
                if (toDo.Matters.Count > 0)
                {
                    foreach (Matter matter in toDo.Matters)
                    {
                        if (matter.ExternalIdentifier == null)
                        {
                            var mat = Matter.GetMatterWithIdentifier(matter.Identifier);
                            if (mat != null)
                            {
                                matter.ExternalIdentifier = mat.ExternalIdentifier;

                            }
                        }
                    }
                }
                // New to-dos are stored flagged with ErrorType.NewToUpload, matching the note flow.
                toDo.HasError = true;
                toDo.ErrorType = ErrorType.NewToUpload;
                // The insert precedes the Added delta and the relation upserts, so a failed insert
                // skips both and reports failure.
                ToDos.InsertToDos(toDo);

                var mobileDelta = new EntityMobileDelta
                {
                    EntityType = EntityTypes.ToDos,
                    Identifier = toDo.Identifier,
                    DeltaType = EntityMobileDelta.DeltaTypes.Added
                };

                EntityMobileDelta.ProcessEntityMobileDelta(mobileDelta);

                if (toDo.Contacts.Count > 0)
                {
                    for (int i = 0; i < toDo.Contacts.Count; i++)
                    {
                        TangoRelation.UpsertRelation(EntityTypes.Contact, toDo.Contacts[i], EntityTypes.ToDos, toDo);
                    }
                }
                if (toDo.Matters.Count > 0)
                {
                    for (int i = 0; i < toDo.Matters.Count; i++)
                    {
                        TangoRelation.UpsertRelation(EntityTypes.Matter, toDo.Matters[i], EntityTypes.ToDos, toDo);
                    }
                }

                // Hidden before the re-read, so a failing re-read reports failure after the to-do
                // is already stored.
                HideSpinner("");
                // The stored to-do is re-read by both identifiers and sent as a JSON string.
                toDo = ToDos.GetToDosDetails(toDo.Identifier, toDo.ExternalIdentifier, true);
                IonicCallback.AddToDo(true, JsonConvert.SerializeObject(toDo));
            }
            catch (Exception err)
            {
                Console.WriteLine("Error AddToDo: " + err.Message);
                HideSpinner("");
                IonicCallback.AddToDo(false, null);
            }
        }

        [JavascriptInterface]
        [Export("EditToDo")]
        public void EditToDo(String json)
        {
            String value = JObject.Parse(json)["data"].ToString();
            try
            {
                ToDos toDo = JsonConvert.DeserializeObject<ToDos>(value);

                // LastModified is always overwritten with the current UTC time.
                toDo.LastModified = DateTime.UtcNow;
                if (toDo.Contacts.Count > 0)
                {
                    foreach (Contact contact in toDo.Contacts)
                    {
                        if (contact.ExternalIdentifier == null)
                        {
                            var con = Contact.GetContactWithIdentifier(contact.Identifier);
                            if (con != null)
                            {
                                contact.ExternalIdentifier = con.ExternalIdentifier;

                            }
                        }
                    }
                }
                if (toDo.Matters.Count > 0)
                {
                    foreach (Matter matter in toDo.Matters)
                    {
                        if (matter.ExternalIdentifier == null)
                        {
                            var mat = Matter.GetMatterWithIdentifier(matter.Identifier);
                            if (mat != null)
                            {
                                matter.ExternalIdentifier = mat.ExternalIdentifier;

                            }
                        }
                    }
                }
                // Same flag rule as EditNote: NotSynced with an ExternalIdentifier, NewToUpload
                // without one.
                toDo.HasError = true;
                toDo.ErrorType = ErrorType.NotSynced;
                if (toDo.ExternalIdentifier == null)
                {
                    toDo.ErrorType = ErrorType.NewToUpload;
                }
                ToDos.UpdateToDos(toDo);
                var mobileDelta = new EntityMobileDelta
                {
                    EntityType = EntityTypes.ToDos,
                    Identifier = toDo.Identifier,
                    DeltaType = EntityMobileDelta.DeltaTypes.Updated
                };

                EntityMobileDelta.ProcessEntityMobileDelta(mobileDelta);

                // Contact relations are deleted and then rebuilt from the submitted list, so
                // removed links disappear; a throwing upsert leaves them deleted.
                TangoRelation.DeleteRelationWithRightIdentifier(toDo.Identifier, EntityTypes.Contact, EntityTypes.ToDos);

                if (toDo.Contacts.Count > 0)
                {
                    for (int i = 0; i < toDo.Contacts.Count; i++)
                    {
                        TangoRelation.UpsertRelation(EntityTypes.Contact, toDo.Contacts[i], EntityTypes.ToDos, toDo, "", TangoRelation.StatusTypes.Updated);
                    }
                }

                // Matter relations are replaced the same way after the contacts.
                TangoRelation.DeleteRelationWithRightIdentifier(toDo.Identifier, EntityTypes.Matter, EntityTypes.ToDos);

                if (toDo.Matters.Count > 0)
                {
                    for (int i = 0; i < toDo.Matters.Count; i++)
                    {
                        TangoRelation.UpsertRelation(EntityTypes.Matter, toDo.Matters[i], EntityTypes.ToDos, toDo, "", TangoRelation.StatusTypes.Updated);
                    }
                }
                HideSpinner("");
                
                // Re-read and serialized for the page, as in AddToDo.
                toDo = ToDos.GetToDosDetails(toDo.Identifier, toDo.ExternalIdentifier, true);
                    
                IonicCallback.EditToDo(true, JsonConvert.SerializeObject(toDo));
            }
            catch (Exception err)
            {
                Console.WriteLine("Error EditToDo: " + err.Message);
                HideSpinner("");
                IonicCallback.EditToDo(false, null);
            }
        }

        [JavascriptInterface]
        [Export("DeleteToDo")]
        public void DeleteToDo(String json)
        {

            // Read outside the try, as in the other handlers.
            String value = JObject.Parse(json)["data"].ToString();
            try
            {
                ToDos toDo = JsonConvert.DeserializeObject<ToDos>(value);
                // Only a Deleted delta keyed on the local Identifier is recorded here; nothing is
                // removed directly.
                var mobileDelta = new EntityMobileDelta
                {
                    EntityType = EntityTypes.ToDos,
                    Identifier = toDo.Identifier,
                    DeltaType = EntityMobileDelta.DeltaTypes.Deleted
                };

                EntityMobileDelta.ProcessEntityMobileDelta(mobileDelta);

                HideSpinner("");
                IonicCallback.DeleteToDo(true, toDo.Identifier);
            }
            catch (Exception err)
            {
                Console.WriteLine("Error DeleteToDo: " + err.Message);
                HideSpinner("");
                // The failure callback carries the full exception text, matching DeleteNote.
                IonicCallback.DeleteToDo(false, err.ToString());
            }
        }

        /// <summary>
        /// async void: the bridge call returns at the await, and a failure inside SearchToDos is
        /// still caught because the await is within the try.
        /// </summary>
        [JavascriptInterface]
        [Export("SearchToDo")]
        public async void SearchToDo(String json)
        {
            // searchText is read outside the try, so a missing property is not caught.
            String value = JObject.Parse(json)["searchText"].ToString();
            try
            {
                // The search text is lowercased; the search itself reports its results to the
                // page.
                value = value.ToLower();

                // All completion states are searched; the results go to the page from the search
                // itself.
                await ToDos.SearchToDos(value, ActivityCompletionTypes.all, false);
            }
            catch (Exception err)
            {
                Console.WriteLine("Error SearchToDo: " + err.Message);
                HideSpinner("");
                IonicCallback.SearchToDo(false, null);
            }
        }

        [JavascriptInterface]
        [Export("GetToDoDetail")]

        public void GetToDoDetail(String json)
        {
            JObject jobject = JObject.Parse(json);
            try
            {
                // A missing property yields null and ToString throws inside the try, which reports
                // failure.
                string Identifier = jobject["Identifier"].ToString();
                string ExternalIdentifier = jobject["ExternalIdentifier"].ToString();
                ToDos toDo = ToDos.GetToDosDetails(Identifier, ExternalIdentifier, true);
                HideSpinner("");
                // A lookup that finds nothing hides the spinner but sends no callback; a found
                // to-do is passed as an object, not a serialized string.
                if (toDo != null)
                {
                    IonicCallback.GetToDoDetail(true, toDo);
                }
            }
            catch (Exception err)
            {
                Console.WriteLine("Error GetToDoDetail: " + err.Message);
                HideSpinner("");
                IonicCallback.GetToDoDetail(false, null);
            }
        }


        #endregion

    }
}
