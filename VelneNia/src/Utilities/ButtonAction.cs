/*
 * Lists button actions; None is last, so the default value 0 is Dismiss.
 */
namespace VelneNia.Utilities
{
    public enum ButtonAction
    {
        Dismiss,
        Logout,
        ResetData,
        Wipe,
        RefreshData,
        None
    }
}
