/*
 * Translates entity identifiers between an entity's own Identifier and its ExternalIdentifier, and
 * caches the current user string. MapIdentityByExternal fills a relation's missing left and right
 * Identifier from its ExternalIdentifier through GetIdentifier, and MapIdentityByInternal does the
 * reverse through GetExternalIdentifier. Both then pass the relation to
 * TangoRelation.UpsertRelation whether or not a lookup succeeded, and return the same object they
 * changed. The two lookup methods share one shape: a switch over EntityTypes that loads the
 * matching entity and reads the opposite identifier, giving null when nothing matches.
 */
using System;
using System.Collections.Generic;
using VelneNia.DataAccessLayer;

namespace VelneNia.Utilities
{
    public static class IdentityLookup
    {
        /// <summary>
        /// Backing field for currentUser; null means not yet loaded.
        /// </summary>
        private static String _currentUser;

        public static String currentUser
        {
            // Loads lazily: the first read calls BaseEntity.GetCurrentUser and keeps the result.
            // If that call returns null, the field stays null and every later read asks again
            // until a non-null value comes back.
            get
            {
                if (_currentUser == null)
                {
                    _currentUser = BaseEntity.GetCurrentUser();
                }
                return _currentUser;
            }
            // Replaces the cached value directly; assigning null makes the next read reload it
            // from BaseEntity.GetCurrentUser.
            set { _currentUser = value; }
        }

        /// <summary>
        /// Handles relations in list order, each upserted on its own; a null list throws as soon as
        /// the loop starts, and an exception on one relation stops the rest while earlier ones stay
        /// upserted.
        /// </summary>
        public static void MapIdentityByExternal(List<TangoRelation> entityRelations)
        {
            foreach (var relation in entityRelations)
            {
                MapIdentityByExternal(relation);
            }
        }

        /// <summary>
        /// Only a null Identifier counts as missing; an empty string is kept and not looked up.
        /// Example: the left side is Contact with Identifier null and ExternalIdentifier "C-7";
        /// GetIdentifier asks Contact.GetContactWithExternalIdentifier("C-7") and copies in the
        /// Identifier of the contact it returns, or the side stays null if none comes back.
        /// </summary>
        public static TangoRelation MapIdentityByExternal(TangoRelation relation)
        {
            if (relation.LeftEntityIdentifier == null)
            {
                relation.LeftEntityIdentifier = GetIdentifier(relation.LeftEntityType, relation.LeftEntityExternalIdentifier);
            }

            if (relation.RightEntityIdentifier == null)
            {
                relation.RightEntityIdentifier = GetIdentifier(relation.RightEntityType, relation.RightEntityExternalIdentifier);
            }

            // Called unconditionally, so the relation is written even when both sides were already
            // filled or a lookup found nothing.
            TangoRelation.UpsertRelation(relation);

            return relation;
        }
        /// <summary>
        /// Same ordering and failure behaviour as the list overload of MapIdentityByExternal.
        /// </summary>
        public static void MapIdentityByInternal(List<TangoRelation> entityRelations)
        {
            foreach (var relation in entityRelations)
            {
                MapIdentityByInternal(relation);
            }
        }

        /// <summary>
        /// Mirrors MapIdentityByExternal: a null ExternalIdentifier is filled from that side's
        /// Identifier, stays null when no entity is found, and the relation is upserted regardless.
        /// </summary>
        public static TangoRelation MapIdentityByInternal(TangoRelation relation)
        {
            if (relation.LeftEntityExternalIdentifier == null)
            {
                relation.LeftEntityExternalIdentifier = GetExternalIdentifier(relation.LeftEntityType, relation.LeftEntityIdentifier);
            }

            if (relation.RightEntityExternalIdentifier == null)
            {
                relation.RightEntityExternalIdentifier = GetExternalIdentifier(relation.RightEntityType, relation.RightEntityIdentifier);
            }

            TangoRelation.UpsertRelation(relation);

            return relation;
        }

        /// <summary>
        /// Covers nine entity types, with EntityTypes.Users resolved through Employee. A type with
        /// no case falls to default and returns null, so any type meant to map needs a case both
        /// here and in GetExternalIdentifier. A miss returns null instead of throwing.
        /// </summary>
        public static string GetIdentifier(EntityTypes type, string externalIdentifiier)
        {
            switch (type)
            {
                case EntityTypes.Matter:
                    Matter matter = Matter.GetMatterWithExternalIdentifier(externalIdentifiier);
                    if (matter != null)
                    {
                        return matter.Identifier;
                    }
                    else
                    {
                        return null;
                    }
                case EntityTypes.Contact:
                    Contact contact = Contact.GetContactWithExternalIdentifier(externalIdentifiier);
                    if (contact != null)
                    {
                        return contact.Identifier;
                    }
                    else
                    {
                        return null;
                    }
                case EntityTypes.Calendar:
                    Calendar calendar = Calendar.GetCalendarWithExternalIdentifier(externalIdentifiier);
                    if (calendar != null)
                    {
                        return calendar.Identifier;
                    }
                    else
                    {
                        return null;
                    }
                case EntityTypes.TimeCard:
                    TimeCard entry = TimeCard.GetTimeCardWithExternalIdentifier(externalIdentifiier);
                    if (entry != null)
                    {
                        return entry.Identifier;
                    }
                    else
                    {
                        return null;
                    }
                case EntityTypes.ToDos:
                    ToDos task = ToDos.GetToDosWithExternalIdentifier(externalIdentifiier);
                    if (task != null)
                    {
                        return task.Identifier;
                    }
                    else
                    {
                        return null;
                    }
                case EntityTypes.Call:
                    Call call = Call.GetCallWithExternalIdentifier(externalIdentifiier);
                    if (call != null)
                    {
                        return call.Identifier;
                    }
                    else
                    {
                        return null;
                    }
                case EntityTypes.Note:
                    Note note = Note.GetNoteWithExternalIdentifier(externalIdentifiier);
                    if (note != null)
                    {
                        return note.Identifier;
                    }
                    else
                    {
                        return null;
                    }
                case EntityTypes.Project:
                    Project project = Project.GetProjectWithExternalIdentifier(externalIdentifiier);
                    if (project != null)
                    {
                        return project.Identifier;
                    }
                    else
                    {
                        return null;
                    }
                case EntityTypes.Users:
                    Employee user = Employee.GetEmployeeWithExternalIdentifier(externalIdentifiier);
                    if (user != null)
                    {
                        return user.Identifier;
                    }
                    else
                    {
                        return null;
                    }
                // An unlisted type yields null, which MapIdentityByExternal stores on the relation
                // and upserts as is.
                default:
                    return null;
            }
        }
        /// <summary>
        /// Same nine cases as GetIdentifier, looked up by internal Identifier and returning
        /// ExternalIdentifier; a found entity whose ExternalIdentifier is null looks the same to
        /// the caller as no match.
        /// </summary>
        public static string GetExternalIdentifier(EntityTypes type, string identifier)
        {
            switch (type)
            {
                case EntityTypes.Matter:
                    Matter matter = Matter.GetMatterWithIdentifier(identifier);
                    if (matter != null)
                    {
                        return matter.ExternalIdentifier;
                    }
                    else
                    {
                        return null;
                    }
                case EntityTypes.Contact:
                    Contact contact = Contact.GetContactWithIdentifier(identifier);
                    if (contact != null)
                    {
                        return contact.ExternalIdentifier;
                    }
                    else
                    {
                        return null;
                    }
                case EntityTypes.Calendar:
                    Calendar calendar = Calendar.GetCalendarWithIdentifier(identifier);
                    if (calendar != null)
                    {
                        return calendar.ExternalIdentifier;
                    }
                    else
                    {
                        return null;
                    }
                case EntityTypes.TimeCard:
                    TimeCard timeEntry = TimeCard.GetTimeCardWithIdentifier(identifier);
                    if (timeEntry != null)
                    {
                        return timeEntry.ExternalIdentifier;
                    }
                    else
                    {
                        return null;
                    }
                case EntityTypes.ToDos:
                    ToDos task = ToDos.GetToDosWithIdentifier(identifier);
                    if (task != null)
                    {
                        return task.ExternalIdentifier;
                    }
                    else
                    {
                        return null;
                    }
                case EntityTypes.Call:
                    Call call = Call.GetCallWithIdentifier(identifier);
                    if (call != null)
                    {
                        return call.ExternalIdentifier;
                    }
                    else
                    {
                        return null;
                    }
                case EntityTypes.Note:
                    Note note = Note.GetNoteWithIdentifier(identifier);
                    if (note != null)
                    {
                        return note.ExternalIdentifier;
                    }
                    else
                    {
                        return null;
                    }
                case EntityTypes.Project:
                    Project project = Project.GetProjectWithIdentifier(identifier);
                    if (project != null)
                    {
                        return project.ExternalIdentifier;
                    }
                    else
                    {
                        return null;
                    }
                case EntityTypes.Users:
                    Employee user = Employee.GetEmployeeWithIdentifier(identifier);
                    if (user != null)
                    {
                        return user.ExternalIdentifier;
                    }
                    else
                    {
                        return null;
                    }
                // Unlisted types yield null, as in GetIdentifier.
                default:
                    return null;
            }
        }
    }
}
