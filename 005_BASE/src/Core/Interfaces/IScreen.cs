namespace Core
{
    /// <summary>A display: its bounds, its working area (without panels) and whether it is the primary one.</summary>
    public interface IScreen
    {
        IRectangle Bounds { get; }

        bool Primary { get; }

        IRectangle WorkingArea { get; }
    }
}
