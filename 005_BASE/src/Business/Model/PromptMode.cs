namespace Daldevel.RemoteDesktopManager
{
    /// <summary>When a variable replacement may ask the user for values it lacks.</summary>
    public enum PromptMode
    {
        /// <summary>Asks only for what the entry says to ask for.</summary>
        Auto = 0,
        /// <summary>Never asks; missing values stay empty.</summary>
        Never = 1,
    }
}
