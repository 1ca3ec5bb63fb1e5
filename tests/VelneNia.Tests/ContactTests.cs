/*
 * Exercises contact handling through the bridge: adding with matter relations, editing, deleting,
 * searching, paging, the filter, account-number uniqueness, and pictures from storage and from the
 * camera. NewContact adds a contact under a fresh GUID and returns its identifier, so tests create
 * their own records on the shared device. Results are read from the answering scripts, from the
 * local tables, and, for the filter, from a private static field. The camera test plays the
 * activity side through Phone, which records launched intents and lets the test return or withhold
 * a picture.
 */
using System;
using System.IO;
using System.Linq;
using StandIn;
using VelneNia.DataAccessLayer;
using Xunit;

namespace VelneNia.Tests
{
	public class ContactTests
	{
		public ContactTests() => TestDevice.LogIn();

		/// <summary>
		/// The default block names no contact and no matter, yet it still counts as the relation
		/// block that AddContact requires.
		/// </summary>
		static string NewContact(string firstName, string relation = "{\"contactID\":\"\",\"matterID\":\"\"}")
		{
			var id = Guid.NewGuid().ToString();
			var answer = TestDevice.Call("AddContact", "{\"data\":{\"Identifier\":\"" + id + "\",\"FirstName\":\"" + firstName + "\",\"LastName\":\"Nolan\",\"DisplayName\":\"" + firstName + " Nolan\",\"IsPrimary\":true},\"relation\":" + relation + "}", "AddContactCallback");
			Assert.Contains("\"result\":\"True\"", answer);
			return id;
		}

		[Fact]
		public void AddContact_stores_the_contact_with_its_relation_and_needs_a_relation_block()
		{
			// Two relation types for one matter give two relation rows, each with the matter on
			// the left and the new contact on the right.
			var id = NewContact("Iris", "{\"matterID\":\"mat-1\",\"type\":[\"client\",\"heir\"]}");
			var relations = TangoRelation.GetRelationsWithRightIdentifier(id, EntityTypes.Matter, EntityTypes.Contact);
			Assert.Equal(new[] { "client", "heir" }, relations.Select(r => r.RelationName).OrderBy(n => n));
			// Rows made on the device carry status Added.
			Assert.All(relations, r => Assert.Equal(TangoRelation.StatusTypes.Added, r.RelationStatus));

			// With no relation block at all, the add is refused with result False.
			var refused = TestDevice.Call("AddContact", "{\"data\":{\"Identifier\":\"" + Guid.NewGuid() + "\",\"FirstName\":\"Jo\"}}", "AddContactCallback");
			Assert.Contains("\"result\":\"False\"", refused);
		}

		[Fact]
		public void EditContact_stores_the_change()
		{
			var id = NewContact("Kim");
			var answer = TestDevice.Call("EditContact", "{\"data\":{\"Identifier\":\"" + id + "\",\"FirstName\":\"Kimberly\",\"LastName\":\"Nolan\",\"DisplayName\":\"Kimberly Nolan\",\"IsPrimary\":true}}", "EditContactCallback");
			Assert.Contains("\"result\":\"True\"", answer);
			Assert.Equal("Kimberly", Contact.GetContactWithIdentifier(id).FirstName);
		}

		[Fact]
		public void DeleteContact_is_refused_while_the_contact_relates_to_others()
		{
			// The seeded con-1 has relations, so its delete is refused; a fresh contact with an
			// empty relation block can be deleted.
			Assert.Contains("\"result\":\"False\"", TestDevice.Call("DeleteContact", "{\"data\":{\"Identifier\":\"con-1\",\"ExternalIdentifier\":\"CON-1\",\"IsPrimary\":true}}", "DeleteContactCallback"));
			var id = NewContact("Lee");
			Assert.Contains("\"result\":\"True\"", TestDevice.Call("DeleteContact", "{\"data\":{\"Identifier\":\"" + id + "\",\"ExternalIdentifier\":\"\",\"IsPrimary\":true}}", "DeleteContactCallback"));
		}

		[Fact]
		public void SearchContact_finds_by_name()
		{
			Assert.Contains("Whitfield", TestDevice.Call("SearchContact", "{\"searchText\":\"whitfield\"}", "SearchContactCallback"));
		}

		[Fact]
		public void GetContactDetail_answers_the_contact_and_fails_without_an_identifier()
		{
			// The detail is embedded as an escaped JSON string, hence the backslashes in the
			// expected text.
			Assert.Contains("\"FirstName\\\":\\\"Dana\\\"", TestDevice.Call("GetContactDetail", "{\"Identifier\":\"con-1\",\"ExternalIdentifier\":\"CON-1\"}", "GetContactDetailCallback"));
			// Without an ExternalIdentifier in the request, the detail call fails.
			Assert.Contains("\"result\":\"False\"", TestDevice.Call("GetContactDetail", "{\"Identifier\":\"con-1\"}", "GetContactDetailCallback"));
		}

		[Fact]
		public void GetContacts_broadcasts_a_page_of_contacts()
		{
			Assert.Contains("Evan", TestDevice.Call("GetContacts", "{\"skipCount\":0,\"limitCount\":20}", "Subscribe_AddContact"));
		}

		[Fact]
		public void ApplyFilter_keeps_the_filter()
		{
			Phone.Call("ApplyFilter", "{\"data\":\"Clients\"}").Wait();
			// The filter is kept in a private static field of Contact, read here by reflection.
			Assert.Equal("Clients", typeof(Contact).GetField("filterString", System.Reflection.BindingFlags.Static | System.Reflection.BindingFlags.NonPublic).GetValue(null));
		}

		[Fact]
		public void ContactAccountNumberIsUnique_checks_other_contacts()
		{
			// The same number is reported taken when con-2 asks yet unique when con-1 asks, so the
			// answer depends on the identifier asking.
			Assert.Contains("\"results\":\"False\"", TestDevice.Call("ContactAccountNumberIsUnique", "{\"accountNumber\":\"C-001\",\"identifier\":\"con-2\"}", "ContactAccountNumberIsUniqueCallback"));
			Assert.Contains("\"results\":\"True\"", TestDevice.Call("ContactAccountNumberIsUnique", "{\"accountNumber\":\"C-001\",\"identifier\":\"con-1\"}", "ContactAccountNumberIsUniqueCallback"));
		}

		[Fact]
		public void GetContactImage_answers_an_image_the_device_saved()
		{
			var png = Convert.ToBase64String(new byte[] { 0x89, 0x50, 0x4E, 0x47, 0x0D, 0x0A, 0x1A, 0x0A, 1, 2, 3 });
			// The image is saved through the app's own file utility, so GetContactImage reads it
			// from where the app keeps images and answers the same base64 text.
			Xamarin.Forms.DependencyService.Get<VelneNia.DependencyInterfaces.IFileUtility>().SaveImage("face.png", png);
			Assert.Contains("\"image\":\"" + png + "\"", TestDevice.Call("GetContactImage", "{\"fileName\":\"face.png\"}", "GetContactImageCallback"));
		}

		[Fact]
		public void GetMedia_hands_the_camera_picture_to_the_page()
		{
			var jpeg = new byte[] { 0xFF, 0xD8, 0xFF, 0xE0, 1, 2, 3 };
			// DataFolder is the HOME directory, where the picture is written before the camera
			// hands it back.
			var picture = Path.Combine(TestDevice.DataFolder, "picture.jpg");
			File.WriteAllBytes(picture, jpeg);
			// Scripts already recorded are skipped, so only a callback after this request counts.
			var after = Phone.Scripts.Count;
			Phone.Call("GetMedia", "{\"data\":\"image\"}").Wait();
			// GetMedia must launch the camera intent; the test then plays the camera returning the
			// file.
			Assert.Equal("android.media.action.IMAGE_CAPTURE", Phone.Intents.Last().Action);
			Phone.Camera(picture);
			Assert.Contains("\"imageB64\":\"" + Convert.ToBase64String(jpeg) + "\"", Phone.WaitForScript("GetMediaCallback", after)?.Decoded);

			after = Phone.Scripts.Count;
			Phone.Call("GetMedia", "{\"data\":\"image\"}").Wait();
			// A camera that returns nothing must produce no callback; the wait is cut to two
			// seconds because only the absence is checked.
			Phone.Camera(null);
			Assert.Null(Phone.WaitForScript("GetMediaCallback", after, 2000));
		}
	}
}
