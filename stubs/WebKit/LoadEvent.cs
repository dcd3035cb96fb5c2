// Stands in for WebKitGTK's WebKitLoadEvent values (webkit2gtk: WEBKIT_LOAD_STARTED .. WEBKIT_LOAD_FINISHED),
// as the native web view hands them to Client.Controls.WebView's load-changed callback (an int).
namespace WebKit
{
    public static class LoadEvent
    {
        public const int Started = 0;
        public const int Redirected = 1;
        public const int Committed = 2;
        public const int Finished = 3;
    }
}
