using System;

namespace Daldevel.RemoteDesktopManager.Business.Entities
{
    public partial class AccessRequestEntity
    {
        /// <summary>When the request was answered (approved or denied), in UTC; null while pending.</summary>
        public DateTime? AuthorizationDate { get; set; }

        /// <summary>True while the request grants access: approved and its authorization not expired.</summary>
        public bool IsActive()
        {
            // Being accepted is not enough. With no expiration date the request is never active.
            // The date is turned into UTC so it compares correctly with UtcNow.
            return this.Status == AccessRequestStatus.Accepted
                && this.AuthorizationExpirationDate.HasValue
                && DateTime.UtcNow < this.AuthorizationExpirationDate.Value.ToUniversalTime();
        }
    }
}
