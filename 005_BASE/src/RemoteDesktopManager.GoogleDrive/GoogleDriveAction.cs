/*
 * Holds one Google Drive operation: its id and type, fixed at construction; an optional
 * cancellation source; and a result that is filled in later through SetResult.
 */
using RemoteDesktopManager.GoogleDrive;
using System.Threading;

namespace RemoteDesktopManager.GoogleDrive
{
    public class GoogleDriveAction
    {
        public readonly GoogleDriveActionType GoogleDriveActiontype;
        public readonly string ActionID;
        public CancellationTokenSource CancellationTokenSource { get; set; }
        
        public GoogleDriveResult Result { get; private set; }

        public GoogleDriveAction(string actionID, GoogleDriveActionType actionType)
        {
            GoogleDriveActiontype = actionType;
            ActionID = actionID;
        }

        public void SetResult(GoogleDriveResult result)
        {
            Result = result;
        }

    }
}
