/*
 * Lists the problems a licence check can report, or None.
 */
namespace GarveVel.Licensing;

public enum LicenseIssue
{
	None,
	SubscriptionEnded,
	OfflineGraceElapsed,
	Rejected,
	CannotVerify
}
