using System;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// Which part of a data source the user loads: some departments (top folders) and/or entries matching filters.
    /// </summary>
    [Serializable]
    public partial class DataSourceFilters
    {
        public string[] Departments { get; set; } = new string[0];

        public string[] Filters { get; set; } = new string[0];

        public bool HasDepartments => Departments != null && Departments.Length > 0;

        public bool HasFilters => Filters != null && Filters.Length > 0;

        public DataSourceFilters Clone()
        {
            return new DataSourceFilters
            {
                Departments = (string[])Departments?.Clone(),
                Filters = (string[])Filters?.Clone(),
            };
        }

        public bool ShouldSerializeDepartments() => HasDepartments;

        public bool ShouldSerializeFilters() => HasFilters;
    }
}
