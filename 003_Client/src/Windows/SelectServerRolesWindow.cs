/*
 * Modal dialog for picking server roles from a two-level tree. The top level holds the group rows
 * Types, Roles and, when any exist, Custom, and the role rows sit beneath them. Store columns are
 * active flag, name, a third flag that is false for groups and true for roles, and the is-custom
 * flag. LoadServerRoles fills the store and two parallel lists: availableServerFeatureRoles holds
 * every role row added, and selectedServerFeatureRoles holds the checked ones. Toggles and custom
 * additions keep the store and these lists in step, and the two public properties split the
 * checked roles into built-in and custom by reading the is-custom column back from the store.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Client.Helpers;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Properties;
using Gtk;

namespace Client.Windows
{
	public class SelectServerRolesWindow : BaseModalDialog
	{
		private const int MODEL_ACTIVE_COLUMN_ID = 0;
		private const int MODEL_NAME_COLUMN_ID = 1;
		private const int MODEL_IS_CUSTOM_COLUMN_ID = 3;
		
		[Builder.Object] private readonly Button butAddCustomRoles;
		[Builder.Object] private readonly Entry txtCustomRole;
		[Builder.Object] private readonly TreeView tvServerRoles;
		[Builder.Object] private readonly TreeStore storeServerRoles;

		
		/// <summary>
		/// Parent row of the Custom group. It is only valid while hasCustom is true.
		/// </summary>
		private TreeIter customIter;
		private bool hasCustom;
		private readonly List<string> selectedServerFeatureRoles = new List<string>();
		private readonly List<string> availableServerFeatureRoles = new List<string>();

		public SelectServerRolesWindow() : this(BuilderHelper.CreateBuilder("Windows.SelectServerRolesWindow")) { }

		private SelectServerRolesWindow(Builder builder) : base(builder.GetObject("MainWidget").Handle)
		{
			builder.Autoconnect(this);

			BuilderHelper.Translate(this);
		}

		/// <summary>
		/// Returns checked roles that are not custom, in the order they were added. IsCustom uses
		/// the first row found with that name, so a custom name equal to a built-in one counts as
		/// built-in.
		/// </summary>
		public string[] ServerFeatureRoles
		{
			get
			{
				var result = new List<string>();

				foreach (var availableServerFeatureRole in this.availableServerFeatureRoles)
				{
					if (!this.IsCustom(availableServerFeatureRole) && this.selectedServerFeatureRoles.Contains(availableServerFeatureRole))
					{
						result.Add(availableServerFeatureRole);
					}
				}

				return result.ToArray();
			}
		}

		public string[] CustomServerFeatureRoles
		{
			get
			{
				var result = new List<string>();

				foreach (var availableServerFeatureRole in this.availableServerFeatureRoles)
				{
					if (this.IsCustom(availableServerFeatureRole) && this.selectedServerFeatureRoles.Contains(availableServerFeatureRole))
					{
						result.Add(availableServerFeatureRole);
					}
				}

				return result.ToArray();
			}
		}
		
		/// <summary>
		/// Clears the selection and the store, then rebuilds the groups. A built-in role starts
		/// checked when its enum name is in roles.
		/// </summary>
		public void LoadServerRoles(List<string> roles, List<string> customRoles, Connection[] allConnections, IEnumerable<ServerFeatureRole> excludedRoles = null)
		{
			this.selectedServerFeatureRoles.Clear();
			this.storeServerRoles.Clear();
			
			if (excludedRoles == null)
			{
				excludedRoles = new ServerFeatureRole[0];
			}

			var serverFeatureRoles = ((ServerFeatureRole[])Enum.GetValues(typeof(ServerFeatureRole))).Except(excludedRoles);
			var iterRole = this.AddNode(UIResources.lblTypes);
			var iterService = this.AddNode(UIResources.lblRoles);

			foreach (var role in serverFeatureRoles)
			{
				// Enum values 1 through 4 go under the Types group and every other non-excluded
				// value goes under Roles.
				if ((int)role >= 1 && (int)role <= 4)
				{
					this.AddToList(role.ToString(), roles?.Contains(role.ToString()) ?? false, false, in iterRole);
				}
				else
				{
					this.AddToList(role.ToString(), roles?.Contains(role.ToString()) ?? false, false, in iterService);
				}
			}

			// Add unknown/unsupported custom roles
			var customServiceFeatureRoleRepo = allConnections
				.SelectMany(c => c.MetaInformation.CustomServerFeatureRoles ?? new string[]{})
				.Distinct()
				.Union(customRoles?.ToArray() ?? new string[]{})
				.ToList();

			if (customServiceFeatureRoleRepo.Count > 0)
			{
				this.customIter = this.AddNode(UIResources.lblCustom);

				foreach (var role in customServiceFeatureRoleRepo)
				{
					this.AddToList(role, customRoles?.Contains(role) ?? false, true, in customIter);
				}

				this.hasCustom = true;
			}

			this.tvServerRoles.ExpandAll();
		}
		
		private TreeIter AddNode(string title)
		{
			// Group rows are not active, and their third and custom flags are false.
			return this.storeServerRoles.AppendValues(new object[] { false, title, false, false });
		}

		/// <summary>
		/// Every added role is recorded as available, and as selected when it starts checked, so
		/// the lists match the store.
		/// </summary>
		private void AddToList(string serverRole, bool isActive, bool isCustom, in TreeIter iter)
		{
			if (isActive)
			{
				this.selectedServerFeatureRoles.Add(serverRole);
			}
			
			this.availableServerFeatureRoles.Add(serverRole);
			this.storeServerRoles.AppendValues(iter, new object[] { isActive, serverRole, true, isCustom });
		}

		private void SelectRole(string serverRole)
		{
			if (serverRole == null)
			{
				return;
			}

			// Walks each group's children and selects and scrolls to the first row named
			// serverRole in a group. The break ends only the inner loop.
			if (this.storeServerRoles.GetIterFirst(out var iter1))
			{
				do
				{
					if (this.storeServerRoles.IterChildren(out var iter2, iter1))
					{
						do
						{
							if ((string) this.storeServerRoles.GetValue(iter2, SelectServerRolesWindow.MODEL_NAME_COLUMN_ID) == serverRole)
							{
								this.tvServerRoles.Selection.SelectIter(iter2);
								this.tvServerRoles.ScrollToCell(this.storeServerRoles.GetPath(iter2), null, true, 0.0f, 0.0f);
								break;
							}
						} while (this.storeServerRoles.IterNext(ref iter2));
					}
				} while (this.storeServerRoles.IterNext(ref iter1));
			}
		}

		/// <summary>
		/// The toggle's path string, for example "1:2", is mapped to a role name before the state
		/// is flipped.
		/// </summary>
		private void OnToggleActive(object sender, ToggledArgs args)
		{
			this.ModifyServerRoles(this.GetServerRoleFromTreeView(args.Path));
		}
		
		/// <summary>
		/// Flips the active column of the matching row in each group where the name appears, then
		/// toggles the name's membership in selectedServerFeatureRoles so the list follows the
		/// checkbox.
		/// </summary>
		private void ModifyServerRoles(string serverRole)
		{
			if (this.storeServerRoles.GetIterFirst(out var iter1))
			{
				do
				{
					if (this.storeServerRoles.IterChildren(out var iter2, iter1))
					{
						do
						{
							if ((string)this.storeServerRoles.GetValue(iter2, 1) == serverRole)
							{
								var current = (bool)this.storeServerRoles.GetValue(iter2, 0);
								this.storeServerRoles.SetValue(iter2, 0, !current);
								break;
							}
							
						} while (this.storeServerRoles.IterNext(ref iter2));
					}
						
				} while (this.storeServerRoles.IterNext(ref iter1));
			}

			if (this.selectedServerFeatureRoles.Contains(serverRole))
			{
				this.selectedServerFeatureRoles.Remove(serverRole);
			}
			else
			{
				this.selectedServerFeatureRoles.Add(serverRole);
			}
		}

		/// <summary>
		/// Compares each child row's path string with the toggled path. Group rows are never
		/// scanned, so their paths give null.
		/// </summary>
		private string GetServerRoleFromTreeView(string path)
		{
			if (this.storeServerRoles.GetIterFirst(out var iter1))
			{
				do
				{
					if (this.storeServerRoles.IterChildren(out var iter2, iter1))
					{
						do
						{
							if (this.storeServerRoles.GetPath(iter2).ToString() == path)
							{
								return(string)this.storeServerRoles.GetValue(iter2, 1);
							}
						} while (this.storeServerRoles.IterNext(ref iter2));
					}
				} while (this.storeServerRoles.IterNext(ref iter1));
			}

			return null;
		}

		private bool IsCustom(string serverRole)
		{
			if (this.storeServerRoles.GetIterFirst(out var iter1))
			{
				do
				{
					if (this.storeServerRoles.IterChildren(out var iter2, iter1))
					{
						do
						{
							if ((string)this.storeServerRoles.GetValue(iter2, 1) == serverRole)
							{
								return (bool)this.storeServerRoles.GetValue(iter2, SelectServerRolesWindow.MODEL_IS_CUSTOM_COLUMN_ID);
							}
						} while (this.storeServerRoles.IterNext(ref iter2));
					}
				} while (this.storeServerRoles.IterNext(ref iter1));
			}

			return false;
		}

		#region Custom roles

		private void OnAddCustomRoles(object sender, EventArgs args)
		{
			
			// Names already present as built-in or custom roles are rejected with a message. The
			// Custom group is created on first use if loading made none.
			if (string.IsNullOrEmpty(this.txtCustomRole.Text))
			{
				return;
			}

			if (this.availableServerFeatureRoles.Contains(this.txtCustomRole.Text))
			{
				UIManager.ShowMessage(MsgResources.ThisCustomRoleAlreadyExists);
				return; 
			}

			if (!this.hasCustom)
			{
				this.customIter = this.AddNode(UIResources.lblCustom);
				this.hasCustom = true;
			}

			// A newly added custom role starts checked, is revealed and selected, and then the
			// entry is cleared and the add button state is refreshed.
			this.AddToList(this.txtCustomRole.Text, true, true, in this.customIter);
			this.tvServerRoles.ExpandAll();
			this.SelectRole(this.txtCustomRole.Text);
			this.txtCustomRole.Text = string.Empty;
			this.SetControlStates();
		}

		private void OnCustomRoleTextChanged(object sender, EventArgs args)
		{
			this.SetControlStates();
		}

		private void SetControlStates()
		{
			// The add button is enabled only while the custom-role entry has text.
			this.butAddCustomRoles.Sensitive = !string.IsNullOrEmpty(this.txtCustomRole.Text);
		}

		#endregion

		private void OnOk(object sender, EventArgs args)
		{
			this.Respond(Gtk.ResponseType.Ok);
		}
	}
}
