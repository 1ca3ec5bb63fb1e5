/*
 * Lists logout outcomes; None is 0, so an unset code reads as None rather than OK.
 */
namespace VelneNia.Services
{
    public enum UserLogoutErrorCode
    {
        None,
        OK,
        FailedWithInvalidAccessToken,
        FailedWithUnableToConnect,
        Unknown
    }
}
