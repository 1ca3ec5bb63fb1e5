/*
 * Checks relation queries and edits through the bridge. GetRelationsWithLeftIdentifier answers
 * each combination of left and right entity type through a different callback script. A
 * combination with no callback gets only the spinner hidden. The remaining tests add, rename and
 * delete matter relations, and show that DeleteRelation removes rows that were never uploaded,
 * including the row a contact gets when it is added with a matter relation.
 */
using System;
using System.Linq;
using StandIn;
using VelneNia.DataAccessLayer;
using Xunit;

namespace VelneNia.Tests
{
	public class RelationTests
	{
		public RelationTests() => TestDevice.LogIn();

		/// <summary>
		/// Builds the left-side query; showMultipleRelations is sent as a string, false unless the
		/// caller passes another value.
		/// </summary>
		static string Left(string id, int left, int right, string multiple = "false")
			=> "{\"leftIdentifier\":\"" + id + "\",\"leftEntityType\":" + left + ",\"rightEntityType\":" + right + ",\"showMultipleRelations\":\"" + multiple + "\"}";

		[Fact]
		public void GetRelationsWithLeftIdentifier_answers_each_pair_in_its_own_callback()
		{
			// The same method answers each type pair through its own callback name, so each line
			// waits for a different script.
			Assert.Contains("Dana", TestDevice.Call("GetRelationsWithLeftIdentifier", Left("mat-1", 12, 8), "GetMatterContactRelationsCallback"));
			Assert.Contains("Evan", TestDevice.Call("GetRelationsWithLeftIdentifier", Left("con-1", 8, 8), "GetAssociatedContactsCallback"));
			Assert.Contains("Estate review", TestDevice.Call("GetRelationsWithLeftIdentifier", Left("con-1", 8, 1), "GetCalendarsForContactCallback"));
			Assert.Contains("Called about will", TestDevice.Call("GetRelationsWithLeftIdentifier", Left("con-1", 8, 3), "GetNotesCallback"));
			Assert.Contains("Estate review", TestDevice.Call("GetRelationsWithLeftIdentifier", Left("mat-1", 12, 1), "GetCalendarsForMatterCallback"));
		}

		[Fact]
		public void An_unknown_entity_pair_only_hides_the_spinner()
		{
			var after = Phone.Scripts.Count;
			// No callback name exists for this pair, so the call is awaited directly.
			Phone.Call("GetRelationsWithLeftIdentifier", Left("con-1", 8, 11)).Wait();
			// Waiting for the main thread to go idle lets every script the call posts arrive
			// before they are compared.
			Phone.MainThread.WaitIdle();
			// Exactly one script, the one hiding the spinner, may follow the call.
			Assert.Equal(new[] { "javascript: HideSpinnerCallback()" }, Phone.Scripts.Skip(after).Select(s => s.Script));
		}

		[Fact]
		public void GetRelationsWithRightIdentifier_answers_the_matters_of_a_contact()
		{
			var answer = TestDevice.Call("GetRelationsWithRightIdentifier", "{\"rightIdentifier\":\"con-1\",\"leftEntityType\":12,\"rightEntityType\":8,\"showMultipleRelations\":\"false\"}", "GetMattersForContactCallback");
			Assert.Contains("Whitfield estate", answer);
		}

		[Fact]
		public void Matter_relations_are_added_renamed_and_deleted()
		{
			// Add, edit and delete all send the same relation and differ only in the method
			// called.
			string Data(string name) => "{\"data\":{\"LeftEntityIdentifier\":\"mat-1\",\"RightEntityIdentifier\":\"con-2\",\"RelationName\":\"" + name + "\"}}";
			Assert.Contains("\"result\":\"True\"", TestDevice.Call("AddMatterRelation", Data("witness"), "AddMatterRelationCallback"));
			Assert.Contains("\"result\":\"True\"", TestDevice.Call("EditMatterRelation", Data("witness"), "EditMatterRelationCallback"));
			Assert.Contains("\"result\":\"True\"", TestDevice.Call("DeleteMatterRelation", Data("witness"), "DeleteMatterRelationCallback"));
			// DeleteMatterRelation keeps the row and marks it Deleted, so the row is still found
			// here.
			var relation = TangoRelation.GetRelationsWithLeftIdentifier("mat-1", EntityTypes.Matter, EntityTypes.Contact).Single(r => r.RelationName == "witness");
			Assert.Equal(TangoRelation.StatusTypes.Deleted, relation.RelationStatus);
		}

		[Fact]
		public void DeleteRelation_removes_a_relation_not_yet_uploaded()
		{
			Assert.Contains("\"result\":\"True\"", TestDevice.Call("AddMatterRelation", "{\"data\":{\"LeftEntityIdentifier\":\"mat-1\",\"RightEntityIdentifier\":\"con-2\",\"RelationName\":\"guarantor\"}}", "AddMatterRelationCallback"));
			// DeleteRelation, unlike DeleteMatterRelation, removes a relation that exists only
			// locally, so no row named guarantor remains.
			var answer = TestDevice.Call("DeleteRelation", "{\"relation\":{\"LeftEntityType\":12,\"RightEntityType\":8,\"LeftEntityIdentifier\":\"mat-1\",\"RightEntityIdentifier\":\"con-2\",\"RelationName\":\"guarantor\"}}", "DeleteRelationCallback");
			Assert.Contains("\"result\":\"True\"", answer);
			Assert.DoesNotContain(TangoRelation.GetRelationsWithLeftIdentifier("mat-1", EntityTypes.Matter, EntityTypes.Contact), r => r.RelationName == "guarantor");
		}

		[Fact]
		public void DeleteRelation_removes_the_relation_of_a_contact_not_yet_uploaded()
		{
			var contact = Guid.NewGuid().ToString();
			// Adding the contact with a matter relation creates the row that DeleteRelation then
			// targets.
			Assert.Contains("\"result\":\"True\"", TestDevice.Call("AddContact", "{\"data\":{\"Identifier\":\"" + contact + "\",\"FirstName\":\"Noor\",\"LastName\":\"Vance\",\"DisplayName\":\"Noor Vance\",\"IsPrimary\":true},\"relation\":{\"matterID\":\"mat-1\",\"type\":[\"ward\"]}}", "AddContactCallback"));
			var answer = TestDevice.Call("DeleteRelation", "{\"relation\":{\"LeftEntityType\":12,\"RightEntityType\":8,\"LeftEntityIdentifier\":\"mat-1\",\"RightEntityIdentifier\":\"" + contact + "\",\"RelationName\":\"ward\"}}", "DeleteRelationCallback");
			Assert.Contains("\"result\":\"True\"", answer);
			// After the delete, the contact has no matter relation left at all.
			Assert.Empty(TangoRelation.GetRelationsWithRightIdentifier(contact, EntityTypes.Matter, EntityTypes.Contact));
		}
	}
}
