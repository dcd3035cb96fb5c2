namespace Daldevel.RemoteDesktopManager
{
    /// <summary>The file name extensions (without dot) offered by the open and save panels.</summary>
    public static class FilterConsts
    {
        public static readonly string[] CERTIFICATE_FILTER = { "pfx", "p12", "cer", "crt", "pem" };

        public static readonly string[] CFG_FILTER = { "cfg" };

        public static readonly string[] CSV_FILTER = { "csv" };

        public static readonly string[] HTML_FILTER = { "html", "htm" };

        public static readonly string[] PASSWORD_FILTER = { "txt" };

        public static readonly string[] RDD_FILTER = { "rdd" };

        public static readonly string[] RDM_FILTER = { "rdm" };

        public static readonly string[] RTS_FILTER = { "rts" };

        public static readonly string[] XML_CONNECTION_FILTER = { "xml", "rdm" };

        public static readonly string[] XML_FILTER = { "xml" };
    }
}
