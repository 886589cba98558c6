/*
 * Records whether a cached licence was loaded, absent or unreadable.
 */
namespace GarveVel.Licensing;

public enum LicenseCacheState
{
	Loaded,
	Missing,
	Unreadable
}
