/*
 * Checks matters through the bridge and through sync. Records and relations made on the device are
 * uploaded, come back with server identifiers, and are found in the backend replacement's stores.
 * NewMatter adds a matter under a fresh GUID and returns its identifier. The remaining tests cover
 * editing, the refused delete of a matter that still has relations, detail, paging and search
 * against the seeded matter.
 */
using System;
using System.Linq;
using System.Threading;
using StandIn;
using VelneNia.DataAccessLayer;
using Xunit;

namespace VelneNia.Tests
{
	public class MatterTests
	{
		public MatterTests() => TestDevice.LogIn();

		static string NewMatter(string name)
		{
			var id = Guid.NewGuid().ToString();
			// Every matter made this way is sent with the same MatterNumber.
			Assert.Contains("\"result\":\"True\"", TestDevice.Call("AddMatter", "{\"data\":{\"Identifier\":\"" + id + "\",\"MatterName\":\"" + name + "\",\"DisplayName\":\"" + name + "\",\"MatterNumber\":\"M-9\"}}", "AddMatterCallback"));
			return id;
		}

		[Fact]
		public void A_matter_and_its_relation_added_here_reach_the_server_and_come_back_with_server_ids()
		{
			var id = NewMatter("Orchard lease");
			// Relates the seeded matter to the seeded contact, so the same sync also carries a new
			// relation.
			Assert.Contains("\"result\":\"True\"", TestDevice.Call("AddMatterRelation", "{\"data\":{\"LeftEntityIdentifier\":\"mat-1\",\"RightEntityIdentifier\":\"con-2\",\"RelationName\":\"tenant\"}}", "AddMatterRelationCallback"));
			TestDevice.Sync();
			// After the pass, the local row is read again to get the identifier the sync wrote
			// back.
			var external = Matter.GetMatterWithIdentifier(id).ExternalIdentifier;
			Assert.StartsWith("MAT-", external);
			// The backend's stored matters must hold a record with that same external identifier.
			Assert.Contains(TestDevice.Backend.Stored("Matters"), m => (string)m["ExternalIdentifier"] == external);
			var relation = TangoRelation.GetRelationsWithLeftIdentifier("mat-1", EntityTypes.Matter, EntityTypes.Contact).Single(r => r.RelationName == "tenant");
			// After upload the relation carries status None, where rows made on the device start
			// as Added.
			Assert.Equal(TangoRelation.StatusTypes.None, relation.RelationStatus);
			Assert.Contains(TestDevice.Backend.StoredRelations("Matters"), r => (string)r["ExternalIdentifier"] == relation.ExternalIdentifier && (string)r["RelationName"] == "tenant");
		}

		[Fact]
		public void A_contact_related_to_a_matter_both_added_here_reaches_the_server_with_its_relation()
		{
			var matter = NewMatter("Mill race");
			var contact = Guid.NewGuid().ToString();
			Assert.Contains("\"result\":\"True\"", TestDevice.Call("AddContact", "{\"data\":{\"Identifier\":\"" + contact + "\",\"FirstName\":\"Ada\",\"LastName\":\"Mill\",\"DisplayName\":\"Ada Mill\",\"IsPrimary\":true},\"relation\":{\"matterID\":\"" + matter + "\",\"type\":[\"miller\"]}}", "AddContactCallback"));
			// Two passes run before the identifiers are read; the relation check needs both the
			// matter and the contact to carry server identifiers.
			TestDevice.Sync();
			TestDevice.Sync();
			var matterExternal = Matter.GetMatterWithIdentifier(matter).ExternalIdentifier;
			var contactExternal = Contact.GetContactWithIdentifier(contact).ExternalIdentifier;
			// The stored relation must name the matter on the left and the contact on the right,
			// both by their server identifiers.
			Assert.Contains(TestDevice.Backend.StoredRelations("Matters"), r => (string)r["LeftEntityExternalIdentifier"] == matterExternal && (string)r["RightEntityExternalIdentifier"] == contactExternal && (string)r["RelationName"] == "miller");
		}

		[Fact]
		public void EditMatter_stores_the_change()
		{
			var id = NewMatter("Quarry");
			Assert.Contains("Quarry rights", TestDevice.Call("EditMatter", "{\"data\":{\"Identifier\":\"" + id + "\",\"MatterName\":\"Quarry rights\",\"DisplayName\":\"Quarry rights\"}}", "EditMatterCallback"));
			Assert.Equal("Quarry rights", Matter.GetMatterWithIdentifier(id).MatterName);
		}

		[Fact]
		public void DeleteMatter_is_refused_while_relations_hold_it()
		{
			var after = Phone.Scripts.Count;
			// A refused delete answers False and also posts a script containing Cannot Delete
			// Matter, looked for only among scripts after this call.
			Assert.Contains("\"result\":\"False\"", TestDevice.Call("DeleteMatter", "{\"data\":{\"Identifier\":\"mat-1\",\"ExternalIdentifier\":\"MAT-1\"}}", "DeleteMatterCallback"));
			Assert.NotNull(Phone.WaitForScript("Cannot Delete Matter", after));
			// A fresh matter has no relations, so its delete with an empty ExternalIdentifier
			// succeeds.
			var id = NewMatter("Riverbank");
			Assert.Contains("\"result\":\"True\"", TestDevice.Call("DeleteMatter", "{\"data\":{\"Identifier\":\"" + id + "\",\"ExternalIdentifier\":\"\"}}", "DeleteMatterCallback"));
		}

		[Fact]
		public void GetMatterDetail_answers_the_matter()
		{
			Assert.Contains("Whitfield estate", TestDevice.Call("GetMatterDetail", "{\"Identifier\":\"mat-1\",\"ExternalIdentifier\":\"MAT-1\"}", "GetMatterDetailCallback"));
		}

		[Fact]
		public void GetMatters_broadcasts_a_page_of_matters()
		{
			// Paging answers through the Subscribe_AddMatter script rather than a callback of its
			// own.
			Assert.Contains("Whitfield estate", TestDevice.Call("GetMatters", "{\"skipCount\":0,\"limitCount\":20}", "Subscribe_AddMatter"));
		}

		[Fact]
		public void SearchMatter_finds_by_name()
		{
			Assert.Contains("Whitfield estate", TestDevice.Call("SearchMatter", "{\"searchText\":\"estate\"}", "SearchMatterCallback"));
		}
	}
}
