/*
 * Lets a caller read a timestamp that may be absent, and set one.
 */
using System;

namespace GarveVel.Annotations;

internal interface IOptionalTimestamp
{
	DateTime? GetTimestamp();

	void SetTimestamp(DateTime timestamp);
}
