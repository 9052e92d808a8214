namespace StartupStarLogic.Backup
{
    /// <summary>
    /// What a backup item records: an entry created (no old entry), changed, or deleted (no new entry).
    /// </summary>
    public enum BackupType
    {
        Created,
        Changed,
        Deleted
    }
}
