using System.IO;
using System.Reflection;
using System.Text;
using Markdig;

namespace Daldevel.RemoteDesktopManager.Business.Helpers
{
    /// <summary>Markdown documents: rendering to a styled HTML page, the languages code blocks may name, embedded resources.</summary>
    public static class MarkdownHelper
    {
        private static readonly MarkdownPipeline pipeline = new MarkdownPipelineBuilder().UseAdvancedExtensions().Build();

        /// <summary>The languages a fenced code block may be highlighted as.</summary>
        public static string[] MarkdownSupportedLanguages { get; } =
        {
            "bash", "batch", "c", "cpp", "csharp", "css", "diff", "go", "html", "ini", "java", "javascript", "json",
            "markdown", "perl", "php", "plaintext", "powershell", "python", "ruby", "rust", "sql", "swift",
            "typescript", "vbnet", "xml", "yaml",
        };

        /// <summary>An HTML page showing the Markdown text with the given style sheet.</summary>
        public static string GenerateMarkdown(string markdown, string style)
        {
            var html = new StringBuilder();
            html.Append("<!DOCTYPE html><html><head><meta charset=\"utf-8\"/>");
            if (!string.IsNullOrEmpty(style))
            {
                html.Append("<style>").Append(style).Append("</style>");
            }

            html.Append("</head><body class=\"markdown-body\">");
            html.Append(Markdown.ToHtml(markdown ?? string.Empty, pipeline));
            html.Append("</body></html>");
            return html.ToString();
        }

        /// <summary>The text of a resource embedded in the program; empty when there is no such resource.</summary>
        public static string GetResourceContent(string resourceName)
        {
            Assembly assembly = typeof(MarkdownHelper).Assembly;
            using (Stream stream = assembly.GetManifestResourceStream(resourceName))
            {
                if (stream == null)
                {
                    return string.Empty;
                }

                using (var reader = new StreamReader(stream, Encoding.UTF8))
                {
                    return reader.ReadToEnd();
                }
            }
        }
    }
}
