namespace Client.Objects
{
    // The size of the main window and the position of its divider, kept between runs.
    public class LayoutInfo
    {
        public int SplitViewDividerX { get; set; }

        public int WindowHeight { get; set; }

        public int WindowWidth { get; set; }
    }
}
