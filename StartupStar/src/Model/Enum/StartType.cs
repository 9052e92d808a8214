namespace StartupStar.Model.Enum
{
    /// <summary>
    /// Starttypen
    /// </summary>
    public enum StartType
    {
        /// <summary>
        /// Nicht definiert
        /// </summary>
        Undefined = 0,

        /// <summary>
        /// Load from 'AutoStarts'
        /// </summary>
        AutoStart = 1,

        /// <summary>
        /// Load from Registry
        /// </summary>
        Registry = 2,

        /// <summary>
        /// Load from TaskBoot
        /// </summary>
        TaskBoot = 3,
        /// <summary>
        /// Load from TaskLogon
        /// </summary>
        TaskLogon = 4,

        /// <summary>
        /// Load from TaskDaily
        /// </summary>
        TaskDaily = 5,

        /// <summary>
        /// Load from TaskWeekly
        /// </summary>
        TaskWeekly = 6,

        /// <summary>
        /// Load from TaskMonthly
        /// </summary>
        TaskMonthly = 7,
    }
}
