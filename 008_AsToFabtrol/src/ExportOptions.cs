namespace AsToFabtrol
{
    /// <summary>
    /// What the dialog chose for an export: the target folder (empty means the drawing's folder) and
    /// the suffix added to the list's file name.
    /// </summary>
    internal class ExportOptions
    {
        public string Path { get; set; }
        public string Suffix { get; set; }
    }
}
