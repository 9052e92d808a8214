namespace StartupLogic
{
    /// <summary>
    /// Numeric values are explicit, so code that stores or compares them relies on these numbers
    /// staying fixed.
    /// </summary>
    public enum Status { Active = 1, Deactive = 2, Delayed = 3, Block = 4, Delete = 5 };

    public enum StartUser { ActualUser = 1, AllUsers = 2 };

    /// <summary>
    /// Undefined takes the next implicit value, 4.
    /// </summary>
    public enum Location { Autostart = 1, Registry = 2, TaskScheduler = 3, Undefined };

    /// <summary>
    /// Negative values mark a rating that is missing rather than a score between Bad and Good.
    /// </summary>
    public enum UserRatingValue { NotLoaded=-2, NotAvailable=-1, Bad=0, Good=100}

    public enum AutorunType 
    {
        UserRun = 0,
       UserRunOnce = 1, 
       LocalRun = 2, 
       LocalRunOnce = 3, 
        LocalRunOnceEx = 4,
       LocalRunWow6432 = 5,
        LocalRunOnceWow6432 = 6,
       LocalServices = 7, 
       LocalServicesOnce = 8, 
        UserSpecialRun = 9,
        UserSpecialLoad = 10, 
       LocalSpecialRun = 11, 
       LocalSpecialLoad = 12, 
        UserPolicies = 13,
        LocalPolicies = 14,
        UserAutorun = 15,
        AllUsersAutorun = 16,        
        TaskScheduler = 17,
		StartupStar = 18
    };   
}
