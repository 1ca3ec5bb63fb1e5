/*
 * Lists login outcomes; None is 0 and OK is 1, so an unset code never reads as OK.
 */
namespace VelneNia.Services
{
    public enum UserLoginErrorCode
    {
        None,
        OK,
        FailedWithInvalidCredentials,
        FailedWithRightsRevoked,
        FailedWithAccessDenied,
        FailedWithNonTimekeeper,
        FailedWithUnableToConnect,
        FailedWithUnableToConnectToLegacyServer,
        FailedWithUnableToCommunicate,
        Unknown,
        Verbose
    }
}
