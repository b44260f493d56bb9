namespace jalvoza.lanrera.Properties
{
    /// <summary>
    /// Strongly typed access to Resources.resx.
    /// </summary>
    internal static class Resources
    {
        static readonly System.Resources.ResourceManager resourceMan =
            new System.Resources.ResourceManager("jalvoza.lanrera.Properties.Resources", typeof(Resources).Assembly);

        /// <summary>
        /// The gzip of the empty scratch database.
        /// </summary>
        internal static byte[] Database1_mdb => (byte[])resourceMan.GetObject("Database1_mdb");
    }
}
