/*
 * Represents one selectable item type as a tile in a GTK flow box, built from a builder layout.
 * Each category constructor stores its one category object and sets the matching ItemType, leaving
 * every other category property null. The ItemTypeEnum-only constructor sets no category at all.
 * Every constructor chains through the private parameterless one, which creates the builder, wires
 * the image and labels, and clears the tag. Name reads and writes the name label, and Id mirrors
 * it. Setting IsDeprecated rewrites the tag label shown on the tile.
 */
using System;

using Client.Helpers;

using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;

using Gdk;

using Gtk;

namespace Client.Views.Controls
{
    public class ConnectionTypeEntry : FlowBoxChild
    {
        [Builder.Object]
        private readonly Image imgConnectionType;

        [Builder.Object]
        private readonly Label lblName;

        [Builder.Object]
        private readonly Label lblTag;

        private bool isDeprecated;

        public ConnectionTypeEntry(ConnectionCategory connectionCategory) : this()
        {
            this.ConnectionCategory = connectionCategory;
            this.ItemType = ItemTypeEnum.Connection;
        }

        public ConnectionTypeEntry(CredentialCategory credentialCategory) : this()
        {
            this.CredentialCategory = credentialCategory;
            this.ItemType = ItemTypeEnum.Credential;
        }

        public ConnectionTypeEntry(DataEntryCategory dataEntryCategory) : this()
        {
            this.DataEntryCategory = dataEntryCategory;
            this.ItemType = ItemTypeEnum.DataEntry;
        }

        public ConnectionTypeEntry(DocumentTypeCategory documentCategory) : this()
        {
            this.DocumentTypeCategory = documentCategory;
            this.ItemType = ItemTypeEnum.Document;
        }

        public ConnectionTypeEntry(GroupCategory groupCategory) : this()
        {
            this.GroupCategory = groupCategory;
            this.ItemType = ItemTypeEnum.Group;
        }

        public ConnectionTypeEntry(MacroScriptToolCategory macroScriptToolCategory) : this()
        {
            this.MacroScriptToolCategory = macroScriptToolCategory;
            this.ItemType = ItemTypeEnum.MacroScriptTool;
        }

        public ConnectionTypeEntry(VPNTypeCategory vpnCategory) : this()
        {
            this.VPNCategory = vpnCategory;
            this.ItemType = ItemTypeEnum.VPN;
        }

        /// <summary>
        /// Used when an entry stands for an item type without a category object; all category
        /// properties then stay null.
        /// </summary>
        public ConnectionTypeEntry(ItemTypeEnum itemType) : this()
        {
            this.ItemType = itemType;
        }

        private ConnectionTypeEntry() : this(BuilderHelper.CreateBuilder("Views.Controls.ConnectionTypeEntry"))
        {
        }

        /// <summary>
        /// Wraps the handle of the builder's "MainView" object rather than creating a new widget,
        /// so the layout must define an object with that id. Autoconnect fills the Builder.Object
        /// fields, so the Tag setter below only works after it has run.
        /// </summary>
        private ConnectionTypeEntry(Builder builder) : base(builder.GetObject("MainView").Handle)
        {
            builder.Autoconnect(this);

            // Starts with an empty, hidden tag label, so no deprecation marker shows unless
            // IsDeprecated is later set to true.
            this.Tag = String.Empty;
        }

        public Pixbuf? Image { set => this.imgConnectionType.Pixbuf = value; }

        public Connection? Connection { get; set; }

        public ConnectionCategory? ConnectionCategory { get; }

        public CredentialCategory? CredentialCategory { get; }

        public DataEntryCategory? DataEntryCategory { get; }

        public string? DefaultTemplateId { get; set; }

        public DocumentTypeCategory? DocumentTypeCategory { get; }

        public GroupCategory? GroupCategory { get; }

        /// <summary>
        /// Id is the displayed name, so renaming the entry also changes its Id.
        /// </summary>
        public string Id => this.Name;

        public bool IsAddOn { get; set; }

        public bool IsDeprecated
        {
            get => this.isDeprecated;
            set
            {
                this.isDeprecated = value;
                // True gives the tag "[", then the localized deprecated text, then "]", and shows
                // it. False passes null, which the Tag setter turns into an empty, hidden label.
                this.Tag = value ? $"[{UIResources.lblDeprecated}]" : null;
            }
        }

        public bool IsExcludedFromFree { get; set; }

        public bool IsGeneral { get; set; }

        public bool IsMisc { get; set; }

        public bool IsSubTemplate { get; set; }

        public ItemTypeEnum ItemType { get; }

        public string[]? Keywords { get; set; }

        public MacroScriptToolCategory? MacroScriptToolCategory { get; }

        public string? Name
        {
            get => this.lblName.Text;
            set => this.lblName.Text = value;
        }

        /// <summary>
        /// Write-only: the tag text is kept only in the label.
        /// </summary>
        public string? Tag
        {
            set
            {
                this.lblTag.Text = value ?? String.Empty;
                // The label is visible exactly when it holds non-empty text.
                this.lblTag.Visible = this.lblTag.Text != String.Empty;
            }
        }

        public ConnectionSubTemplateDescriptor? SubTemplateDescriptor { get; set; }

        public string? SubTemplateId { get; set; }

        public string? Suffix { get; set; }

        public VPNTypeCategory? VPNCategory { get; }
    }
}
