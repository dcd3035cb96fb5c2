// Stands in for the prompt items of Rebex SSH keyboard-interactive authentication (Rebex.Net), which NuGet serves
// only with a paid licence: the questions the server asks and the answers given back.
using System.Collections.ObjectModel;

namespace Rebex.Net
{
    public class SshAuthenticationRequestItem
    {
        public SshAuthenticationRequestItem(string prompt, bool isSecret)
        {
            this.Prompt = prompt ?? string.Empty;
            this.IsSecret = isSecret;
        }

        public string Prompt { get; }

        public bool IsSecret { get; }

        public string Response { get; set; }
    }

    public class SshAuthenticationRequestItemCollection : Collection<SshAuthenticationRequestItem>
    {
    }
}
