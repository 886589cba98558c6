/*
 * Lists the licence states: free, active, offline grace or expired.
 */
namespace GarveVel.Licensing;

public enum LicenseStatus
{
	Free,
	Active,
	OfflineGrace,
	Expired
}
