namespace Client.Views.Controls
{
    // What a connection tree shows.
    public enum ConnectionViewMode
    {
        Online,
        Favorites,
        PrivateVault,
        ConnectionWithCredentialsAndCredentialDataEntries,

        // Names some views use for the same modes.
        Favorite = Favorites,
        Private = PrivateVault
    }
}
