namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A safe of a CyberArk vault, as the Safes call of its REST API lists them.</summary>
    public class CyberArkSafe
    {
        public string SafeName { get; set; }

        public override string ToString()
        {
            return this.SafeName ?? string.Empty;
        }
    }
}
