using Daldevel.Protocols;

namespace Client.Interfaces
{
    // An embedded view that shows a terminal session (terminal scripts type in it).
    public interface IDaldevelTerminalView
    {
        SshTerminal Terminal { get; }
    }
}
