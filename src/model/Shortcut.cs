namespace IXSALIA.model
{
    /// <summary>
    /// A quick reply text (Title only) or a link, as the xt:shortcuts reply lists them.
    /// </summary>
    public class Shortcut
    {
        public string Title { get; set; }

        public string Link { get; set; }
    }
}
