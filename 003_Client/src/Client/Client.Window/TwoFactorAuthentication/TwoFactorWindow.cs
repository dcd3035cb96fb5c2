/*
 * Base for factor setup dialogs, holding a CanConfigureLater flag that is set at construction and
 * that subclasses may change afterwards.
 */
using System;

namespace Client.Windows.TwoFactorAuthentication
{
    public abstract class TwoFactorWindow : BaseModalDialog
    {
        public bool CanConfigureLater { get; set; }

        protected TwoFactorWindow(bool canConfigureLater, IntPtr handle) : base(handle)
        {
            CanConfigureLater = canConfigureLater;
        }
    }
}
