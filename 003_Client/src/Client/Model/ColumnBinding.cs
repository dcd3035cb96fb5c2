namespace Daldevel.RemoteDesktopManager
{
    /// <summary>A column of a selection list: its header and the table column (DataPropertyName) it shows.</summary>
    public class ColumnBinding
    {
        public string DataPropertyName { get; set; }

        public string HeaderText { get; set; }

        public string Name { get; set; }

        public int Width { get; set; }
    }

    /// <summary>A column showing an image instead of text.</summary>
    public class ImageColumnBinding : ColumnBinding
    {
    }
}
