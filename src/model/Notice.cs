namespace IXSALIA.model
{
    /// <summary>
    /// A notice that was shown, as NotifyManager keeps it.
    /// </summary>
    public class Notice
    {
        public string Title { get; set; }

        public string Link { get; set; }

        public NotifyType Type { get; set; }

        public string Datetime { get; set; }
    }
}
