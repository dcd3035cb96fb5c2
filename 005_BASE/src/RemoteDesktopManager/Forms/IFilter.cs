/*
 * Exposes the current text of a filter as a read-only property.
 */
namespace Daldevel.RemoteDesktopManager.Forms
{
    public interface IFilter
    {
        string FilterText { get; }
    }
}
