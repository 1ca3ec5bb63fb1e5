/*
 * Handles an AddContact call from the web view's JavaScript. It reads a contact from the "data"
 * member of the JSON payload, stores it locally if it does not already exist and records an Added
 * delta for it. It then links the contact to the parent contact or matter named in "relation". A
 * payload without "relation" broadcasts an error and fails the call. Whatever the outcome inside
 * the try, the spinner is hidden and the callback gets a success flag plus the contact reloaded
 * from storage, or null.
 */
using System;
using System.Collections.Generic;
using Android.Webkit;
using Android.Util;
using Android.App;
using Android.Net;
using Java.Interop;
using Java.Lang;
using Android.OS;
using VelneNia.IonicRelated;
using System.Net.Mail;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using Shared;
using Boolean = System.Boolean;
using Environment = System.Environment;
using Exception = System.Exception;
using Object = Java.Lang.Object;
using Type = System.Type;
using Uri = System.Uri;
using VelneNia.DataAccessLayer;

namespace Shared
{
	public partial class IonicReceivedEvents : Java.Lang.Object
	{
        #region Messages
		/// <summary>
		/// Adds the contact to the local database.
		/// </summary>
		/// <param name="json">Json.</param>
        [JavascriptInterface]
        [Export("AddContact")]
        public void AddContact(string json)
        {
            // Both stay at their failure values unless the reload near the end finds the contact,
            // so the callback reports failure on any earlier exit.
            Contact contact = null;
            var success = false;

            // Parsing happens before the try, so malformed JSON or a missing "data" key throws out
            // of the method without reaching the finally block's callback.
            JObject jo = JObject.Parse(json);
            string data = jo["data"].ToString();
            try
            {
                contact = JsonConvert.DeserializeObject<Contact>(data);

                // An existing contact is not inserted again, but the relation handling below still
                // runs for it.
                if (!Contact.IsContactExisting(contact))
                {
                    // New contacts are saved flagged as not synced, and the Added delta below
                    // carries both identifiers for that pairing.
                    contact.HasError = true;
                    contact.ErrorType = ErrorType.NotSynced;
                    Contact.InsertContact(contact);

                    EntityMobileDelta e = new EntityMobileDelta { EntityType = EntityTypes.Contact, Identifier = contact.Identifier, ExternalIdentifier = contact.ExternalIdentifier, DeltaType = EntityMobileDelta.DeltaTypes.Added };
                    EntityMobileDelta.ProcessEntityMobileDelta(e);
                }

                //process relations here
                dynamic relationDetail = jo["relation"];
                // A contact ID takes precedence: the matter ID is read only when "contactID" is
                // null or empty, and if both are empty no relation is made.
                if (relationDetail != null)
                {
                    string relatedCID = (string)relationDetail["contactID"];
                    if (!string.IsNullOrEmpty(relatedCID))
                    {
                        Contact relatedC = Contact.GetContactWithIdentifier(relatedCID);
                        if (relationDetail["type"] != null)
                        {
                            string types = relationDetail["type"].ToString();
                            List<string> relationTypes = new List<string>();
                            // "type" holds a JSON array of strings, each producing one relation;
                            // for example ["a","b"] yields two UpsertRelation calls.
                            relationTypes = JsonConvert.DeserializeObject<List<string>>(types);
                            // An ID that matches no stored contact returns null here, so the types
                            // are parsed but no relation is written and the call can still
                            // succeed.
                            if (relatedC != null)
                            {
                                foreach (string relationType in relationTypes)
                                {
                                    // The related parent entity goes in the first type/entity pair
                                    // and the new contact in the second.
                                    TangoRelation.UpsertRelation(EntityTypes.Contact, relatedC, EntityTypes.Contact, contact, relationType, TangoRelation.StatusTypes.Added, "");
                                }
                            }
                        }
                    }
                    else
                    {
                        string relatedMID = (string)relationDetail["matterID"];
                        if (!string.IsNullOrEmpty(relatedMID))
                        {
                            Matter relatedM = Matter.GetMatterWithIdentifier(relatedMID);
                            if (relationDetail["type"] != null)
                            {
                                string types = relationDetail["type"].ToString();
                                List<string> relationTypes = new List<string>();
                                relationTypes = JsonConvert.DeserializeObject<List<string>>(types);
                                if (relatedM != null)
                                {
                                    foreach (string relationType in relationTypes)
                                    {
                                        // Same as the contact branch, but with the matter as the
                                        // parent entity.
                                        TangoRelation.UpsertRelation(EntityTypes.Matter, relatedM, EntityTypes.Contact, contact, relationType, TangoRelation.StatusTypes.Added, "");
                                    }
                                }
                            }
                        }
                    }

                }
                else {
                    // Contacts must be added under a parent, so a missing "relation" reports this
                    // to the UI and then throws to reach the catch with failure values.
                    IonicBroadcast.BackendErrorMessage(VelneNia.Services.BackendErrorCode.ErrorWithInformation, "Related Contact must have parent entity", true, "");
                    throw new Exception();                
                }

                // Reloading by both identifiers makes the callback return the stored record; a
                // null result leaves success false.
                contact = Contact.GetContactDetails(contact.Identifier, contact.ExternalIdentifier);
                if (contact != null)
                {
                    success = true;
                }

            }
            catch (Exception ex)
            {   
                // Resetting contact makes the callback serialize JSON null rather than a partly
                // processed contact.
                success = false;
                contact = null;
                System.Console.WriteLine("Error AddContact: " + ex.Message);
            }
            finally
            {
                // The finally block ensures the UI is released and notified after both success and
                // caught errors.
                HideSpinner("");
                IonicCallback.AddContact(success, JsonConvert.SerializeObject(contact));
            }
        }
        #endregion

	}
}
