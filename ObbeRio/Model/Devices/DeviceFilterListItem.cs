namespace ObbeRio.Model.Devices
{
    /// <summary>
    /// One entry of the location filter lists: a header (first location), a second location under its parent, or "All"
    /// </summary>
    public class DeviceFilterListItem
    {
        public string Name { get; }
        public bool IsHeader { get; }
        public string Parent { get; }

        /// <summary>
        /// Used for "All": neither a header nor under a parent.
        /// </summary>
        public DeviceFilterListItem(string name)
        {
            Name = name;
        }

        public DeviceFilterListItem(string name, bool isHeader)
        {
            Name = name;
            IsHeader = isHeader;
        }

        /// <summary>
        /// A second location. Parent holds the first location it belongs under, and IsHeader stays
        /// false.
        /// </summary>
        public DeviceFilterListItem(string name, string parent)
        {
            Name = name;
            Parent = parent;
        }

        public override string ToString()
        {
            return Name;
        }
    }
}
