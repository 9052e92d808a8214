/*
 * Outcomes of a metadata check, from Unknown through failures to Success.
 */
#region using

#endregion

namespace MinoDor.Model.Enums {
    public enum MetaDataCheckResult {
        Unknown,
        FileMissing,
        WrongAppId,
        InvalidVersion,
        Success,
    }
}
