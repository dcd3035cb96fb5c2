using System.Text;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    /// <summary>Writes the HTML of entry overviews and exports: item blocks, label/value rows and tables.</summary>
    public interface IHtmlExportService : IService
    {
        string GetRowTable(string[] headers, string[][] rows, bool firstColumnIsHeader);

        void WriteItemContentEnd(StringBuilder html);

        void WriteItemContentStart(string styleName, StringBuilder html);

        void WriteRow(string id, string label, string value, StringBuilder html);

        void WriteRowHref(string id, string label, string url, StringBuilder html, string svgName);

        void WriteRowPassword(string id, string label, string password, HtmlExportParameters parameters, StringBuilder html, bool allowRevealPassword);

        void WriteRowTags(string id, string label, string[] values, StringBuilder html);
    }
}
