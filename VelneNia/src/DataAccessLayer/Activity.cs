using System;
using System.Collections.Generic;
using VelneNia.IonicRelated;

namespace VelneNia.DataAccessLayer {

    /*
	* Class Name: Activity
	* Description: Responsible for storing activities for a list of entities.
	* (Entities: Notes, Tasks, Calendars, Calls and ToDos
	*/
    public class Activity {

        /*
         * Function name: SearchActivity
         * Function description: Searches the selected entity area (or all areas) and
         * reports the collected activities through the Ionic callback.
         * Inputs: string searchString, EntityTypes searchArea, ActivityCompletionTypes completionType,
         * Return: none
         */

		public static async void SearchActivityAsync( string searchString, 
                                            EntityTypes searchArea, ActivityCompletionTypes completionType ) {
            // The result is filled area by area; areas other than the requested one stay empty.
            Activity activities = new Activity ();
            // EntityTypes.All runs all four searches one after another, each awaited before the
            // next starts, so the total time is the sum of the four.
            if ( searchArea == EntityTypes.Calendar || searchArea == EntityTypes.All ) {
                List<Calendar> tmpCalendars = new List<Calendar>();
				// The search text is lowercased before every call; a null searchString throws
				// here, and in an async void method that exception cannot be caught by the caller.
				tmpCalendars = await Calendar.SearchCalendar (searchString.ToLower (), completionType,true,true);
                activities.calendars = tmpCalendars;
            }

            if ( searchArea == EntityTypes.Call || searchArea == EntityTypes.All ) {
                List<Call> tmpCalls = new List<Call>();
				tmpCalls = await Call.SearchCall (searchString.ToLower (), completionType,true);
                activities.calls = tmpCalls;
            }

            if ( searchArea == EntityTypes.Note || searchArea == EntityTypes.All ) {
                List<Note> tmpNotes = new List<Note>();
				tmpNotes = await Note.SearchNote (searchString.ToLower (), completionType,true);
                activities.notes = tmpNotes;
            }

            if ( searchArea == EntityTypes.ToDos || searchArea == EntityTypes.All ) {
                List<ToDos> tmpToDos = new List<ToDos>();
				tmpToDos = await ToDos.SearchToDos (searchString.ToLower (), completionType,true);
                activities.todos = tmpToDos;
            }

			// The flag is true only when at least one list holds an item; an area left unsearched
			// keeps the empty list from the constructor, so getCount never meets a null list
			// unless a search call returns null. The null check on activities cannot fail here.
			IonicCallback.SearchActivity ( activities != null && activities.getCount () > 0 ? true : false,
				activities);
        }

        /// <summary>
        /// Every list starts empty so that getCount can add the counts without null checks.
        /// </summary>
        public Activity() {

            notes = new List<Note>();
            calendars = new List<Calendar>();
            calls = new List<Call>();
            todos = new List<ToDos>();
            tasks = new List<System.Threading.Tasks.Task>();
        }

        /*
         * Function name: getCount
         * Function description: This function returns the number of activities in all
         * available entities ( calendar, ... )
         * Inputs: none,
         * Return: int
         */
        public int getCount() {

            // Tasks are counted too, though the search never fills that list.
            return notes.Count + calendars.Count + calls.Count + todos.Count + tasks.Count;
        }

        /*
        * A list of all notes in the current Activity
       */
        public List<Note> notes { get; set; }

        /*
         * A list of all calendars in the current Activity
        */
        public List<Calendar> calendars { get; set; }

        /*
        * A list of all calls in the current Activity
       */
        public List<Call> calls { get; set; }

        /*
        * A list of all todos in the current Activity
        */
        public List<ToDos> todos { get; set; }

        /*
         * A list of all tasks in the current Activity
        */
        public List<System.Threading.Tasks.Task> tasks { get; set; }

    }
}
