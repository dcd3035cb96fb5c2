namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A document entry holding a file of this kind: excel workbook.</summary>
    public class ExcelDocumentTypeDescriptor : DocumentTypeDescriptor
    {
        public ExcelDocumentTypeDescriptor()
            : base("Excel workbook", DocumentConnectionType.Excel, "DocumentExcel", "xlsx", "xls", "xlsm", "ods", "csv")
        {
        }
    }
}
