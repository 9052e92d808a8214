namespace StartupStarLogic
{
    /// <summary>
    /// File name parts of the block list and backup files.
    /// </summary>
    internal static class SR
    {
        /// <summary>Marks the block list of the current format beside the older one ("Blocked.block.xml").</summary>
        public const string BlockFileExtension = ".block";

        /// <summary>The copy kept while a file is rewritten, restored when the write fails.</summary>
        public const string UebergangExtension = ".transition";
    }
}
