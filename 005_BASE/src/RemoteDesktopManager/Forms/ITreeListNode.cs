namespace Client
{
    /// <summary>A node (entry or folder row) of a tree of entries, as the core passes it back to the tree.</summary>
    public interface ITreeListNode
    {
    }
}
