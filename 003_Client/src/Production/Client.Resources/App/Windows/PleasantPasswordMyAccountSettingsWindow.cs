namespace Client.Windows
{
    /// <summary>The Pleasant Password Server account window opened from the menu: the user's own settings, no entry.</summary>
    public class PleasantPasswordMyAccountSettingsWindow : PleasantPasswordServerMyAccountSettingsWindow
    {
        public PleasantPasswordMyAccountSettingsWindow() : base(null)
        {
        }
    }
}
