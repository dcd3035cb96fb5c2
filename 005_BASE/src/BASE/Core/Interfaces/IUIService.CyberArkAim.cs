namespace Daldevel.RemoteDesktopManager.Services
{
    public partial interface IUIService
    {
        /// <summary>Asks the reason given to CyberArk AIM for reading a password; Canceled when the user declines.</summary>
        IPromptCyberArkAIMResult ShowPromptCyberArkAIM();
    }
}
