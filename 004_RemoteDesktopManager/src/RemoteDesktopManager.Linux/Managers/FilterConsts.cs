namespace Daldevel.RemoteDesktopManager
{
    /// <summary>The file extensions (without the dot) that the open and save panels offer for each kind of file.</summary>
    public static class FilterConsts
    {
        public static readonly string[] CERTIFICATE_FILTER = { "cer", "crt", "pem", "pfx", "p12" };
        public static readonly string[] CFG_FILTER = { "cfg" };
        public static readonly string[] CSV_FILTER = { "csv" };
        public static readonly string[] HTML_FILTER = { "html", "htm" };
        public static readonly string[] PASSWORD_FILTER = { "txt", "lst", "dic" };
        public static readonly string[] RDD_FILTER = { "rdd" };
        public static readonly string[] RTS_FILTER = { "rts" };
        public static readonly string[] XML_CONNECTION_FILTER = { "xml" };
        public static readonly string[] XML_FILTER = { "xml" };
    }
}
