using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Forms
{
    /// <summary>A window of the program (main window, undocked session window, tab page) as the core sees it.</summary>
    public interface IForm
    {
        IForm ActiveMdiChild { get; }

        bool IsMinimised { get; }

        IEnumerable<IForm> MdiChildren { get; }
    }
}
