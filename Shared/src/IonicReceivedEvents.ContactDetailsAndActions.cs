/*
 * Serves calls from the Ionic web view. Each exported method takes a JSON string and reads named
 * fields from it with JObject. It then changes local relation data, looks up or searches contacts,
 * starts platform actions (mail, SMS, maps, browser, camera), or loads an image. Results go back
 * through IonicCallback, IonicBroadcast, or nothing at all, depending on the handler. Many
 * handlers call HideSpinner("") before or instead of a callback. Where JObject.Parse or the field
 * reads sit before the try block, a parse error or a missing key leaves the method without a
 * callback.
 */
using Android.Webkit;
using System;
using System.Linq;
using Java.Interop;
using VelneNia.DataAccessLayer;
using VelneNia.IonicRelated;
using VelneNia.ViewModels;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using VelneNia.DependencyInterfaces;
using System.Net;

namespace Shared {
	public partial class IonicReceivedEvents : Java.Lang.Object {

        /// <summary>
        /// Removes the link between a Matter (left side) and a Contact (right side) that is
        /// described by the "relation" object. Success or failure is reported to the web view,
        /// keyed by the right-hand identifier.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("DeleteRelation")]
        public void DeleteRelation(string json) {
            JObject jsonObject = JObject.Parse(json);
            dynamic relatonObject = jsonObject["relation"];

            try {
                // The entity types arrive as numeric text. If a key is missing, or its value is
                // not numeric, an exception is thrown and the catch below reports failure with a
                // null identifier.
                EntityTypes rightEntityType = (EntityTypes)Convert.ToInt32(relatonObject["RightEntityType"].ToString());
                EntityTypes leftEntityType = (EntityTypes)Convert.ToInt32(relatonObject["LeftEntityType"].ToString());
                string leftTangoentityIdentifier = relatonObject["LeftEntityIdentifier"].ToString();
                string rightTangoentityIdentifier = relatonObject["RightEntityIdentifier"].ToString();
                string relationName = relatonObject["RelationName"].ToString();

                if (leftEntityType == EntityTypes.Matter) {
                    if (rightEntityType == EntityTypes.Contact) {
                        Matter matter = Matter.GetMatterWithIdentifier(leftTangoentityIdentifier);
                        Contact relatedContact = Contact.GetContactWithIdentifier(rightTangoentityIdentifier);
                        // A relation matches when its right identifier equals the contact's
                        // Identifier, or its right external identifier equals the contact's
                        // ExternalIdentifier when that is set, and its RelationName is the same.
                        // Only the first match is used. A contact lookup that returns null makes
                        // this line throw, which leads to the failure callback.
                        TangoRelation relation = TangoRelation.GetRelationsWithLeftIdentifier(leftTangoentityIdentifier, EntityTypes.Matter, EntityTypes.Contact).Where(item => (relatedContact.Identifier.Equals(item.RightEntityIdentifier) || (relatedContact.ExternalIdentifier != null && relatedContact.ExternalIdentifier.Equals(item.RightEntityExternalIdentifier))) && (relationName.Equals(item.RelationName))).ToList().FirstOrDefault();

                        if (relation == null) {
                            HideSpinner("");
                            IonicCallback.DeleteRelation(rightTangoentityIdentifier, false);
                            return;
                        }

                        // A relation still in Added status is deleted outright. Any other status
                        // is kept and saved with status Deleted.
                        if (relation.RelationStatus == TangoRelation.StatusTypes.Added) {
                            TangoRelation.DeleteRelationWithIdentifier(relation.Identifier);
                        } else {
                            relation.RelationStatus = TangoRelation.StatusTypes.Deleted;
                            TangoRelation.UpdateRelation(relation);
                        }

                        HideSpinner("");
                        IonicCallback.DeleteRelation(rightTangoentityIdentifier, true);
                    } else {
                        // For right-hand types other than Contact, and below for left-hand types
                        // other than Matter, only the spinner is hidden and no DeleteRelation
                        // callback is sent.
                        Console.WriteLine("DeleteRelation: Do nothing because EntityTypes.Matter has no rightEntityType.");
                        HideSpinner("");
                    }
                } else {
                    Console.WriteLine("DeleteRelation: Do nothing because there is no leftEntityType.");
                    HideSpinner("");
                }
            } catch(Exception) {
                HideSpinner("");
                IonicCallback.DeleteRelation(null, false);
            }
        }
        
        /// <summary>
        /// Loads one contact using both identifiers. A null result hides the spinner and sends no
        /// callback. A missing key makes ToString throw, which leads to the failure callback.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("GetContactDetail")]
        public void GetContactDetail(string json)
        {
            JObject jsonObject = JObject.Parse(json);

            try
            {
                string identifier = jsonObject["Identifier"].ToString();
                string externalIdentifier = jsonObject["ExternalIdentifier"].ToString();

                Contact newContact = Contact.GetContactDetails(identifier, externalIdentifier);

                HideSpinner("");
                if (newContact != null)
                {
                    IonicCallback.GetContactDetail(true, newContact);
                }
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error GetContactDetail: " + ex.Message);
                HideSpinner("");
                IonicCallback.GetContactDetail(false, null);
            }
        }

        /// <summary>
        /// Asks for one page of contacts. For example, skipCount "20" and limitCount "10" call
        /// Contacts(20, 10). The page is delivered through IonicBroadcast, not IonicCallback.
        /// Errors here are only logged, and the spinner is left as it is.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("GetContacts")]
        public void GetContacts(string json)
        {
            JObject jsonObject = JObject.Parse(json);
            
            try
            {
                string skipText = jsonObject["skipCount"].ToString();
                string limitText = jsonObject["limitCount"].ToString();
                int skipNumber = Convert.ToInt32(skipText);
                int limitNumber = Convert.ToInt32(limitText);
                
                IonicBroadcast.Contacts(skipNumber, limitNumber);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error GetContacts: " + ex.Message);
            }
        }

        /// <summary>
        /// Starts a contact search. On success no callback is sent from here, since
        /// Contact.SearchContact is left to deliver the result. Only an exception produces the
        /// failure callback with null.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("SearchContact")]
        public void SearchContact(string json)
        {
            JObject jsonObject = JObject.Parse(json);
            string searchString = jsonObject["searchText"].ToString();

            try
            {
                Contact.SearchContact(searchString);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error SearchContact: " + ex.Message);
                HideSpinner("");
                IonicCallback.SearchContact(null, false);
            }
        }

        /// <summary>
        /// Reads the "props" value as the recipient name. An empty email ends the method before
        /// subject and message are read, without hiding the spinner.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("SendEmail")]
        public void SendEmail(string json)
        {
            try
            {
                JObject jsonObject = JObject.Parse(json);

                string email = jsonObject["email"].ToString();
                string name = jsonObject["props"].ToString();

                if (email == null || email.Equals(""))
                    return;

                string subject = jsonObject["subject"].ToString();
                string message = jsonObject["message"].ToString();

                ContactViewModel.SendEmail(email, name, subject, message);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error Send Email: " + ex.Message);
                HideSpinner("");
            }
        }

        /// <summary>
        /// Starts an SMS. Note the argument order passed to SendSMS: phone, message, then name,
        /// unlike SendEmail's email, name, subject, message. An empty phone returns without further
        /// action.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("SendSMS")]
        public void SendSMS(string json)
        {
            try
            {
                JObject jsonObject = JObject.Parse(json);

                string phone = jsonObject["phone"].ToString();
                string name = jsonObject["props"].ToString();
                string message = jsonObject["message"].ToString();

                if (phone == null || phone.Equals(""))
                    return;

                ContactViewModel.SendSMS(phone, message, name);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error Send SMS: " + ex.Message);
                HideSpinner("");
            }
        }

        /// <summary>
        /// Builds one address from street, city, state and country, and opens it as a map query.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("ShowMap")]
        public void ShowMap(string json)
        {
            JObject jsonObject = JObject.Parse(json);
            string street = jsonObject["address1"].ToString();
            string city = jsonObject["city"].ToString();
            string state = jsonObject["state"].ToString();
            string country = jsonObject["country"].ToString();

            // The street always starts the address. City, state and country are each appended with
            // a space only when non-empty. For example, "1 Main St", "Springfield", "" and "US"
            // give "1 Main St Springfield US".
            string address = street;
            if (city != null && !city.Equals(""))
                address += " " + city;
            if (state != null && !state.Equals(""))
                address += " " + state;
            if (country != null && !country.Equals(""))
                address += " " + country;


            // WebUtility.UrlEncode turns spaces into "+", so the example gives the query
            // q=1+Main+St+Springfield+US after geo:0,0. No try block covers this call.
            Device.OpenUri(new Uri(string.Format("geo:0,0?q={0}", WebUtility.UrlEncode(address))));
        }

        /// <summary>
        /// Opens the contact's website in the platform handler.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("GoToSite")]
        public void GoToSite(string json)
        {
            JObject jsonObject = JObject.Parse(json);
            string url = jsonObject["website"].ToString();
            if (!url.StartsWith("http://") && !url.StartsWith("https://"))
                url = "http://" + url;


            if (url != null && !url.Equals(""))
            {
                try
                {
                    // An invalid URI, or a failure to open it, is only logged.
                    Device.OpenUri(new Uri(url));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error: " + ex.Message);

                }
            }
        }

        /// <summary>
        /// Opens a social media link. If opening "url" throws, the non-empty "alternate" link is
        /// tried instead. Each failure is logged, and nothing is reported back.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("GoToSocialMedia")]
        public void GoToSocialMedia(string json)
        {
            JObject jsonObject = JObject.Parse(json);
            string url = jsonObject["url"].ToString();
            string alternate = jsonObject["alternate"].ToString();

            if (url != null && !url.Equals(""))
            {
                try
                {
                    Device.OpenUri(new Uri(url));
                }
                catch (Exception ex)
                {
                    Console.WriteLine("Error: " + ex.Message);
                    if (alternate != null && !alternate.Equals(""))
                    {
                        try
                        {
                            Device.OpenUri(new Uri(alternate));
                        }
                        catch (Exception ex2)
                        {
                            Console.WriteLine("Error: " + ex2.Message);
                        }
                    }
                }
            }
        }
        /// <summary>
        /// Asks the camera service for media described by "data". The result is sent to the web
        /// view later, from a continuation, and only when it is non-null.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("GetMedia")]
        public void GetMedia(string json)
        {
            JObject jsonObject = JObject.Parse(json);
            string data = jsonObject["data"].ToString();

            try
            {
                if (data != null && !(data == ""))
                    DependencyService.Get<ICameraService>().GetMedia(data).ContinueWith(media => { if (media.Result != null) IonicCallback.GetMedia(media.Result); });
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error GetContactImage: " + ex.Message);
            }
        }

        /// <summary>
        /// Returns a stored contact image by file name. An empty file name still reports success,
        /// with a null image.
        /// </summary>
        [Android.Webkit.JavascriptInterface]
        [Export("GetContactImage")]
        public void GetContactImage(string json)
        {
            JObject jsonObject = JObject.Parse(json);
            string fileName = jsonObject["fileName"].ToString();

            try
            {
                if (fileName != null && !(fileName == ""))
                {
                    // The image is read synchronously from the file utility service. Any exception
                    // reports failure, echoing back the requested file name.
                    string image = DependencyService.Get<IFileUtility>().GetImage(fileName);
                    IonicCallback.GetContactImage(true, image, fileName);
                }
                else
                    IonicCallback.GetContactImage(true, null, fileName);
            }
            catch (Exception ex)
            {
                Console.WriteLine("Error GetContactImage: " + ex.Message);
                IonicCallback.GetContactImage(false, null, fileName);
            }
        }
    }
}
