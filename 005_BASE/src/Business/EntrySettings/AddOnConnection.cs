namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Settings of an entry (or of its VPN) handled by an add-on: the add-on keeps them as one serialized string.
    /// </summary>
    public class AddOnConnection : BaseEntrySettings
    {
        public string Properties { get; set; } = string.Empty;
    }
}
