/*
 * Extends IForm with a hosted IEmbeddedView and its close, connection, start-time and title state.
 */
namespace Client.Interfaces
{
    using System;
    using Daldevel.RemoteDesktopManager.Forms;

    public interface IFormConnectionContainer : IForm
    {
        bool CanClose { get; }

        IEmbeddedView EmbeddedView { get; }

        bool IsConnected { get; }

        DateTime StartTime { get; }

        string Title { get; }
    }
}
