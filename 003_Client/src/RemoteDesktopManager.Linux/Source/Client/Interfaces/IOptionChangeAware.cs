/*
 * Receives a changed option as a name plus an untyped object value.
 */
namespace Client.Interfaces
{
    public interface IOptionChangeAware
    {
        void OptionChanged(string optionName, object option);
    }
}
