/*
 * Sends option changes with sender, name and value; callers may set IsReady.
 */
namespace Client.Interfaces
{
    public interface IOptionChangeDispatcher
    {
        bool IsReady { get; set; }

        void DispatchSignal(object sender, string optionName, object option);
    }
}
