namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A keyword (tag) of entries, with how many entries use it and whether the entry being edited has it.</summary>
    public class Keyword
    {
        public Keyword(string value, int count, bool isSelected)
        {
            this.Value = value;
            this.Count = count;
            this.IsSelected = isSelected;
        }

        public string Value { get; }

        public int Count { get; set; }

        public bool IsSelected { get; set; }

        public override string ToString()
        {
            return this.Value;
        }
    }
}
