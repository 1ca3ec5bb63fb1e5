/*
 * Lets JavaScript in an Android WebView ask for related entities by passing a JSON string that
 * holds an identifier and two numeric entity types. Each exported method parses the JSON and casts
 * the two numbers to EntityTypes. It then switches on the left type and then the right type to
 * pick a TangoRelation query. Most cases turn the relations into entity lists through a static
 * GetXWithRelations helper and pass them to one IonicCallback method with true. Unmatched type
 * pairs and any exception are logged to the console, and several of those paths also call
 * HideSpinner with a local ID.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VelneNia.DataAccessLayer;
using VelneNia.IonicRelated;
using Android.Webkit;
using Java.Interop;
using Newtonsoft.Json.Linq;

namespace Shared
{
    public partial class IonicReceivedEvents : Java.Lang.Object
    {
        /// <summary>
        /// This method returns the matter to contact relations to the controller that called it. Or it
        /// returns all the contacts to a matter depending on what is being called.
        /// </summary>
        /// <param name="json">A JSON JObject with paramaters from javascript.</param>
        [JavascriptInterface, Export("GetRelationsWithLeftIdentifier")]
        public void GetRelationsWithLeftIdentifier(string json)
        {
            // Declared outside the try so the catch block can reach it. Nothing in this method
            // assigns it again, so HideSpinner always receives this initial value.
            string showSpinnerID = "";
            try
            {
                // Malformed text or a JSON value that is not an object makes Parse throw, and the
                // catch block at the end handles it.
                var parsedData = JObject.Parse(
                    json);

                // If the key is missing, the indexer returns null and ToString throws a
                // NullReferenceException, which goes to the catch block. The same holds for every
                // key read below.
                var leftIdentifier = parsedData["leftIdentifier"].ToString();
                // The numbers are read as token text and converted, so a JSON value of 12 or "12"
                // both give 12. Text that is not numeric throws a FormatException, which the catch
                // block handles.
                var leftArgument = Convert.ToInt32(parsedData["leftEntityType"].ToString());
                var rightArgument = Convert.ToInt32(parsedData["rightEntityType"].ToString());

                // Casting an int to an enum does not check that the value is a defined member, so
                // unknown numbers reach the default branch.
                switch ((EntityTypes)leftArgument)
                {
                    case  EntityTypes.Matter: // 12
                        switch ((EntityTypes)rightArgument)
                        {
                            case EntityTypes.Contact: // 8
                                {
                                    // Fetches the Matter-to-Contact relations whose left side is
                                    // the given matter identifier.
                                    var relations = TangoRelation.GetRelationsWithLeftIdentifier(
                                        leftIdentifier,
                                        EntityTypes.Matter,
                                        EntityTypes.Contact);

                                    List<Contact> contacts = new List<Contact>();

                                    // Boolean.Parse ignores case, and a JSON boolean token prints
                                    // as "True" or "False". Only this branch reads the flag, so
                                    // other type pairs do not need the key.
                                    if (Boolean.Parse(parsedData["showMultipleRelations"].ToString()))
                                    {
                                        if (relations.Count > 0)
                                        {
                                            // Keeps the first relation for each left id, right id
                                            // and relation name. For example, (M1,C1,"Client"),
                                            // (M1,C1,"Client") and (M1,C1,"Witness") reduce to two
                                            // relations, so a contact held under two relation
                                            // names stays listed twice.
                                            relations = relations.GroupBy(item => new {item.LeftEntityExternalIdentifier, item.RightEntityExternalIdentifier, item.RelationName}).Select(item => item.FirstOrDefault()).ToList();

                                            // Looks up contacts only for the relations that
                                            // survived deduplication.
                                            contacts = Contact.GetContactsWithRelations(relations);

                                            // Keeps the first contact for each ExternalIdentifier
                                            // and Identifier pair, so a contact reached through
                                            // several relation names appears once in the list. The
                                            // relations list still carries every name.
                                            contacts = contacts.GroupBy(item => new {item.ExternalIdentifier, item.Identifier}).Select(item => item.FirstOrDefault()).ToList();
                                        }

                                        // Runs even when no relations were found, and then passes
                                        // an empty contact list with the empty relations. This
                                        // callback receives the relations and the matter
                                        // identifier, unlike the single-relation callback below.
                                        IonicCallback.GetContactsForMatter(
                                            true,
                                            contacts,
                                            relations,
                                            leftIdentifier);
                                    }
                                    else
                                    {
                                        if (relations.Count > 0)
                                        {
                                            // Coarser than the multiple-relations key: the
                                            // relation name is left out, so (M1,C1,"Client") and
                                            // (M1,C1,"Witness") collapse to the first one and each
                                            // contact is linked once.
                                            relations = relations.GroupBy(item => new {item.LeftEntityExternalIdentifier, item.RightEntityExternalIdentifier}).Select(item => item.FirstOrDefault()).ToList();

                                            contacts = Contact.GetContactsWithRelations(relations);
                                        }

                                        // Only the contacts are passed here. The deduplicated
                                        // relations are not sent to the page.
                                        IonicCallback.GetMatterContactRelations(
                                            true,
                                            contacts);
                                    }
                                }
                                break;
                            case EntityTypes.Calendar: // 1
                                {
                                    // The Count guard below means the helper only ever receives a
                                    // non-empty list. With no relations, the callback gets an
                                    // empty calendar list instead.
                                    var relations = TangoRelation.GetRelationsWithLeftIdentifier(
                                        leftIdentifier,
                                        EntityTypes.Matter,
                                        EntityTypes.Calendar);

                                    var calendars = new List<Calendar>();

                                    if (relations.Count > 0)
                                    {
                                        calendars = Calendar.GetCalendarsWithRelations(relations);
                                    }

                                    IonicCallback.GetCalendarsForMatter(
                                        true,
                                        calendars);
                                }
                                break;
                            case EntityTypes.TimeCard: // 9
                                {
                                    // Same pattern as the calendar case, using the TimeCard
                                    // relation type and helper.
                                    List<TangoRelation> relations = TangoRelation.GetRelationsWithLeftIdentifier(
                                        leftIdentifier,
                                        EntityTypes.Matter,
                                        EntityTypes.TimeCard);

                                    var timeCards = new List<TimeCard>();
                                    
                                    if (relations.Count > 0)
                                    {
                                        timeCards = TimeCard.GetTimeCardsWithRelations(relations);
                                    }

                                    IonicCallback.GetTimeCardsForMatter(
                                        true,
                                        timeCards);
                                }
                                break;
                            // For any other right type under Matter, no callback is made. The
                            // method logs a message and calls HideSpinner.
                            default:
                                {
                                    Console.WriteLine("GetRelationsWithLeftIdentifier: Do nothing because EntityTypes.Matter has no rightEntityType.");
                                    HideSpinner(showSpinnerID);
                                }
                                break;
                        }
                        break;
                    case EntityTypes.Contact: // 8
                        switch ((EntityTypes)rightArgument)
                        {
                            case EntityTypes.Contact: // 8
                                {
                                    // Contact-to-Contact relations keyed on the left contact.
                                    // Unlike the Matter branch, these relations are not
                                    // deduplicated before the lookup.
                                    var relations = TangoRelation.GetRelationsWithLeftIdentifier(
                                        leftIdentifier,
                                        EntityTypes.Contact,
                                        EntityTypes.Contact);

                                    var contacts = new List<Contact>();

                                    if (relations.Count > 0)
                                    {
                                        contacts = Contact.GetContactsWithRelations(relations);
                                    }

                                    // Passes the raw relations and the left identifier along with
                                    // the contacts, so the page can pair each contact with its
                                    // relation.
                                    IonicCallback.GetAssociatedContacts(
                                        true,
                                        contacts,
                                        relations,
                                        leftIdentifier);
                                }
                                break;
                            case EntityTypes.Project: // 5
                                {
                                    // Finds the projects that the given contact points to through
                                    // Contact-to-Project relations.
                                    var relations = TangoRelation.GetRelationsWithLeftIdentifier(
                                        leftIdentifier,
                                        EntityTypes.Contact,
                                        EntityTypes.Project);

                                    var projects = new List<Project>();

                                    if (relations.Count > 0)
                                    {
                                        projects = Project.GetProjectsWithRelations(relations);
                                    }

                                    // The same callback also serves the Project-to-Project case
                                    // further down.
                                    IonicCallback.GetProjectRelations(
                                        true,
                                        projects,
                                        leftIdentifier);
                                }
                                break;
                            case EntityTypes.Calendar: // 1
                                {
                                    var relations = TangoRelation.GetRelationsWithLeftIdentifier(
                                        leftIdentifier,
                                        EntityTypes.Contact,
                                        EntityTypes.Calendar);

                                    var calendars = new List<Calendar>();

                                    if (relations.Count > 0)
                                    {
                                        calendars = Calendar.GetCalendarsWithRelations(relations);
                                    }

                                    IonicCallback.GetCalendarsForContact(
                                        true,
                                        calendars);
                                }
                                break;
                            case EntityTypes.Note: // 3
                                {
                                    // Notes are looked up only from relations whose left side is
                                    // this contact.
                                    var relations = TangoRelation.GetRelationsWithLeftIdentifier(
                                        leftIdentifier,
                                        EntityTypes.Contact,
                                        EntityTypes.Note);

                                    var notes = new List<Note>();

                                    if (relations.Count > 0)
                                    {
                                        notes = Note.GetNotesWithRelations(relations);
                                    }

                                    IonicCallback.GetNoteRelations(
                                        true,
                                        notes);
                                }
                                break;
                            default:
                            {
                                Console.WriteLine("GetRelationsWithLeftIdentifier: Do nothing because EntityTypes.Contact has no rightEntityType.");
                                HideSpinner(showSpinnerID);
                            }
                                break;
                        }
                        break;
                    case EntityTypes.Project: // 5
                        switch ((EntityTypes) rightArgument)
                        {
                            // Searches by the right-side identifier using the identifier the
                            // caller sent as leftIdentifier, with Contact as the left type and
                            // Project as the right type. This finds contacts whose
                            // Contact-to-Project relation ends at this project.
                            case EntityTypes.Contact: // 8
                                // These case sections have no braces, and C# switch sections share
                                // one declaration space. That is why the next case names its list
                                // relations1.
                                var relations = TangoRelation.GetRelationsWithRightIdentifier(
                                        leftIdentifier,
                                        EntityTypes.Contact,
                                        EntityTypes.Project);

                                var contacts = new List<Contact>();

                                if (relations.Count > 0)
                                {
                                    contacts = Contact.GetContactsWithRelations(relations);
                                }

                                // A project's contacts go to GetContactRelations, which is a
                                // different callback from the Contact-to-Contact one.
                                IonicCallback.GetContactRelations(
                                    true,
                                    contacts,
                                    leftIdentifier);
                                break;
                            case EntityTypes.Project: // 5
                                // Named relations1 because relations is already declared in the
                                // same switch scope. Reusing the name would not compile.
                                var relations1 = TangoRelation.GetRelationsWithLeftIdentifier(
                                        leftIdentifier,
                                        EntityTypes.Project,
                                        EntityTypes.Project);

                                var projects = new List<Project>();

                                if (relations1.Count > 0)
                                {
                                    projects = Project.GetProjectsWithRelations(relations1);
                                }

                                IonicCallback.GetProjectRelations(
                                    true,
                                    projects,
                                    leftIdentifier);
                                break;
                            // Unlike the neighbouring defaults, this path reports false with null
                            // lists through GetAssociatedContacts and does not call HideSpinner.
                            default:
                            {
                                Console.WriteLine("GetEntityRelations: Do nothing because EntityTypes.Contact has no returnEntityType.");
                                IonicCallback.GetAssociatedContacts(
                                    false,
                                    null,
                                    null,
                                    null);
                            }
                                break;
                        }
                        break;
                    case EntityTypes.Calendar: // 1
                        switch ((EntityTypes)rightArgument)
                        {
                            case EntityTypes.Calendar: // 1
                                {
                                    // Calendar-to-Calendar relations keyed on the left calendar
                                    // identifier.
                                    var relations = TangoRelation.GetRelationsWithLeftIdentifier(
                                        leftIdentifier,
                                        EntityTypes.Calendar,
                                        EntityTypes.Calendar);

                                    var calendars = new List<Calendar>();

                                    if (relations.Count > 0)
                                    {
                                        calendars = Calendar.GetCalendarsWithRelations(relations);
                                    }

                                    IonicCallback.GetCalendarToCalendarRelations(
                                        true,
                                        calendars);
                                }
                                break;
                            case EntityTypes.TimeCard: // 9
                                {
                                    var relations = TangoRelation.GetRelationsWithLeftIdentifier(
                                        leftIdentifier,
                                        EntityTypes.Calendar,
                                        EntityTypes.TimeCard);

                                    var timeCards = new List<TimeCard>();

                                    if (relations.Count > 0)
                                    {
                                        timeCards = TimeCard.GetTimeCardsWithRelations(relations);
                                    }

                                    IonicCallback.GetTimeCardRelations(
                                        true,
                                        timeCards);
                                }
                                break;
                            // This default only writes to the console. It makes no callback and no
                            // HideSpinner call.
                            default:
                            {
                                Console.WriteLine("GetEntityRelations: Do nothing because EntityTypes.Calendar has no returnEntityType.");
                            }
                                break;
                        }
                        break;
                    case EntityTypes.Note: // 3
                    case EntityTypes.Call: // 4
                    case EntityTypes.ToDos: // 10
                        // This inner switch has no default, so a right type other than Calendar or
                        // TimeCard makes the method return without a callback or a log line.
                        switch ((EntityTypes) rightArgument)
                        {
                            case EntityTypes.Calendar: // 1
                                // Declared without braces in the shared switch scope, like the
                                // Project cases, so the time card case uses relations1.
                                var relations = TangoRelation.GetRelationsWithLeftIdentifier(
                                    leftIdentifier,
                                    (EntityTypes)leftArgument,
                                    EntityTypes.Calendar);

                                var calendars = new List<Calendar>();

                                if (relations.Count > 0)
                                {
                                    calendars = Calendar.GetCalendarsWithRelations(relations);
                                }

                                IonicCallback.GetActivityToCalendarRelations(
                                    true,
                                    calendars);
                                break;
                            case EntityTypes.TimeCard: // 9
                                // The left type comes from the request here too, so one case
                                // serves notes, calls and to-dos.
                                var relations1 = TangoRelation.GetRelationsWithLeftIdentifier(
                                    leftIdentifier,
                                    (EntityTypes)leftArgument,
                                    EntityTypes.TimeCard);

                                var timeCards = new List<TimeCard>();

                                if (relations1.Count > 0)
                                {
                                    timeCards = TimeCard.GetTimeCardsWithRelations(relations1);
                                }

                                IonicCallback.GetTimeCardRelations(
                                    true,
                                    timeCards);
                                break;
                        }
                        break;
                    // Only the Users-to-Users pair is handled. Any other right type matches no
                    // case and the method returns silently.
                    case EntityTypes.Users: // 13
                        switch ((EntityTypes)rightArgument)
                        {
                            case EntityTypes.Users: // 13
                                {
                                    // No entity lookup or Count guard follows. The raw relation
                                    // list, which may be empty, goes straight to
                                    // GetUserGroupRelations.
                                    var relations = TangoRelation.GetRelationsWithLeftIdentifier(
                                        leftIdentifier,
                                        (EntityTypes)leftArgument,
                                        EntityTypes.Users);

                                    IonicCallback.GetUserGroupRelations(
                                        true,
                                        relations);
                                }
                                break;
                        }
                        break;
                    // Reached for any left type not listed above, including numbers that match no
                    // EntityTypes member.
                    default:
                    {
                        Console.WriteLine("GetRelationsWithLeftIdentifier: Do nothing because there is no leftEntityType.");
                        HideSpinner(showSpinnerID);
                    }
                        break;
                }
            }
            catch (Exception e)
            {
                // Only the message is logged, not the stack trace. The spinner is hidden so the
                // page is not left waiting after a parse, conversion or lookup failure.
                Console.WriteLine("Error GetRelationsWithLeftIdentifier: " + e.Message);
                HideSpinner(showSpinnerID);
            }
        }

        /// <summary>
        /// This method returns the matters related to a contact to the controller that called it,
        /// or the user group relations, depending on what is being called.
        /// </summary>
        /// <param name="json">A JSON JObject with paramaters from javascript.</param>
        [JavascriptInterface, Export("GetRelationsWithRightIdentifier")]
        public void GetRelationsWithRightIdentifier(string json)
        {
            // Same role as in the left-identifier method: it stays unchanged and is only passed to
            // HideSpinner.
            string showSpinnerID = "";
            try
            {
                var parsedData = JObject.Parse(
                    json);

                // This method reads rightIdentifier instead of leftIdentifier. A missing key
                // throws and is handled by the catch block.
                var rightIdentifier = parsedData["rightIdentifier"].ToString();
                var leftArgument = Convert.ToInt32(parsedData["leftEntityType"].ToString());
                var rightArgument = Convert.ToInt32(parsedData["rightEntityType"].ToString());

                switch ((EntityTypes)leftArgument)
                {
                    case EntityTypes.Matter: // 12

                        switch ((EntityTypes)rightArgument)
                        {
                            case EntityTypes.Contact: // 8
                                {
                                    // Finds the matters whose Matter-to-Contact relation ends at
                                    // the given contact on the right side.
                                    var relations = TangoRelation.GetRelationsWithRightIdentifier(
                                        rightIdentifier,
                                        EntityTypes.Matter,
                                        EntityTypes.Contact);

                                    List<Matter> matters = new List<Matter>();

                                    // The showMultipleRelations flag is read only inside this
                                    // guard. With no relations the key is never parsed, so a
                                    // request without it still succeeds and returns an empty list.
                                    if (relations.Count > 0)
                                    {
                                        if (Boolean.Parse(parsedData["showMultipleRelations"].ToString()))
                                        {
                                            // Keeps one relation per left id, right id and
                                            // relation name. A matter linked to the contact as
                                            // both "Client" and "Witness" therefore keeps both
                                            // relations.
                                            relations = relations.GroupBy(item => new {item.LeftEntityExternalIdentifier, item.RightEntityExternalIdentifier, item.RelationName}).Select(item => item.FirstOrDefault()).ToList();
                                        }
                                        else
                                        {
                                            // Without the name in the key, those two relations
                                            // collapse to the first one, giving one relation per
                                            // matter.
                                            relations = relations.GroupBy(item => new {item.LeftEntityExternalIdentifier, item.RightEntityExternalIdentifier}).Select(item => item.FirstOrDefault()).ToList();
                                        }

                                        // Looks up matters only for the deduplicated relations.
                                        matters = Matter.GetMattersWithRelations(relations);

                                        // Keeps the first matter for each ExternalIdentifier and
                                        // Identifier pair. A matter reached through two relation
                                        // names is listed once, while the relations still show
                                        // both names.
                                        matters = matters.GroupBy(item => new {item.ExternalIdentifier, item.Identifier}).Select(item => item.FirstOrDefault()).ToList();
                                    }

                                    // Passes the deduplicated relations and the contact identifier
                                    // along with the matters. When nothing was found, all three
                                    // lists are empty.
                                    IonicCallback.GetMattersForContact(
                                        true,
                                        matters,
                                        relations,
                                        rightIdentifier);
                                }
                                break;
                            // Any right type other than Contact under Matter logs a message and
                            // calls HideSpinner without a callback.
                            default:
                            {
                                Console.WriteLine("GetRelationsWithLeftIdentifier: Do nothing because EntityTypes.Matter has no rightEntityType.");
                                HideSpinner(showSpinnerID);
                            }
                                break;
                        }
                        break;
                    case EntityTypes.Users: // 13
                        switch ((EntityTypes)rightArgument)
                        {
                            case EntityTypes.Users: // 13
                                {
                                    // Both entity types are Users. The query is keyed on the
                                    // right-side identifier, so every returned relation shares
                                    // that right entity.
                                    var relations = TangoRelation.GetRelationsWithRightIdentifier(
                                        rightIdentifier,
                                        (EntityTypes)leftArgument,
                                        EntityTypes.Users);

                                    // Keeps the first relation for each left entity. For example,
                                    // relations whose left ids are G1, G1 and G2 reduce to two,
                                    // the first G1 and G2. Grouping an empty list gives an empty
                                    // list, so no Count guard is needed.
                                    relations = relations.GroupBy(item => new {item.LeftEntityExternalIdentifier}).Select(item => item.FirstOrDefault()).ToList();

                                    IonicCallback.GetUserGroupRelations(
                                        true,
                                        relations);
                                }
                                break;
                        }
                        break;
                    // Covers every left type other than Matter and Users, including numbers
                    // outside the enum.
                    default:
                    {
                        Console.WriteLine("GetRelationsWithRightIdentifier: Do nothing because there is no leftEntityType.");
                        HideSpinner(showSpinnerID);
                    }
                        break;
                }
            }
            catch (Exception e)
            {
                // Parse, key, conversion and lookup failures all end here. The failure is logged
                // and the spinner is hidden without any IonicCallback call.
                Console.WriteLine("Error GetRelationsWithRightIdentifier: " + e.Message);
                HideSpinner(showSpinnerID);
            }
        }
    }
}
