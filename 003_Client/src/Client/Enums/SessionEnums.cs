namespace Client.Enums
{
    // How an embedded session view fits a remote screen larger than the view.
    public enum DisplayStyle
    {
        Scale,
        Scrollbar
    }

    // How an embedded session view draws the remote screen.
    public enum RendererType
    {
        Cairo,
        OpenGL
    }
}
