namespace Core
{
    /// <summary>A top-level window of the user interface, as the core sees it (the client wraps its native window).</summary>
    public interface IWindow
    {
    }
}
