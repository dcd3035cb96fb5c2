using System;
using Daldevel.RemoteDesktopManager;
using Daldevel.RemoteDesktopManager.Business;
using Daldevel.RemoteDesktopManager.Business.DataSources;
using Daldevel.RemoteDesktopManager.Managers;
using RemoteDesktopManager.Tests.Program;
using Xunit;

namespace RemoteDesktopManager.Tests.Managers
{
    [Collection("Program")]
    public class SharedTemplateTests
    {
        public SharedTemplateTests(ProgramState program)
        {
        }

        [Fact]
        public void LoadingEntriesListsSharedTemplatesWithoutSavingThemAgain()
        {
            var dataSource = (DatabaseConnectionDataSource)ConnectionManager.DataSource;
            var template = new Connection { ConnectionType = ConnectionType.Putty, Name = "tpl-" + Guid.NewGuid(), TemplateName = "T", SharedTemplate = true };
            // Saved straight into the database, so the template is seen only when entries load.
            Assert.True(dataSource.SaveConnection(template));

            // Cleared so the refresh loads the entries from the database anew.
            ConnectionManager.ClearLoadedDataSource();
            ConnectionManager.RefreshConnections();

            Assert.Contains(TemplateManager.SharedTemplates, t => t.ID == template.ID);
            // No history row for the template shows that loading did not save it again.
            Assert.Equal(0L, dataSource.ExecuteScalar<long>("SELECT COUNT(*) FROM ConnectionHistory WHERE ConnectionID = '" + template.ID + "'"));
            // Removed so later tests do not list this template.
            dataSource.DeleteConnection(template);
        }
    }
}
