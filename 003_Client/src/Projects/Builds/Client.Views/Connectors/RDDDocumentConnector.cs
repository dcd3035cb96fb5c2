/*
 * Imports a data source definition from an RDD document entry. Under a progress indicator it
 * writes the document to a file, imports the data sources in it and uses only the first one. If
 * SelectDataSource returns true for that ID, nothing is added. Otherwise the data source is added
 * to the options, selected and saved, and the main window's list is refreshed. Every path returns
 * null, so no session is opened.
 */
using Client;
using Daldevel.RemoteDesktopManager.Business.Connectors.Results;
using Daldevel.RemoteDesktopManager.Managers;
using Daldevel.RemoteDesktopManager.Kernel;
using Daldevel.RemoteDesktopManager.Properties;
using System.IO;

namespace Daldevel.RemoteDesktopManager.Business.Connectors
{
    [ConnectorForConnectionTypeDescriptor(typeof(RDDDocumentTypeDescriptor), false)]
    [ConnectorForConnectionTypeDescriptor(typeof(RDDDocumentTypeDescriptor), true)]
    public class RDDDocumentConnector : BaseConnector
    {
        public override ConnectionResult Connect(Connection connection, OpenConnectionMode openConnectionMode)
        {
            using (new WaitProgressHandler(MsgResources.ImportingDataSources))
            {
                string file = DocumentTypeService.PrepareDocument(connection);

                if (!File.Exists(file))
                {
                    UIService.ShowErrorMessage(string.Format(MsgResources.FileNotFound, file));
                    return null;
                }

                Business.DataSources.BaseConnectionDataSource[]  newList = ImportExportManager.ImportDataSource(file);

                if (newList == null || newList.Length == 0)
                {
                    return null;
                }

                Business.DataSources.BaseConnectionDataSource ds = newList[0];

                if (DataSourceManager.SelectDataSource(ds.ID))
                {
                    return null;
                }
                // Added before the second SelectDataSource call so that the call can find the new
                // ID.
                OptionManager.Options.DataSourceList.Add(ds);
                DataSourceManager.SelectDataSource(ds.ID);
                OptionManager.SaveOptions(false);
                UIService.FrmMain.RefreshDataSources();
            }

            return null;
        }
    }
}
