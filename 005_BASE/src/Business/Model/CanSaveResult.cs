namespace Daldevel.RemoteDesktopManager.Business
{
    // Whether the user may add, edit or delete an entry, and why not.
    public class CanSaveResult
    {
        public enum ValidationError
        {
            None = 0,
            ReadOnly = 1,
            SecurityRole = 2,
            SecurityRoleRight = 3,
        }

        public CanSaveResult(SaveMode saveMode)
            : this(saveMode, ValidationError.None)
        {
        }

        public CanSaveResult(SaveMode saveMode, ValidationError error)
        {
            this.SaveMode = saveMode;
            this.Error = error;
        }

        public SaveMode SaveMode { get; }

        public ValidationError Error { get; }

        public bool Result => this.Error == ValidationError.None;

        // The refusal comes from the rights on the destination folder.
        public bool IsDeniedInGroup { get; set; }
    }
}
