namespace JaltaVik
{
    /// <summary>
    /// Manages a static DHCP entry
    /// </summary>
    public class StaticDhcpEntry
    {
        /// <summary>
        /// Kept as text as read from or sent to the router page.
        /// </summary>
        public string IP { get; set; }
        public string MAC { get; set; }
        public string Comment { get; set; }
    }
}
