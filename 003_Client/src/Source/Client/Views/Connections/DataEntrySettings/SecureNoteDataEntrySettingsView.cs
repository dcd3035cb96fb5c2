/*
 * Edits a secure note whose body can be shown either in a plain TextView or in a Markdown editor,
 * both held in one stack. The note type combo picks which editor is shown. Switching types copies
 * the text into the newly shown editor. Whatever the type, the body is read from and saved to
 * SecureNoteRtf. Setting IsViewing reloads the body and replaces it with a row of asterisks when
 * the note is marked protected.
 */
using System;
using Client.Controls;
using Client.Helpers;
using Client.Interfaces;
using Client.Views.Controls;
using Client.Views.TextEditor.Markdown;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Gtk;
using Stack = Gtk.Stack;

namespace Client.Views.Connections.DataEntrySettings
{
	[EditorForTypeDescriptor(typeof(DataEntrySecureNoteConnectionTypeDescriptor))]
	public class SecureNoteDataEntrySettingsView : Grid, ISettingPage
	{
		private const int NOTE_TYPE_VALUE_COLUMN = 1;
		/// <summary>
		/// Mask used in place of a protected note whose stored type is RTF; HideText is the mask
		/// for every other type.
		/// </summary>
		private const string HideRtf = "{\\rtf1\\ansi\\ansicpg1252\\deff0\\deflang4105{\\fonttbl{\\f0\\fnil\\fcharset0 Tahoma;}}\\viewkind4\\uc1\\pard\\f0\\fs17 ********************\\fs17\\par}";
		private const string HideText = "********************";
		private readonly Connection dataEntryConnection;
		private readonly WebView webView;
		private readonly MarkDownEditorView markdownEditor;
		private string plainText;
		private string rtfText;

		#region Glade Widgets

		[Builder.Object]
		private readonly ComboBox cbType;

		[Builder.Object]
		private readonly CheckButton chkIsSensitive;

		[Builder.Object]
		private readonly Stack stackView;

		[Builder.Object]
		private readonly SizeGroup sgMarkDown;

		[Builder.Object]
		private readonly TextView txtNote;
		
		[Builder.Object]
		private readonly Stack stack;

		#endregion

		#region Constructors

		public SecureNoteDataEntrySettingsView(Connection dataEntryConnection) : this(dataEntryConnection, BuilderHelper.CreateBuilder("Views.Connections.DataEntrySettings.SecureNoteDataEntrySettingsView"))
		{
		}

		private SecureNoteDataEntrySettingsView(Connection dataEntryConnection, Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);
			BuilderHelper.Translate(this);

			this.dataEntryConnection = dataEntryConnection;

			markdownEditor = new MarkDownEditorView();
			// The Markdown editor is created in code, so it is added to the stack under the name
			// that OnNoteTypeChanged switches to.
			stack.AddNamed(markdownEditor, "markdown");

			chkIsSensitive.Active = dataEntryConnection.DataEntry.SecureNoteIsProtected;

			EnumHelper.PopulateLocalized(cbType, value => value == dataEntryConnection.DataEntry.SecureNoteType, SecureNoteType.RTF);
			// Field initializers run before this body, so isViewing is still false here and the
			// real note body is always loaded at construction.
			LoadData(SelectedNoteType, dataEntryConnection.DataEntry.SecureNoteIsProtected && isViewing ? GetHideString() : this.dataEntryConnection.DataEntry.SecureNoteRtf);
		}

		#endregion

		private bool isViewing = false;
		public bool IsViewing
		{
			get => isViewing;
			set
			{
				isViewing = value;
				// Each assignment reloads the body, even when the value is unchanged.
				LoadData(SelectedNoteType, dataEntryConnection.DataEntry.SecureNoteIsProtected && isViewing ? GetHideString() : dataEntryConnection.DataEntry.SecureNoteRtf);
			}
		}

		private SecureNoteType SelectedNoteType
		{
			get
			{
				// With no active row the note is treated as Text.
				if (!cbType.GetActiveIter(out TreeIter treeIter))
				{
					return SecureNoteType.Text;
				}

				return (SecureNoteType) cbType.Model.GetValue(treeIter, NOTE_TYPE_VALUE_COLUMN);
			}
		}

		public bool Save()
		{
			dataEntryConnection.DataEntry.SecureNoteType = SelectedNoteType;
			dataEntryConnection.DataEntry.SecureNoteIsProtected = chkIsSensitive.Active;

			// Only the Text and MarkDown types write the body; any other type keeps the stored
			// SecureNoteRtf unchanged.
			switch (SelectedNoteType)
			{
				case SecureNoteType.Text:
					dataEntryConnection.DataEntry.SecureNoteRtf = txtNote.Buffer.Text;
					break;
				case SecureNoteType.MarkDown:
					dataEntryConnection.DataEntry.SecureNoteRtf = markdownEditor.Text;
					break;
			}

			return true;
		}

		private string GetHideString()
		{
			// The mask depends on the stored type, not on the type currently selected in the
			// combo.
			if (dataEntryConnection.DataEntry.SecureNoteType == SecureNoteType.RTF)
			{
				return HideRtf;
			}

			return HideText;
		}

		private void LoadData(SecureNoteType noteType, string data)
		{
			switch (noteType)
			{
				case SecureNoteType.Text:
					txtNote.Buffer.Text = data;
					break;
				case SecureNoteType.MarkDown:
					markdownEditor.Text = data;
					break;
			}
		}

		/// <summary>
		/// The text is copied from the editor being left into the one being shown, so edits survive
		/// a switch. For example, text typed as Text reappears in the Markdown editor after
		/// switching.
		/// </summary>
		private void OnNoteTypeChanged(object sender, EventArgs args)
		{
			switch (SelectedNoteType)
			{
				case SecureNoteType.Text:
					stack.SetVisibleChildFull("text", StackTransitionType.None);
					txtNote.Buffer.Text = markdownEditor.Text;
					break;
				case SecureNoteType.MarkDown:
					stack.SetVisibleChildFull("markdown", StackTransitionType.None);
					markdownEditor.Text = txtNote.Buffer.Text;
					markdownEditor.ShowAllCheckSwitcher();
					break;
			}
		}
	}
}
