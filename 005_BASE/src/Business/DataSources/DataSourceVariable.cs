using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>A variable defined for the whole data source, replaced as $NAME$ in entries.</summary>
    [Serializable]
    public class DataSourceVariable
    {
        public string Name { get; set; } = string.Empty;

        public string Value { get; set; } = string.Empty;

        public string Description { get; set; } = string.Empty;

        public override string ToString() => Name;
    }
}
