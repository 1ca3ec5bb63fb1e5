/*
 * Declares failure codes without None or OK, so 0 is FailedWithInvalidCredentials, and an
 * ErrorEntity of Login or Logout.
 */
using Xamarin.Forms;

namespace VelneNia.Utilities
{
	public enum ErrorCode
	{
		FailedWithInvalidCredentials,
	    FailedWithRightsRevoked,
	    FailedWithAccessDenied,
	    FailedWithNonTimekeeper,
	    FailedWithUnableToConnect,
        FailedWithUnableToConnectToLegacyServer,
	    FailedWithUnableToCommunicate,
		Unknown
	}

	public enum ErrorEntity
	{
		Login,
		Logout
	}
}
