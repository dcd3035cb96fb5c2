namespace Client.Views.Embedded
{
    public partial class EmbeddedDashboardView
    {
        // The dashboard shows the details of a folder.
        public bool IsGroupViewActive => this.activeDashboard != null && ReferenceEquals(this.activeDashboard, this.groupView);
    }
}
