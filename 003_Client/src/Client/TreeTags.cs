/*
 * Two immutable wrappers that each hold a single integer or string, set once in the constructor
 * and read through Value.
 */
namespace Client
{
    public class IntTag
    {
        public IntTag(int tag)
        {
            this.Value = tag;
        }

        public int Value { get; }
    }

    public class StringTag
    {
        public StringTag(string tag)
        {
            this.Value = tag;
        }

        public string Value { get; }
    }
}
