/*
 * Exposes localized UI text as static properties. Each property looks itself up by its own name in
 * one embedded resource set. Nothing is cached in this class, and every read asks the
 * ResourceManager for the UI culture in effect at that moment. Display turns enum-like tokens into
 * text through the same resources by adding a Display_ prefix.
 */
using System.Globalization;
using System.Resources;
using System.Runtime.CompilerServices;

namespace GarveVel.Core
{
    /// <summary>
    /// Localized strings shared by the products, read from the SharedStrings
    /// resources of this assembly. A missing key falls back to the key itself.
    /// </summary>
    public static class SharedStrings
    {
        /// <summary>
        /// The base name must match the embedded resource's manifest name. If no resources are
        /// found under it, GetString throws instead of returning null. In that case the key
        /// fallback does not apply.
        /// </summary>
        private static readonly ResourceManager ResourceManager =
            new ResourceManager("GarveVel.Core.Resources.SharedStrings", typeof(SharedStrings).Assembly);

        /// <summary>
        /// CallerMemberName passes the name of the calling property as the key. A property called
        /// Browse reads the resource named Browse. If that key has no entry, the text Browse itself
        /// is returned.
        /// </summary>
        private static string Get([CallerMemberName] string key = null) =>
            ResourceManager.GetString(key, CultureInfo.CurrentUICulture) ?? key;

        /// <summary>
        /// Formats with the current culture.
        /// </summary>
        public static string Format(string format, params object[] args) =>
            string.Format(CultureInfo.CurrentCulture, format, args);

        /// <summary>
        /// Every property below is a computed getter that stores nothing. Each read is a fresh
        /// lookup keyed by the property's own name. Adding text means adding a resource entry and a
        /// property with exactly that name.
        /// </summary>
        public static string AcadNotInstalledFormat { get => Get(); }
        public static string AcadDeployFailedSingleFormat { get => Get(); }
        public static string AcadDeployFailedMultiFormat { get => Get(); }
        public static string AcadComponentMissingFormat { get => Get(); }
        public static string AcadPluginFilesMissingFormat { get => Get(); }
        /// <summary>
        /// Renaming any of these properties changes its key without any warning. The only sign is
        /// the property name appearing in the UI where the translated text used to be.
        /// </summary>
        public static string AcConsoleTimeoutFormat { get => Get(); }
        public static string AcConsoleExitedFormat { get => Get(); }
        public static string AcConsoleStartFailed { get => Get(); }
        public static string AcConsoleNoResult { get => Get(); }
        public static string AcadPluginErrorFormat { get => Get(); }
        public static string OperationCanceled { get => Get(); }
        public static string NotProcessedCanceled { get => Get(); }
        /// <summary>
        /// Properties ending in Format return the raw resource string unchanged. Placeholders in it
        /// are filled only when the caller passes it to Format.
        /// </summary>
        public static string LicenseActivationFailed { get => Get(); }
        public static string LicenseNoLongerValid { get => Get(); }
        public static string LicenseOfflineGraceElapsed { get => Get(); }
        public static string LicenseExpiredOffline { get => Get(); }
        public static string LicenseClockChanged { get => Get(); }
        public static string LicenseVerificationFailed { get => Get(); }
        public static string LicenseCacheUnreadable { get => Get(); }
        /// <summary>
        /// Format fills placeholders using CurrentCulture, while the lookup uses CurrentUICulture.
        /// Numbers and dates in the result can follow a different culture than the wording.
        /// </summary>
        public static string LicenseProviderUnavailableFormat { get => Get(); }
        public static string LicenseDeactivateProviderUnavailableFormat { get => Get(); }
        public static string LicenseDeactivateRefused { get => Get(); }
        public static string LicenseServerErrorFormat { get => Get(); }
        public static string LicenseServerUnreachable { get => Get(); }
        public static string UnhandledErrorTitle { get => Get(); }
        public static string UnhandledErrorMessageFormat { get => Get(); }
        public static string UnhandledErrorReportPrompt { get => Get(); }
        public static string BackupVerifyFailedFormat { get => Get(); }
        public static string BackupEntryNotFoundFormat { get => Get(); }
        public static string BackupDatabaseFailedFormat { get => Get(); }
        /// <summary>
        /// These properties also return whatever the resource holds, with nothing added or checked
        /// here.
        /// </summary>
        public static string FileFilterDwg { get => Get(); }
        public static string FileFilterXlsx { get => Get(); }
        public static string FileFilterDcf { get => Get(); }
        public static string FileFilterPdf { get => Get(); }
        public static string FileFilterAll { get => Get(); }
        public static string Browse { get => Get(); }
        public static string NoFolderSelected { get => Get(); }
        public static string OpenFolderTooltip { get => Get(); }
        public static string EnableAutoBackup { get => Get(); }
        public static string EnableAutoBackupTooltip { get => Get(); }
        public static string RestoreBackupOpenButton { get => Get(); }
        public static string RestoreBackupTooltip { get => Get(); }
        /// <summary>
        /// A missing entry gives back the property name, not null. Callers never need a null check,
        /// but an untranslated message shows its identifier.
        /// </summary>
        public static string PluginOpenFailedFormat { get => Get(); }
        public static string PluginSaveFailedFormat { get => Get(); }
        public static string PluginHandleNotFound { get => Get(); }
        public static string PluginLayerNotFoundFormat { get => Get(); }
        public static string PluginNothingWritten { get => Get(); }
        public static string PluginNoChanges { get => Get(); }
        public static string PluginContainsField { get => Get(); }
        public static string PluginEntityKindMismatchFormat { get => Get(); }
        public static string PluginProjectDbNotFound { get => Get(); }
        public static string PluginAssetNotInProjectDb { get => Get(); }
        public static string PluginDrawingNotInProject { get => Get(); }
        public static string PluginClassTableNotFoundFormat { get => Get(); }
        public static string PluginNoRowsUpdated { get => Get(); }
        public static string PluginNotSavedOtherFailed { get => Get(); }
        public static string PluginNoReferencesFormat { get => Get(); }
        public static string PluginDynamicChangeFailedFormat { get => Get(); }
        public static string PluginDynamicNotAValueFormat { get => Get(); }
        public static string PluginDynamicNotAllowedFormat { get => Get(); }
        public static string PluginDynamicNoPropertyFormat { get => Get(); }
        public static string PluginDynamicHasAttributes { get => Get(); }
        public static string PluginDynamicFlipAttributes { get => Get(); }
        public static string PluginDynamicNoValues { get => Get(); }
        public static string PluginDynamicUnsupportedFormat { get => Get(); }
        public static string PluginRotatedSystemRotation { get => Get(); }
        /// <summary>
        /// These keys are the same ones Display builds from a token. Display_Pending and Display
        /// for a value whose ToString is Pending return the same text. Display reads the resources
        /// directly, so a new token needs only a resource entry; a property is needed only for
        /// direct access.
        /// </summary>
        public static string Display_Pending { get => Get(); }
        public static string Display_Processing { get => Get(); }
        public static string Display_Success { get => Get(); }
        public static string Display_Failed { get => Get(); }
        public static string Display_NotFound { get => Get(); }
        public static string Display_WillChange { get => Get(); }
        public static string Display_NoChange { get => Get(); }
        public static string Display_CannotWrite { get => Get(); }
        public static string Display_None { get => Get(); }
        public static string Display_HandleNotFound { get => Get(); }
        public static string Display_AttributeNotFound { get => Get(); }
        public static string Display_ValueNotAllowed { get => Get(); }
        public static string Display_DynamicNotSupported { get => Get(); }
        public static string Display_LayerLocked { get => Get(); }
        public static string Display_FileUnreadable { get => Get(); }
        public static string Display_ContainsField { get => Get(); }
        public static string Display_Added { get => Get(); }
        public static string Display_Removed { get => Get(); }
        public static string Display_Modified { get => Get(); }
        public static string Display_Unchanged { get => Get(); }
        public static string Display_Created { get => Get(); }
        public static string Display_Updated { get => Get(); }
        public static string Display_Replaced { get => Get(); }
        public static string Display_SkippedAlreadyUpToDate { get => Get(); }
        public static string Display_SourceNotFound { get => Get(); }
        public static string Display_Error { get => Get(); }
        public static string Display_Inserted { get => Get(); }
        public static string Display_SourceHandleNotFound { get => Get(); }
        public static string Display_SourceNotABlockReference { get => Get(); }
        public static string Display_Upgraded { get => Get(); }
        public static string Display_OldBlockNotFound { get => Get(); }
        public static string Display_NoInstancesFound { get => Get(); }
        public static string Display_Deleted { get => Get(); }
        /// <summary>
        /// Both routes reach this entry: the Display_DBText property and Display called with a
        /// value whose ToString is DBText.
        /// </summary>
        public static string Display_DBText { get => Get(); }
        public static string Display_MText { get => Get(); }
        public static string Display_AttributeValue { get => Get(); }
        public static string Display_TableCell { get => Get(); }
        public static string Display_MLeader { get => Get(); }
        public static string Display_Dimension { get => Get(); }
        /// <summary>
        /// These lookups follow the same rule as all the others: the key is the property name, and
        /// a missing entry returns that name.
        /// </summary>
        public static string SettingsTabSpellCheck { get => Get(); }
        public static string SpellCheckFilterBuiltInHeader { get => Get(); }
        public static string SpellCheckFilterShortAcronym { get => Get(); }
        public static string SpellCheckFilterAcronymLengthLabel { get => Get(); }
        public static string SpellCheckFilterUnit { get => Get(); }
        public static string SpellCheckFilterCodePattern { get => Get(); }
        public static string SpellCheckFilterUrlEmailPath { get => Get(); }
        public static string SpellCheckFilterSingleLetter { get => Get(); }
        public static string SpellCheckFilterMixedCase { get => Get(); }
        public static string SpellCheckFilterRomanNumeral { get => Get(); }
        public static string SpellCheckFilterAbbreviations { get => Get(); }
        public static string SpellCheckFilterChemicalFormula { get => Get(); }
        public static string SpellCheckFilterChemicalFormulaHint { get => Get(); }
        public static string SpellCheckFilterTechnicalVocabulary { get => Get(); }
        public static string SpellCheckFilterTechnicalVocabularyHint { get => Get(); }
        public static string SpellCheckFilterLayerPatternsLabel { get => Get(); }
        public static string SpellCheckFilterExcludedSpacesLabel { get => Get(); }
        public static string SpellCheckFilterCustomRulesHeader { get => Get(); }
        public static string SpellCheckFilterCustomRuleAddButton { get => Get(); }
        public static string SpellCheckFilterCustomRuleRemoveButton { get => Get(); }
        public static string SpellCheckFilterCustomRuleNamePlaceholder { get => Get(); }
        public static string SpellCheckFilterCustomRulePatternPlaceholder { get => Get(); }
        public static string SpellCheckFilterUserDictionaryHeader { get => Get(); }
        public static string SpellCheckFilterUserDictionaryRemoveButton { get => Get(); }
        public static string SpellCheckFilterUserDictionaryEmpty { get => Get(); }
        /// <summary>
        /// A change of CurrentUICulture shows up on the next read of any of these, because no value
        /// is kept between reads.
        /// </summary>
        public static string RatingTitleFormat { get => Get(); }
        public static string RatingSubtitle { get => Get(); }
        public static string RatingStarTooltipFormat { get => Get(); }
        public static string RatingMaybeLater { get => Get(); }
        public static string RatingDontAskAgain { get => Get(); }
        public static string RatingThanksTitle { get => Get(); }
        public static string RatingCommentPrompt { get => Get(); }
        public static string RatingSend { get => Get(); }
        public static string RatingClose { get => Get(); }
        public static string ViewerLocateButton { get => Get(); }
        public static string ViewerLocateTooltip { get => Get(); }
        public static string ViewerMissingPrompt { get => Get(); }
        public static string ViewerStartFailed { get => Get(); }
        public static string ViewerMenuCompare { get => Get(); }
        public static string ViewerMenuOpen { get => Get(); }
        public static string ViewerChangesHeader { get => Get(); }
        public static string ViewerChangesTitle { get => Get(); }
        public static string ViewerChangesHint { get => Get(); }
        public static string ViewerButtonCompare { get => Get(); }
        public static string ViewerButtonOpen { get => Get(); }
        public static string ViewerColumnHeader { get => Get(); }
        public static string ViewerNextSteps { get => Get(); }
        public static string ViewerNextStepsRollback { get => Get(); }
        public static string ViewerNextStepsNoViewer { get => Get(); }
        public static string ViewerGetButton { get => Get(); }

        // ---- Token vocabularies ----
        // Enum names are translated through their Display_X key. A missing key
        // falls back to the raw token rather than ''.

        /// <summary>Localizes a token through its Display_ key.</summary>
        public static string Display(object value)
        {
            // For an enum this gives the member name. An undefined enum value gives its number, so
            // the key becomes something like Display_7 and, without an entry, the text is 7.
            var token = value?.ToString();
            // Null and empty tokens return an empty string and never reach the lookup. This avoids
            // looking up a bare Display_ key.
            if (string.IsNullOrEmpty(token)) return string.Empty;
            // A missing entry returns the raw token rather than the prefixed key. A Pending token
            // with no Display_Pending entry shows Pending.
            return ResourceManager.GetString("Display_" + token, CultureInfo.CurrentUICulture) ?? token;
        }
    }
}
