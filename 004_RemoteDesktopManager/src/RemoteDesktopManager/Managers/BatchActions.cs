using System;
using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Managers
{
    public enum BatchActionResultStatus
    {
        Succeeded,
        Failed,
        Skipped
    }

    /// <summary>What a batch action gets besides the entry.</summary>
    public class BatchActionParameter
    {
        /// <summary>Save the entry after the change.</summary>
        public bool Save { get; set; } = true;
    }

    /// <summary>The outcome of a batch action on one entry.</summary>
    public class BatchActionResult
    {
        public Guid ConnectionId { get; set; }

        public string Message { get; set; } = string.Empty;

        public BatchActionResultStatus Status { get; set; }
    }

    /// <summary>A change applied to many entries at once (see <see cref="BatchActionManager"/>).</summary>
    public abstract class BaseBatchAction
    {
        public abstract string Name { get; }

        public abstract bool CanExecute(Connection connection, BatchActionParameter parameter);

        public abstract BatchActionResult Execute(Connection connection, BatchActionParameter parameter);

        public override string ToString()
        {
            return Name;
        }
    }

    /// <summary>Makes web browser entries sign in by filling the page's form automatically.</summary>
    public class BatchActionAutomaticWeb : BaseBatchAction
    {
        public override string Name => "Web browser: automatic sign-in";

        public override bool CanExecute(Connection connection, BatchActionParameter parameter)
        {
            return connection != null && connection.ConnectionType == ConnectionType.WebBrowser && SecurityManager.EnableEdit(connection);
        }

        public override BatchActionResult Execute(Connection connection, BatchActionParameter parameter)
        {
            var result = new BatchActionResult { ConnectionId = connection.ID };
            if (connection.Web.AuthenticationMode == WebBrowserAuthenticationMode.AutoFill)
            {
                result.Status = BatchActionResultStatus.Skipped;
                return result;
            }

            connection.Web.AuthenticationMode = WebBrowserAuthenticationMode.AutoFill;
            if (parameter == null || parameter.Save)
            {
                ConnectionManager.SaveConnection(ConnectionManager.DataSource, connection);
            }

            result.Status = BatchActionResultStatus.Succeeded;
            return result;
        }
    }
}
