namespace Daldevel.RemoteDesktopManager.Business
{
    // A folder of a view that groups entries by their ids (the favorite folders): its path, its entries, and an entry
    // made from the copy it keeps of an entry not loaded.
    public interface ICustomConnectionFolder
    {
        string[] IDs { get; }

        string Name { get; }

        Connection CreateFromPayload(string id);
    }
}
