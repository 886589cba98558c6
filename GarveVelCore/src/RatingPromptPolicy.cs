using System;

namespace GarveVel.Core
{
    /// <summary>
    /// Pure prompt timing (no UI, no IO, injectable clock) so it is unit-testable.
    /// </summary>
    public static class RatingPromptPolicy
    {
        // Successes before the first prompt
        public const int MinSuccesses = 5;
        // Days since the first success before the first prompt
        public const int MinDaysSinceFirstSuccess = 3;
        // Lifetime cap on prompts of any kind
        public const int MaxPrompts = 3;
        // Re-prompt needs this many NEW successes since the last prompt
        public const int MinNewSuccessesBetweenPrompts = 3;
        // Wait this long after the upgrade prompt before the first full one.
        public const int MinDaysAfterUpgradePrompt = 3;
        // Days since a prompt before the NEXT one, by how many prompts have already
        // been shown (index = PromptCount - 1): 21 days before the second, then 45
        // before the third and last.
        private static readonly int[] RepromptDays = { 21, 45 };

        /// <summary>
        /// Records a successful total.
        /// <paramref name="upgradePromptShown"/> restamps the upgrade prompt time.
        /// </summary>
        public static void RecordSuccess(RatingState state, DateTime nowUtc, bool upgradePromptShown)
        {
            // Stamped only once, so the day count always runs from the very first success.
            if (state.FirstSuccessUtc == null) state.FirstSuccessUtc = nowUtc;
            state.SuccessCount++;
            // Passing true pushes back the first full prompt by MinDaysAfterUpgradePrompt days
            // from now.
            if (upgradePromptShown) state.LastUpgradePromptUtc = nowUtc;
        }

        /// <summary>All preconditions of the prompt policy, evaluated at successful completion.</summary>
        public static bool ShouldPrompt(RatingState state, DateTime nowUtc)
        {
            // Any status other than Open ends prompting for good.
            if (state.Status != RatingStatus.Open) return false;
            if (state.PromptCount >= MaxPrompts) return false;
            if (state.SuccessCount < MinSuccesses) return false;
            // Without a first-success time no prompt is shown. Five successes on day one still
            // wait until three days have passed.
            if (!(state.FirstSuccessUtc is DateTime first) || (nowUtc - first).TotalDays < MinDaysSinceFirstSuccess) return false;
            // This gate applies only when an upgrade prompt has been recorded.
            if (state.LastUpgradePromptUtc is DateTime upgrade && (nowUtc - upgrade).TotalDays < MinDaysAfterUpgradePrompt) return false;
            if (state.PromptCount > 0)
            {
                // After the first prompt, 21 days are needed; after the second, 45. Min keeps the
                // index inside the array even if PromptCount grew past its length.
                int days = RepromptDays[Math.Min(state.PromptCount, RepromptDays.Length) - 1];
                if (state.LastPromptUtc is DateTime last && (nowUtc - last).TotalDays < days) return false;
                // With 8 successes at the last prompt, the next prompt needs at least 11.
                if (state.SuccessCount - state.SuccessCountAtLastPrompt < MinNewSuccessesBetweenPrompts) return false;
            }
            return true;
        }

        /// <summary>
        /// Call this only after the prompt was actually shown. It snapshots SuccessCount as the
        /// baseline for the next re-prompt.
        /// </summary>
        public static void RecordPromptShown(RatingState state, DateTime nowUtc)
        {
            state.PromptCount++;
            state.SuccessCountAtLastPrompt = state.SuccessCount;
            state.LastPromptUtc = nowUtc;
        }
    }
}
