using System.Collections.Generic;
using System.Linq;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Kernel;

namespace Daldevel.RemoteDesktopManager.Managers
{
	public static class MultiVaultAdvancedSearchManager
	{
		/// <summary>
		/// AdvancedSearch descriptors list.
		/// </summary>
		static readonly List<MultiVaultSearchDescriptor> descriptors = new List<MultiVaultSearchDescriptor>();

		static MultiVaultAdvancedSearchManager()
		{
			descriptors.Add(new SearchMultiVaultNameDescriptor());
			descriptors.Add(new SearchMultiVaultConnectionTypeDescriptor());
			descriptors.Add(new SearchMultiVaultCreationDateDescriptor());
			descriptors.Add(new SearchMultiVaultLastUpdateDateDescriptor());
			descriptors.Add(new SearchMultiVaultGroupDescriptor());
		}

		/// <summary>
		/// Descriptors array.
		/// </summary>
		public static MultiVaultSearchDescriptor[] Descriptors => descriptors.ToArray();

		/// <summary>
		/// Create the MultiVaultSearchParameters for Filter Search TextBox.
		/// </summary>
		public static MultiVaultSearchItemParameters CreateFilterSearchParameters(string searchTerm)
		{
			var parameters = new MultiVaultSearchItemParameters
			{
				Data = new[]
				{
					new MultiVaultSearchItemData
					{
						SearchItemType = SearchItemType.FilterSearchHistoric,
						Value = searchTerm
					}
				}
			};

			return parameters;
		}

		/// <summary>
		/// Get all ConnectionType of loaded vaults
		/// </summary>
		public static ConnectionType[] GetConnectionTypes()
		{
			return DataSourceService.DataSource.GetConnectionTypes(RepositoryManager.Repositories.Select(x => x.ID).ToArray());
		}

		/// <summary>
		/// Get a Desciptor from the SerachItemType
		/// </summary>
		public static MultiVaultSearchDescriptor GetDescriptor(SearchItemType searchItemType)
		{
			foreach (var descriptor in descriptors)
			{
				if (descriptor.SearchItemType == searchItemType)
				{
					return descriptor;
				}
			}

			return null;
		}

		/// <summary>
		/// Search through connections of all loaded vaults with given filters.
		/// </summary>
		/// <param name="parameters">MultiVaultSearchParameters</param>
		public static Connection[] Search(MultiVaultSearchItemParameters parameters)
		{
			return DataSourceService.DataSource.GetConnectionsWithMultiVaultFilter(RepositoryManager.Repositories.Select(x => x.ID).ToArray(), parameters);
		}
	}
}
