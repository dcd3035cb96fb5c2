// Stands in for the privileged access (PAM) data objects of the Remote Desktop Manager Server's API: check-outs of
// privileged accounts, the brokering tree, and the next action the server expects on an entry.
using System;
using Daldevel.Server.Managers.Pam.Enums;

namespace Daldevel.Server.Pam.Dto
{
    /// <summary>A request to use a privileged account for a while, and where it stands.</summary>
    public class PamCheckout : ApiWrapper.ApiModel
    {
        public string CredentialName { get; set; }

        public Guid ID { get; set; }

        public CheckoutStatus Status { get; set; }

        public string UserName { get; set; }
    }
}

namespace Daldevel.Server.ApiWrapper.Models.Pam.Dto
{
    /// <summary>A node of the tree of privileged accounts a user can use through the server.</summary>
    public class BrokeringTreeItem : ApiModel
    {
    }

    public class PamCredentialForBrokering : ApiModel
    {
    }
}

namespace Daldevel.Server.EntryNextAction
{
    /// <summary>What the server expects before an entry's privileged account can be used (approval, check-out...).</summary>
    public class EntryNextAction : ApiWrapper.ApiModel
    {
    }
}
