using System;

namespace ServicePack
{
    /// <summary>
    /// The OAuth client registrations of the cloud services the program signs in to. They are not part of the source:
    /// they are read from the environment (RDM_GOOGLE_DRIVE_CLIENT_ID, RDM_GOOGLE_DRIVE_CLIENT_SECRET) and are empty
    /// when not set, in which case signing in to the service fails.
    /// </summary>
    public static class KeyManager
    {
        public static string GoogleDriveClientId => Read("RDM_GOOGLE_DRIVE_CLIENT_ID");

        public static string GoogleDriveSecretKey => Read("RDM_GOOGLE_DRIVE_CLIENT_SECRET");

        private static string Read(string name)
        {
            return Environment.GetEnvironmentVariable(name) ?? string.Empty;
        }
    }
}
