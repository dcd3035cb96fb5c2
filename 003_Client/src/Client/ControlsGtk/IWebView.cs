namespace Client.Controls
{
    /// <summary>A widget showing web pages.</summary>
    public interface IWebView
    {
        string GetUri();

        void LoadHtml(string html);

        void Open(string url);
    }
}
