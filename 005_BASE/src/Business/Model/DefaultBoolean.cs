namespace Daldevel.RemoteDesktopManager
{
    // A yes/no setting that may also defer to its default (global option, parent or data source).
    public enum DefaultBoolean
    {
        Default = 0,
        True = 1,
        False = 2,

        DEFAULT = Default,
        Inherited = Default,
        Auto = Default,
        TRUE = True,
        On = True,
        FALSE = False,
        Off = False,
        No = False,
    }
}
