namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding a file of this kind: spreadsheet.</summary>
    public class SpreadsheetDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public SpreadsheetDocumentTypeDescriptor()
            : base("Spreadsheet", DocumentConnectionType.Other, "DocumentSpreadsheet", "ods", "csv", "tsv")
        {
        }

        public override string SubType => "Spreadsheet";
    }
}
