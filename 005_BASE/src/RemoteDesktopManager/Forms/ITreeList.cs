namespace Client
{
    // The tree control that shows a vault's folders and entries.
    public interface ITreeList
    {
    }
}
