using RemoteDesktopManager.AddOn;

namespace Daldevel.RemoteDesktopManager.Business
{
    /// <summary>
    /// The session type an add-on provides: its name and icons come from the add-on, the sub-type is the add-on's
    /// id, so that entries of several add-ons are told apart.
    /// </summary>
    public class AddOnConnectionTypeDescriptor : ConnectionTypeDescriptor
    {
        public AddOnConnectionTypeDescriptor(ISessionAddOn sessionAddOn)
            : base(sessionAddOn.Name, ConnectionType.AddOn, null)
        {
            this.SessionAddOn = sessionAddOn;
            this.SupportEmbedded = sessionAddOn.SupportEmbedded;
            this.SupportExternal = sessionAddOn.SupportExternal;
            this.SupportConnectionOverrides = true;
            this.SetImages(Daldevel.Drawing.Image.FromIImage(sessionAddOn.SmallImage), Daldevel.Drawing.Image.FromIImage(sessionAddOn.LargeImage));
        }

        public ISessionAddOn SessionAddOn { get; }

        public ISessionAddOn2 SessionAddOn2 => this.SessionAddOn as ISessionAddOn2;

        public override string SubType => this.SessionAddOn.AddOnID.ToString();
    }
}
