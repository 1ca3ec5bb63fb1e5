/*
 * Exposes matter operations to the Ionic web view as JavaScript-callable methods on this partial
 * class. Each method receives a JSON string from the page, reads or writes matters and matter
 * relations through the data access layer, and reports back through IonicCallback or, for listing,
 * IonicBroadcast. Matter writes go to local storage first and are then recorded as
 * EntityMobileDelta entries of type Added, Updated or Deleted. The activity lookup leaves out any
 * related item that has a pending Deleted delta, so local deletes are hidden before they sync.
 * Most methods hide the spinner before sending their callback.
 */
using System;
using System.Collections.Generic;
using System.IO;
using VelneNia.DataAccessLayer;
using VelneNia.IonicRelated;
using VelneNia.Services;
using Android;
using Android.App;
using Android.Content;
using Android.Content.Res;
using Android.Content.PM;
using Android.Graphics;
using Android.Media;
using Android.Net;
using Android.OS;
using Android.Views;
using Android.Webkit;
using Android.Widget;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Java.Interop;
using File = System.IO.File;
using Permission = Android.Content.PM.Permission;
using App = Android.App.Application;

namespace Shared
{
    public partial class IonicReceivedEvents : Java.Lang.Object
    {
        #region MATTER

        /// <summary>
        /// Builds one Activity for a matter by following relations from the matter to calendars,
        /// calls, notes and to-dos. Each kind is loaded only when its flag is true; a disabled kind
        /// still ends up as an empty list rather than null. A missing or non-boolean flag makes
        /// bool.Parse or ToString throw, and that is reported as a failure with a null activity.
        /// </summary>
        [JavascriptInterface]
        [Export("GetActivitiesForMatter")]
        public void GetActivitiesForMatter(string json)
        {
            var o = JObject.Parse(json);
            try
            {
                var matterIdentifier = o["identifier"].ToString();
                var isCalendarEnabled = bool.Parse(o["isCalendarEnabled"].ToString());
                var isCallEnabled = bool.Parse(o["isCallEnabled"].ToString());
                var isNoteEnabled = bool.Parse(o["isNoteEnabled"].ToString());
                var isToDoEnabled = bool.Parse(o["isToDoEnabled"].ToString());
                var calendars = new List<VelneNia.DataAccessLayer.Calendar>();
                var calls = new List<VelneNia.DataAccessLayer.Call>();
                var notes = new List<VelneNia.DataAccessLayer.Note>();
                var todos = new List<VelneNia.DataAccessLayer.ToDos>();
                // The matter is loaded once, with an empty external identifier, and that same
                // instance is attached to every item collected below.
                var matter = Matter.GetMatterDetails(matterIdentifier, string.Empty);
                var activity = new VelneNia.DataAccessLayer.Activity();
                if (isCalendarEnabled)
                {
                    // The matter is the left side of the relation and the calendar the right side,
                    // so each relation's right-hand identifiers locate one calendar.
                    var calendarRelations = TangoRelation.GetRelationsWithLeftIdentifier(matterIdentifier, EntityTypes.Matter, EntityTypes.Calendar);
                    if (calendarRelations.Count > 0)
                    {
                        foreach (var r in calendarRelations)
                        {
                            VelneNia.DataAccessLayer.Calendar ca = null;
                            ca = VelneNia.DataAccessLayer.Calendar.GetCalendarDetails(r.RightEntityIdentifier, r.RightEntityExternalIdentifier, false);
                            // A calendar is kept only if it was found, has AddToActivity set, and
                            // has no pending Deleted delta. The delta list is fetched again for
                            // every relation. Example: three relations, one calendar deleted
                            // locally and one with AddToActivity false, leaves one calendar.
                            if ((ca != null) && ca.AddToActivity && !(EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Calendar, EntityMobileDelta.DeltaTypes.Deleted).Exists(item => item.Identifier == ca.Identifier)))
                            {
                                // Replaces whatever Matters the details call filled in with a
                                // one-item list holding the parent matter.
                                ca.Matters = new List<Matter> { matter };
                                calendars.Add(ca);
                            }
                        }
                    }
                }
                if (isCallEnabled)
                {
                    var callRelations = TangoRelation.GetRelationsWithLeftIdentifier(matterIdentifier, EntityTypes.Matter, EntityTypes.Call);
                    if (callRelations.Count > 0)
                    {
                        foreach (var r in callRelations)
                        {
                            VelneNia.DataAccessLayer.Call ca = null;
                            ca = VelneNia.DataAccessLayer.Call.GetCallDetails(r.RightEntityIdentifier, r.RightEntityExternalIdentifier, false);
                            // Same three-part filter as the calendar branch, checked against Call
                            // deltas.
                            if ((ca != null) && ca.AddToActivity && !(EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Call, EntityMobileDelta.DeltaTypes.Deleted).Exists(item => item.Identifier == ca.Identifier)))
                            {
                                ca.Matters = new List<Matter> { matter };
                                calls.Add(ca);
                            }
                        }
                    }
                }
                if (isNoteEnabled)
                {
                    var noteRelations = TangoRelation.GetRelationsWithLeftIdentifier(matterIdentifier, EntityTypes.Matter, EntityTypes.Note);
                    if (noteRelations.Count > 0)
                    {
                        foreach (var r in noteRelations)
                        {
                            VelneNia.DataAccessLayer.Note n = null;
                            n = VelneNia.DataAccessLayer.Note.GetNoteDetails(r.RightEntityIdentifier, r.RightEntityExternalIdentifier, false);
                            // Same filter, checked against Note deltas.
                            if ((n != null) && n.AddToActivity && !(EntityMobileDelta.GetEntityMobileDelta(EntityTypes.Note, EntityMobileDelta.DeltaTypes.Deleted).Exists(item => item.Identifier == n.Identifier)))
                            {
                                n.Matters = new List<Matter> { matter };
                                notes.Add(n);
                            }
                        }
                    }
                }
                if (isToDoEnabled)
                {
                    var todoRelations = TangoRelation.GetRelationsWithLeftIdentifier(matterIdentifier, EntityTypes.Matter, EntityTypes.ToDos);
                    if (todoRelations.Count > 0)
                    {
                        foreach (var r in todoRelations)
                        {
                            VelneNia.DataAccessLayer.ToDos t = null;
                            t = VelneNia.DataAccessLayer.ToDos.GetToDosDetails(r.RightEntityIdentifier, r.RightEntityExternalIdentifier, false);
                            if ((t != null) && t.AddToActivity && !(EntityMobileDelta.GetEntityMobileDelta(EntityTypes.ToDos, EntityMobileDelta.DeltaTypes.Deleted).Exists(item => item.Identifier == t.Identifier)))
                            {
                                t.Matters = new List<Matter> { matter };
                                todos.Add(t);
                            }
                        }
                    }
                }
                // All four lists are assigned even when empty or when their kind was disabled.
                activity.calendars = calendars;
                activity.calls = calls;
                activity.notes = notes;
                activity.todos = todos;
                IonicCallback.GetActivitiesForMatter(true, activity);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error Get Activities for matter: " + ex.Message);
                // Any exception in the lookups sends a failure with no partial results.
                IonicCallback.GetActivitiesForMatter(false, null);
            }
        }

        /// <summary>
        /// Saves a new matter locally and queues it for sync. HasError with ErrorType.NewToUpload marks
        /// the row as not yet accepted by the server, so sync knows to send it as a create. The
        /// upsert has to happen before the SaveLocal delta is recorded.
        /// </summary>
        [JavascriptInterface]
        [Export("AddMatter")]
        public void AddMatter(string json)
        {
            var o = JObject.Parse(json);
            var d = o["data"].ToString();
            try
            {
                // The data value was turned back into a JSON string above and is deserialized here
                // as a full Matter.
                var m = JsonConvert.DeserializeObject<Matter>(d);
                m.HasError = true;
                m.ErrorType = ErrorType.NewToUpload;
                Matter.UpsertMatter(m);
                // The Added delta carries both identifiers so sync can match the queued create to
                // the stored row.
                EntityMobileDelta.ProcessEntityMobileDelta(new EntityMobileDelta
                {
                    EntityType = EntityTypes.Matter,
                    Identifier = m.Identifier,
                    ExternalIdentifier = m.ExternalIdentifier,
                    DeltaType = EntityMobileDelta.DeltaTypes.Added
                });
                HideSpinner(string.Empty);
                // Reloads the matter by both identifiers, so the callback carries the stored row
                // rather than the incoming object.
                m = Matter.GetMatterDetails(m.Identifier, m.ExternalIdentifier);
                IonicCallback.AddMatter(true, JsonConvert.SerializeObject(m));
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error AddMatter: " + ex.Message);
                HideSpinner(string.Empty);
                IonicCallback.AddMatter(false, null);
            }
        }

        [JavascriptInterface]
        [Export("EditMatter")]
        public void EditMatter(string json)
        {
            // Dynamic JObject access lets data.Identifier be read as a member. The identifier is
            // read before the try, so it comes from the raw payload.
            dynamic d = JObject.Parse(json);
            string m = d["data"].ToString();
            string mi = d["data"].Identifier.ToString();
            try
            {
                var x = JsonConvert.DeserializeObject<Matter>(m);
                // The stored LastModified is always the device's current UTC time; any value sent
                // by the page is overwritten.
                x.LastModified = DateTime.UtcNow;
                // The stored row is looked up only to recover an external identifier the page left
                // out. If no row exists and the payload has no external identifier, reading it
                // throws and the failure callback is sent.
                var _m = Matter.GetMatterWithIdentifier(mi);
                if (x.ExternalIdentifier == null)
                    x.ExternalIdentifier = _m.ExternalIdentifier;

                // The edit is flagged as unsynced. If it still has no external identifier, meaning
                // the server never accepted the create, it stays NewToUpload. Example: both the
                // payload and the stored row have null, so the type becomes NewToUpload instead of
                // NotSynced.
                x.HasError = true;
                x.ErrorType = ErrorType.NotSynced;
                if (x.ExternalIdentifier == null)
                    x.ErrorType = ErrorType.NewToUpload;
                Matter.UpsertMatter(x);
                // Recorded as Updated whichever error type was chosen above.
                EntityMobileDelta.ProcessEntityMobileDelta(new EntityMobileDelta
                {
                    EntityType = EntityTypes.Matter,
                    Identifier = x.Identifier,
                    ExternalIdentifier = x.ExternalIdentifier,
                    DeltaType = EntityMobileDelta.DeltaTypes.Updated
                });
                HideSpinner(string.Empty);
                // Reloaded after the upsert so the page receives the stored state.
                x = Matter.GetMatterDetails(x.Identifier, x.ExternalIdentifier);
                IonicCallback.EditMatter(true, JsonConvert.SerializeObject(x));
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error EditMatter: " + ex.Message);
                HideSpinner(string.Empty);
                IonicCallback.EditMatter(false, null);
            }
        }

        [JavascriptInterface]
        [Export("DeleteMatter")]
        public void DeleteMatter(string json)
        {
            var o = JObject.Parse(json);
            var d= o["data"].ToString();
            try
            {
                var m = JsonConvert.DeserializeObject<Matter>(d);

                // Any relation with this matter on the left side blocks the delete; the trailing 0
                // is passed as given.
                var r = TangoRelation.GetRelationsWithLeft(m.Identifier, m.ExternalIdentifier, EntityTypes.Matter, 0);
                if (r.Count > 0)
                {
                    HideSpinner(string.Empty);
                    IonicCallback.DeleteMatter(string.Empty, false);
                    // After the failure callback, a broadcast tells the user why the delete was
                    // refused.
                    IonicBroadcast.BackendErrorMessage(BackendErrorCode.None, "This matter has associated records which must first be removed before you can delete this matter.", true, "Cannot Delete Matter");
                    return;
                }
                // Nothing is removed from the matter store here. Only a Deleted delta is recorded,
                // and that delta is what lookups such as the activity filter check.
                EntityMobileDelta.ProcessEntityMobileDelta(new EntityMobileDelta
                {
                    EntityType = EntityTypes.Matter,
                    Identifier = m.Identifier,
                    ExternalIdentifier = m.ExternalIdentifier,
                    DeltaType = EntityMobileDelta.DeltaTypes.Deleted
                });
                HideSpinner(string.Empty);
                // On success the callback returns the identifier from the payload.
                IonicCallback.DeleteMatter(m.Identifier.ToString(), true);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error DeleteMatter: " + ex.Message);
                HideSpinner(string.Empty);
                IonicCallback.DeleteMatter(string.Empty, false);
            }
        }

        [JavascriptInterface]
        [Export("GetMatterDetail")]
        public void GetMatterDetail(string json)
        {
            var o = JObject.Parse(json);
            try
            {
                // These keys are capitalized, unlike the lower-case keys the other methods read.
                var ind = o["Identifier"].ToString();
                var ext = o["ExternalIdentifier"].ToString();
                var m = VelneNia.DataAccessLayer.Matter.GetMatterDetails(ind, ext);
                HideSpinner(string.Empty);
                // When no matter is found, the spinner is hidden but no callback of either kind is
                // sent.
                if(m != null) IonicCallback.GetMatterDetail(true, m);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error GetMatterDetail: " + ex.Message);
                HideSpinner(string.Empty);
                IonicCallback.GetMatterDetail(false, null);
            }
        }

        [JavascriptInterface]
        [Export("GetMatters")]
        public void GetMatters(string json)
        {
            var o = JObject.Parse(json);
            try
            {
                // Convert.ToInt32 on the string value throws for non-numeric text, and that error
                // is only logged.
                var s = Convert.ToInt32(o["skipCount"].ToString());
                var l = Convert.ToInt32(o["limitCount"].ToString());
                // Results go out through IonicBroadcast, not IonicCallback. This method sends
                // nothing on failure and does not touch the spinner.
                IonicBroadcast.Matters(s, l);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error GetMatters: " + ex.Message);
            }
        }

        [JavascriptInterface]
        [Export("SearchMatter")]
        public void SearchMatter(string json)
        {
            var o = JObject.Parse(json);
            var s = o["searchText"].ToString();
            try
            {
                // This method reports no success itself and hides the spinner only on failure.
                // Only the catch path below calls IonicCallback.SearchMatter.
                VelneNia.DataAccessLayer.Matter.SearchMatter(s);
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error SearchMatter: " + ex.Message);
                HideSpinner(string.Empty);
                IonicCallback.SearchMatter(null, false);
            }
        }

        [JavascriptInterface]
        [Export("AddMatterRelation")]
        public void AddMatterRelation(string json)
        {
            var o = JObject.Parse(json);
            var d = o["data"].ToString();
            try
            {
                // The relation's left identifier must name a matter and its right identifier a
                // contact; both are resolved from local storage.
                var r = JsonConvert.DeserializeObject<TangoRelation>(d);
                var matter = Matter.GetMatterWithIdentifier(r.LeftEntityIdentifier);
                var relation = Contact.GetContactWithIdentifier(r.RightEntityIdentifier);
                // If either side is missing, the failure callback is sent and no relation is
                // written.
                if ((matter != null) && (relation != null))
                {
                    // Written with status Added, the payload's relation name and its external
                    // identifier.
                    TangoRelation.UpsertRelation(EntityTypes.Matter, matter, EntityTypes.Contact, relation, r.RelationName, TangoRelation.StatusTypes.Added, r.ExternalIdentifier);
                    HideSpinner(string.Empty);
                    // The identifiers returned come from the payload, not from UpsertRelation.
                    IonicCallback.AddMatterRelation(true, r.Identifier, r.ExternalIdentifier);
                }
                else
                {
                    HideSpinner(string.Empty);
                    IonicCallback.AddMatterRelation(false, null, null);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error AddMatterRelation: " + ex.Message);
                HideSpinner(string.Empty);
                IonicCallback.AddMatterRelation(false, null, null);
            }
        }

        [JavascriptInterface]
        [Export("EditMatterRelation")]
        public void EditMatterRelation(string json)
        {
            var o = JObject.Parse(json);
            var d = o["data"].ToString();
            try
            {
                var r = JsonConvert.DeserializeObject<TangoRelation>(d);
                var matter = Matter.GetMatterWithIdentifier(r.LeftEntityIdentifier);
                var relation = Contact.GetContactWithIdentifier(r.RightEntityIdentifier);
                if ((matter != null) && (relation != null))
                {
                    // Uses the same upsert call as the add path; only the status differs, here
                    // Updated.
                    TangoRelation.UpsertRelation(EntityTypes.Matter, matter, EntityTypes.Contact, relation, r.RelationName, TangoRelation.StatusTypes.Updated, r.ExternalIdentifier);
                    HideSpinner(string.Empty);
                    IonicCallback.EditMatterRelation(true);
                }
                else
                {
                    HideSpinner(string.Empty);
                    IonicCallback.EditMatterRelation(false);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error EditMatterRelation: " + ex.Message);
                HideSpinner(string.Empty);
                IonicCallback.EditMatterRelation(false);
            }
        }

        [JavascriptInterface]
        [Export("DeleteMatterRelation")]
        public void DeleteMatterRelation(string json)
        {
            var o = JObject.Parse(json);
            var d = o["data"].ToString();
            try
            {
                var r = JsonConvert.DeserializeObject<TangoRelation>(d);
                var matter = Matter.GetMatterWithIdentifier(r.LeftEntityIdentifier);
                var relation = Contact.GetContactWithIdentifier(r.RightEntityIdentifier);
                if ((matter != null) && (relation != null))
                {
                    // Deletion is an upsert with Deleted status, so the relation row is marked
                    // rather than removed by this call.
                    TangoRelation.UpsertRelation(EntityTypes.Matter, matter, EntityTypes.Contact, relation, r.RelationName, TangoRelation.StatusTypes.Deleted, r.ExternalIdentifier);
                    HideSpinner(string.Empty);
                    // Returns the payload's relation identifier so the page can drop that entry.
                    IonicCallback.DeleteMatterRelation(true, r.Identifier);
                }
                else
                {
                    HideSpinner(string.Empty);
                    IonicCallback.DeleteMatterRelation(false, null);
                }
            }
            catch (Exception ex)
            {
                System.Console.WriteLine("Error DeleteMatterRelation: " + ex.Message);
                HideSpinner(string.Empty);
                IonicCallback.DeleteMatterRelation(false, null);
            }
        }

        #endregion
    }
}
