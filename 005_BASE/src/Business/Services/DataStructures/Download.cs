// Namespace named by the document type service (a using of the first commit); it holds no type in this edition.
namespace Daldevel.RemoteDesktopManager.DataStructures.Transmission.Download
{
}
