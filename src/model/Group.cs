namespace IXSALIA.model
{
    /// <summary>
    /// A device group from the corp property "groups".
    /// </summary>
    public class Group
    {
        public string ID { get; set; }

        public string Name { get; set; }
    }
}
