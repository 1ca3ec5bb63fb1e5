/*
 * Internal page orientation choice; Portrait is 0 and so the default.
 */
namespace VelneNia.ViewModels
{
    internal enum ContentPageOrientation
    {
        Portrait,
        Landscape
    }
}
