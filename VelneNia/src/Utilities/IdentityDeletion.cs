/*
 * Deletes a stored entity by identifier together with the TangoRelation rows that reference it,
 * choosing from the entity type which relation sides to clear.
 */
using VelneNia.DataAccessLayer;

namespace VelneNia.Utilities
{
    /// <summary>
    /// Class that manages the identity deletion operations.
    /// </summary>
    internal static class IdentityDeletion
    {
        #region Public static methods

        public static void DeleteEntityAndRelationWithIdentifier(EntityTypes entityType, string identifier)
        {
            // In each case the entity row is removed before its relations.
            switch (entityType)
            {
                // Entity types without a case, including any added to EntityTypes later, are
                // ignored and nothing is deleted.
                default:
                    break;
                // Contacts, notes, to-dos, calls and calendar entries clear relations where the
                // identifier is on either the left or the right side.
                case EntityTypes.Contact:
                    Contact.DeleteContactWithIdentifier(identifier);
                    TangoRelation.DeleteRelationWithLeftIdentifier(identifier);
                    TangoRelation.DeleteRelationWithRightIdentifier(identifier);
                    break;
                case EntityTypes.Matter:
                    // Matters clear only relations with the matter on the left side; relations
                    // holding it on the right stay.
                    Matter.DeleteMatterWithIdentifier(identifier);
                    TangoRelation.DeleteRelationWithLeftIdentifier(identifier);
                    break;
                case EntityTypes.Note:
                    Note.DeleteNoteWithIdentifier(identifier);
                    TangoRelation.DeleteRelationWithLeftIdentifier(identifier);
                    TangoRelation.DeleteRelationWithRightIdentifier(identifier);
                    break;
                case EntityTypes.ToDos:
                    ToDos.DeleteToDosWithIdentifier(identifier);
                    TangoRelation.DeleteRelationWithLeftIdentifier(identifier);
                    TangoRelation.DeleteRelationWithRightIdentifier(identifier);
                    break;
                case EntityTypes.Call:
                    Call.DeleteCallWithIdentifier(identifier);
                    TangoRelation.DeleteRelationWithLeftIdentifier(identifier);
                    TangoRelation.DeleteRelationWithRightIdentifier(identifier);
                    break;
                case EntityTypes.TimeCard:
                    // Time cards clear only relations with the time card on the right side;
                    // left-side relations stay.
                    TimeCard.DeleteTimeCardWithIdentifier(identifier);
                    TangoRelation.DeleteRelationWithRightIdentifier(identifier);
                    break;
                case EntityTypes.Calendar:
                    Calendar.DeleteCalendarWithIdentifier(identifier);
                    TangoRelation.DeleteRelationWithLeftIdentifier(identifier);
                    TangoRelation.DeleteRelationWithRightIdentifier(identifier);
                    break;
            }
        }
        #endregion
    }
}
