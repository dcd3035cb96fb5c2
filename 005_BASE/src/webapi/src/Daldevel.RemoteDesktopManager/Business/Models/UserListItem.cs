using System;

namespace Daldevel.RemoteDesktopManager.Business.Models
{
    /// <summary>A user as the security windows list it: name, full name and e-mail addresses.</summary>
    public class UserListItem
    {
        public string Email { get; set; }

        public string FullName { get; set; }

        /// <summary>The address whose Gravatar picture stands for the user.</summary>
        public string GravatarEmail { get; set; }

        public Guid ID { get; set; }

        public string Name { get; set; }

        public override string ToString()
        {
            return this.Name ?? string.Empty;
        }
    }
}
