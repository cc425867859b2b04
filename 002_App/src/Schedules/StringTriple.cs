/*
 * Bundles a key, a title and a tag as one immutable value. The fields are set only by the
 * constructor, and a default instance has all three null.
 */
namespace Schedules
{
    internal struct StringTriple
    {
        public readonly string Key;
        public readonly string Title;
        public readonly string Tag;
        public StringTriple(string key, string title, string tag)
        {
            this.Key = key;
            this.Title = title;
            this.Tag = tag;
        }
    }
}
