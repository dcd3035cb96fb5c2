namespace Daldevel.RemoteDesktopManager.Managers
{
    public partial class InheritedRoleInfo
    {
        /// <summary>The text shown for the permission: who has it, and the folder it comes from in parentheses.</summary>
        public string Text => ToString();
    }
}
