namespace Daldevel.RemoteDesktopManager.Kernel
{
    using Daldevel.RemoteDesktopManager.Services;

    public static partial class UIService
    {
        /// <summary>Asks the reason given to CyberArk AIM for reading a password (the entry's "prompt for reason").</summary>
        public static IPromptCyberArkAIMResult ShowPromptCyberArkAIM() => ServiceContainer.Resolve<IUIService>().ShowPromptCyberArkAIM();
    }
}
