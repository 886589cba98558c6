namespace GarveVel.Core;

/// <summary>Where the viewer stands on the star-rating prompt.</summary>
public enum RatingStatus
{
    /// <summary>Never rated and not yet declined.</summary>
    Open,

    /// <summary>A rating was submitted.</summary>
    Rated,

    /// <summary>The user declined to rate.</summary>
    Declined,
}
