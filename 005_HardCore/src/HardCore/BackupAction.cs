namespace HardCore
{
    /// <summary>
    /// What BackupDepot.Backup does with a source: Copy leaves it in place, Move takes it away.
    /// </summary>
    public enum BackupAction
    {
        Copy,
        Move
    }
}
