namespace Daldevel.RemoteDesktopManager.Business
{
    public partial class DataSourceSettings
    {
        /// <summary>Whether a session used as the VPN of another may itself open through a session VPN (up to five levels).</summary>
        public bool AllowVPNChaining { get; set; }
    }
}
