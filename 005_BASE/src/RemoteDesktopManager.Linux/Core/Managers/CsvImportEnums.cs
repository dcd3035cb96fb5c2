namespace Daldevel.RemoteDesktopManager.Managers
{
    /// <summary>What a CSV import makes of each line.</summary>
    public enum GenericCsvImportMode
    {
        ConnectionType,
        Template,
        DataEntry,
        SingleConnection
    }

    /// <summary>The entry property a CSV column fills.</summary>
    public enum ImportProperty
    {
        Name,
        Group,
        Host,
        Port,
        Url,
        Username,
        Password,
        Domain,
        Description,
        Keywords,
        ConnectionType,
        ConnectionVendorType,
        DataEntryCustomResolver,
        CustomField1,
        CustomField2,
        CustomField3,
        CustomField4,
        CustomField5
    }
}
