// The namespace Daldevel.RemoteDesktopManager.Data is imported by ten first-commit files of 004 and 005 (data
// sources, services, managers). On Windows it holds the database access layer; on Linux that layer is the data
// sources of Daldevel.RemoteDesktopManager.Business.DataSources, so the namespace holds no type of its own here.
namespace Daldevel.RemoteDesktopManager.Data
{
}
