namespace IXSALIA.extend
{
    /// <summary>
    /// The type of App.ImeHandler; nothing sets or reads that property.
    /// </summary>
    public class ImeWinMessageHandler
    {
    }
}
