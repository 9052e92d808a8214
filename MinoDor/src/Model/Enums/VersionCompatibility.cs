/*
 * Combinable bit flags describing how two versions relate.
 */
#region using

using System;

#endregion

namespace MinoDor.Model.Enums
{
    [Flags]
    public enum VersionCompatibility
    {
        SameMajor = 1 << 0,
        Newer     = 1 << 1,
        ExactSame = 1 << 2,
        Older     = 1 << 3,
        Custom    = 1 << 4,
        /// <summary>
        /// Leaves out ExactSame and Custom, so All equals 11 (1|2|8).
        /// </summary>
        All       = SameMajor | Newer | Older
    }
}
