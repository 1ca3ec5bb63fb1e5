/*
 * Two WebView JavaScript bridge handlers let the web UI edit and delete contacts. Each one parses
 * a JSON payload whose "data" property holds a serialized contact. It then updates local storage,
 * records an EntityMobileDelta, hides the spinner and reports the outcome through IonicCallback.
 * Any exception is caught, the spinner is hidden and a failure callback is sent, so the web side
 * always gets an answer.
 */
using System;
using System.Collections.Generic;

using Android.App;
using Android.Content;
using Android.OS;
using Android.Widget;
using Android.Webkit;
using Android.Util;
using Android.Graphics;
using Newtonsoft.Json.Linq;
using Java.Lang;
using Java.Interop;
using VelneNia.DataAccessLayer;
using VelneNia.DependencyInterfaces;
using Newtonsoft.Json;
using Xamarin.Forms;
using IonicRelated = VelneNia.IonicRelated;

namespace Shared
{
	public partial class IonicReceivedEvents : Java.Lang.Object
	{
		/* WebView javascript bridge definition for Ionic/Angular methods */
		[JavascriptInterface]
		[Export("EditContact")]
		public void EditContact(string json)
		{
			dynamic jobject = JObject.Parse(json);
			string data = jobject["data"].ToString();
			// The identifier is read through dynamic access from the same "data" object. It is
			// used to look up the stored version of the contact before the posted version
			// overwrites it.
			string contactIdentifier = jobject["data"].Identifier;
			try
            {
				Contact contactModified = JsonConvert.DeserializeObject<Contact>(data);
				contactModified.LastModified = DateTime.UtcNow;
				Contact existingContact = Contact.GetContactWithIdentifier(contactIdentifier);
				// A new non-empty image replaces the stored one, so the old image file is deleted.
				// An empty image keeps the stored image path, so an edit without a picture doesn't
				// clear it.
				if (contactModified.ContactImage != null && contactModified.ContactImage != "")
				{
					if (existingContact != null && existingContact.ContactImage != null && existingContact.ContactImage != "")
					{
						DependencyService.Get<IFileUtility>().DeleteImage(existingContact.ContactImage);
					}
				}
				else
				{
					if (existingContact != null && existingContact.ContactImage != null && existingContact.ContactImage != "")
					{
						contactModified.ContactImage = existingContact.ContactImage;
					}
				}
				// Every edit is flagged as not synced. A posted contact without an
				// ExternalIdentifier is marked NewToUpload and takes the stored contact's
				// ExternalIdentifier.
				contactModified.HasError = true;
				contactModified.ErrorType = ErrorType.NotSynced;
				if (contactModified.ExternalIdentifier == null)
				{
					contactModified.ErrorType = ErrorType.NewToUpload;
					contactModified.ExternalIdentifier = existingContact.ExternalIdentifier;

				}
				Contact.UpsertContact(contactModified);

				EntityMobileDelta delta = new EntityMobileDelta
				{
					EntityType = EntityTypes.Contact,
					Identifier = contactModified.Identifier,
					ExternalIdentifier = contactModified.ExternalIdentifier,
					DeltaType = EntityMobileDelta.DeltaTypes.Updated
				};
				EntityMobileDelta.ProcessEntityMobileDelta(delta);

				HideSpinner("");

				// The contact is reloaded from storage so that the callback returns the saved
				// details rather than the posted payload.
				contactModified = Contact.GetContactDetails(contactModified.Identifier, contactModified.ExternalIdentifier);
				IonicRelated.IonicCallback.EditContact(true, JsonConvert.SerializeObject(contactModified));

				// For a non-primary contact, each relation that has this contact on its right side
				// is marked Updated. They are all saved in one upsert.
				if (contactModified.IsPrimary == false)
				{
					List<TangoRelation> relations = TangoRelation.GetRelationsWithRight(contactModified.Identifier, contactModified.ExternalIdentifier, EntityTypes.Contact, EntityTypes.Contact);
					relations.ForEach(item =>
					{
						item.RelationStatus = TangoRelation.StatusTypes.Updated;
					});
					TangoRelation.UpsertRelation(relations);
				}
			}
			catch (System.Exception ex)
			{
				System.Console.WriteLine("Error EditContact: " + ex.Message);
				HideSpinner("");
				IonicRelated.IonicCallback.EditContact(false, "");
			}
		}

		/* WebView javascript bridge definition for Ionic/Angular methods */
		[JavascriptInterface]
		[Export("DeleteContact")]
		public void DeleteContact(string json)
		{
			JObject jobject = JObject.Parse(json);
			string data = jobject["data"].ToString();
			bool isPrimary = false;
			try
			{
				Contact contact = JsonConvert.DeserializeObject<Contact>(data);
				isPrimary = contact.IsPrimary;

				// Deletion is refused while any relation has this contact on its left side. The
				// callback then reports failure with an empty identifier.
				if (TangoRelation.GetRelationsWithLeft(contact.Identifier, contact.ExternalIdentifier, EntityTypes.Contact, EntityTypes.UnKnown).Count > 0)
				{
					HideSpinner("");
					IonicRelated.IonicCallback.DeleteContact("", false, false);
					return;
				}
				
				EntityMobileDelta delta = new EntityMobileDelta
				{
					EntityType = EntityTypes.Contact,
					Identifier = contact.Identifier,
					ExternalIdentifier = contact.ExternalIdentifier,
					DeltaType = EntityMobileDelta.DeltaTypes.Deleted
				};
				// The deletion is recorded only as a Deleted delta. This method makes no separate
				// call to remove the contact.
				EntityMobileDelta.ProcessEntityMobileDelta(delta);

				HideSpinner("");
				IonicRelated.IonicCallback.DeleteContact(contact.Identifier.ToString(), true, isPrimary);
			}
			catch (System.Exception ex)
			{
				System.Console.WriteLine("Error DeleteContact: " + ex.Message);
				HideSpinner("");
				// On failure, the full exception text is sent in the identifier position.
				IonicRelated.IonicCallback.DeleteContact(ex.ToString(), false, false);
			}
		}
	}
}
