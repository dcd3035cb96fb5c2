using System.Collections.Generic;

namespace Daldevel.RemoteDesktopManager.Forms
{
    // A form of the program: the main window, or a page that holds an opened session.
    public interface IForm
    {
        IForm ActiveMdiChild { get; }

        bool IsMinimised { get; }

        IEnumerable<IForm> MdiChildren { get; }
    }
}
