// Stand-in for DecryptStrings, which the product keeps encrypted and whose values are not part of this
// source. Nothing is decoded here: each member returns its own name. Under it the info tip and the
// preview take their not-supported branch for every file.
namespace PDCViewerShellExt
{
    internal static class DecryptStrings
    {
        internal static string StringType15 { get { return nameof(StringType15); } }
        internal static string StringType24 { get { return nameof(StringType24); } }
        internal static string StringType26 { get { return nameof(StringType26); } }
        internal static string StringType29 { get { return nameof(StringType29); } }
        internal static string StringType33 { get { return nameof(StringType33); } }
        internal static string StringType36 { get { return nameof(StringType36); } }
        internal static string StringType41 { get { return nameof(StringType41); } }
        internal static string StringType45 { get { return nameof(StringType45); } }
        internal static string StringType50 { get { return nameof(StringType50); } }
        internal static string StringType105 { get { return nameof(StringType105); } }
        internal static string StringType678 { get { return nameof(StringType678); } }
        internal static string SettingsFolderName { get { return nameof(SettingsFolderName); } }
        internal static string SettingsFileName { get { return nameof(SettingsFileName); } }
    }
}
