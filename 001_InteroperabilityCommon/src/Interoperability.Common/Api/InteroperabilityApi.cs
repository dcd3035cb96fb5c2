namespace Daldevel.Hub.Interoperability.Api
{
    /// <summary>
    /// Hub Connection Interoperability API provides Rest endpoints.
    /// </summary>
    public class InteroperabilityApi
    {
        /// <summary>
        /// Every group is built on the same RestClient, so anything configured on that client
        /// applies to all of them. The properties have public setters, so one group can be replaced
        /// without touching the others.
        /// </summary>
        public InteroperabilityApi(RestClient restClient)
        {
            Entry = new EntryApi(restClient);
            Tokens = new TokensApi(restClient);
            Folder = new FolderApi(restClient);
            Repository = new RepositoryApi(restClient);
            Repositories = new RepositoriesApi(restClient);
            HandbookPage = new HandbookPageApi(restClient);
            Element = new ElementApi(restClient);
            PasswordTemplate = new PasswordTemplateApi(restClient);
            UserAccount = new UserAccountApi(restClient);
            Roles = new RolesApi(restClient);
            DataSource = new DataSourceApi(restClient);
            SecurityRight = new SecurityRightApi(restClient);
            Attachment = new AttachmentApi(restClient);
            HandbookFile = new HandbookFileApi(restClient);
            Migration = new MigrationApi(restClient);
        }

        /// <summary>
        /// Entry managed data endpoints : read, edit and delete entries, download documents and resolve credentials.
        /// </summary>
        public EntryApi Entry { get; set; }

        public TokensApi Tokens { get; set; }


        /// <summary>
        /// Folder managed elements data endpoints : read folders, list child elements and create new entries.
        /// </summary>
        public FolderApi Folder { get; set; }


        /// <summary>
        /// Repositories and Repository are separate groups, each with its own instance over the
        /// shared client.
        /// </summary>
        public RepositoriesApi Repositories { get; set; }

        public RepositoryApi Repository { get; set; }


        /// <summary>
        /// Handbook page management endpoints : read, edit handbooks pages.
        /// </summary>
        public HandbookPageApi HandbookPage { get; set; }

        /// <summary>
        /// Element management endpoints : read and update element security.
        /// </summary>
        public ElementApi Element { get; set; }


        public PasswordTemplateApi PasswordTemplate { get; set; }

        public UserAccountApi UserAccount { get; set; }

        public RolesApi Roles { get; set; }

        /// <summary>
        ///Data Source management endpoints : get data source infomation and get data source security.         
        /// </summary>
        public DataSourceApi DataSource { get; set; }

        public SecurityRightApi SecurityRight { get; set; }

        /// <summary>
        ///Element Entry Attachment management endpoints : get attachment details, list attachment summaries and get attachment content.         
        /// </summary>
        public AttachmentApi Attachment { get; set; }

        /// <summary>
        ///Handbook file management endpoints : download a file and list the files of a handbook.         
        /// </summary>
        public HandbookFileApi HandbookFile { get; set; }

        /// <summary>
        ///Migration management endpoints : manage migration state and migrate HubConnection subdomain.         
        /// </summary>
        public MigrationApi Migration { get; set; }

    }
}
