using System.Collections.Generic;

namespace Textures
{
    /// <summary>
    /// A removed drawn item with the key it had in the view and the records of the items that
    /// were removed with it (its attachments).
    /// </summary>
    internal sealed class ObjectRemovalRecord : RemovalRecord
    {
        private readonly object item;
        private readonly string key;
        private readonly List<RemovalRecord> children;

        /// <summary>
        /// children may be null when nothing was removed along with the item.
        /// </summary>
        public ObjectRemovalRecord(object item, string key, List<RemovalRecord> children)
        {
            this.item = item;
            this.key = key;
            this.children = children;
        }

        public override object Object() => this.item;

        public string Key() => this.key;

        public List<RemovalRecord> Children() => this.children;
    }
}
