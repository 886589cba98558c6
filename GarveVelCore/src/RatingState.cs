/*
 * Holds one product's rating and prompt bookkeeping. RatingPromptPolicy reads and updates it,
 * RatingClient sends parts of it, and RatingStore round-trips it as JSON. Every property has a
 * public getter and setter, so the serializer can restore all of them.
 */
using System;

namespace GarveVel.Core
{
    public sealed class RatingState
    {
        public DateTime? FirstSuccessUtc { get; set; }
        public int SuccessCount { get; set; }
        public int PromptCount { get; set; }
        /// <summary>
        /// This is the SuccessCount copied when a prompt was shown. A re-prompt needs SuccessCount
        /// to have grown past it by the policy's minimum.
        /// </summary>
        public int SuccessCountAtLastPrompt { get; set; }
        public DateTime? LastPromptUtc { get; set; }
        public DateTime? LastUpgradePromptUtc { get; set; }
        public RatingStatus Status { get; set; }
        public int Stars { get; set; }
        public string Comment { get; set; }

        /// <summary>
        /// The feedback has been fired but may not have landed yet.
        /// </summary>
        public bool PendingSend { get; set; }

        /// <summary>
        /// A new GUID is made for each new instance, but a loaded file's value replaces it. The id
        /// therefore stays the same across runs once it has been saved.
        /// </summary>
        public string InstallId { get; set; } = Guid.NewGuid().ToString("D");
    }
}
