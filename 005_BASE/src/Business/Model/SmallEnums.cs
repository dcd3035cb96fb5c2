namespace Daldevel.RemoteDesktopManager
{
    // Number of digits of a one-time password; the value is the digit count.
    public enum OTPCodeSize
    {
        Six = 6,
        Seven = 7,
        Eight = 8,
    }

    public enum OTPHashAlgorithm
    {
        SHA1 = 0,
        SHA256 = 1,
        SHA512 = 2,
    }

    // Private attachment kinds; the name (empty for None) is the sub type sent to the server.
    public enum PrivateAttachmentType
    {
        None = 0,
        Document = 1,
        History = 2,
    }

    // Which family of types the add-entry window offers.
    public enum AddConnectionType
    {
        Entry = 0,
        Connection = 1,
        Group = 2,
        Credential = 3,
        Data = 4,
        Document = 5,
    }
}
