/*
 * Checks the activity views that mix calendar entries, calls, notes and to-dos. It covers a search
 * across all kinds or one kind, and the lists for a seeded contact and a seeded matter.
 */
using StandIn;
using Xunit;

namespace VelneNia.Tests
{
	public class ActivityTests
	{
		public ActivityTests() => TestDevice.LogIn();

		/// <summary>
		/// Turns on all four activity kinds, so the seeded appointment can appear in both
		/// per-parent lists.
		/// </summary>
		static string Flags => "\"isCalendarEnabled\":\"true\",\"isCallEnabled\":\"true\",\"isNoteEnabled\":\"true\",\"isToDoEnabled\":\"true\"";

		[Fact]
		public void SearchActivity_finds_activities_of_every_kind_or_of_one()
		{
			Assert.Contains("File the return", TestDevice.Call("SearchActivity", "{\"searchText\":\"return\",\"returnEntityType\":100,\"completionType\":0}", "SearchActivityCallback"));
			Assert.DoesNotContain("File the return", TestDevice.Call("SearchActivity", "{\"searchText\":\"return\",\"returnEntityType\":1,\"completionType\":0}", "SearchActivityCallback"));
		}

		[Fact]
		public void GetActivitiesForContact_answers_the_contacts_activities()
		{
			Assert.Contains("Estate review", TestDevice.Call("GetActivitiesForContact", "{\"identifier\":\"con-1\",\"externalIdentifier\":\"CON-1\"," + Flags + "}", "GetActivitiesForContactCallback"));
		}

		[Fact]
		public void GetActivitiesForMatter_answers_the_matters_activities()
		{
			Assert.Contains("Estate review", TestDevice.Call("GetActivitiesForMatter", "{\"identifier\":\"mat-1\"," + Flags + "}", "GetActivitiesForMatterCallback"));
		}
	}
}
