/*
 * Holds a prompt outcome: a canceled flag and a result string.
 */
namespace Daldevel.RemoteDesktopManager.Services
{
    public interface IPromptCyberArkAIMResult
    {
        bool Canceled { get; }
        string Result { get; }
    }
}
