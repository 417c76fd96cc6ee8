namespace MigrationCore
{
    /// <summary>
    /// One line of the migration log. An item counts as a success unless a step sets Success to
    /// false; Message items are written to the log file only when ShouldLog is set.
    /// </summary>
    public class LogItem
    {
        public LogItemType MessageType { get; set; }

        public string Message { get; set; }

        public bool Success { get; set; } = true;

        public bool ShouldLog { get; set; }
    }
}
