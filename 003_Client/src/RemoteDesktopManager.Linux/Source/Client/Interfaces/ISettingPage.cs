/*
 * Settings-page contract whose single Save method reports its outcome as a bool.
 */
namespace Client.Interfaces
{
    public interface ISettingPage
    {
        bool Save();
    }
}
