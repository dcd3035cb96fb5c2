using Daldevel.RemoteDesktopManager.Business;

namespace Daldevel.RemoteDesktopManager.Services
{
    using Daldevel.RemoteDesktopManager.Business;

    /// <summary>
    /// Represents the result of the AWS create connection options. Both members have setters, so
    /// the code that shows the options fills in Canceled and SelectedHost.
    /// </summary>
    public interface IAwsCreateConnectionOptionsResult
    {
        /// <summary>
        /// Gets or sets a value indicating whether this <see cref="IAwsCreateConnectionOptionsResult"/> is canceled.
        /// </summary>
        bool Canceled { get; set; }

        /// <summary>
        /// Gets or sets the selected host.
        /// </summary>
        string SelectedHost { get; set; }
    }
}
