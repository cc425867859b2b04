/*
 * Holds the external node elements that belong to one object definition and exposes them through
 * the IExternalNodes interfaces. Lookup by name scans the list without regard to case. Creating
 * and detaching nodes go through the owning definition's CreateNode and DetachNode, and this
 * class's own code never calls Add or Remove on the list.
 */
using System.Collections;
using System.Collections.Generic;
using GalteZa;
using GalteZa.Extensions;

namespace App.Collections
{
    class ExternalNodeCollection : List<ModelElements.ExternalNodeElement>, IExternalNodes
    {
        /// <summary>
        /// The definition that creates and detaches nodes; every mutating member goes through it.
        /// </summary>
        private readonly Storage.ObjectDefinition owner;

        public ExternalNodeCollection(Storage.ObjectDefinition definition) :
            base(2)
        {
            owner = definition;
        }

        public IExternalNode this[string name]
        {
            get
            {
                // Null and blank names throw different exception types. Otherwise the first
                // element whose InstanceName matches under IsSameIgnoreCaseAlt is returned, or
                // null when none matches.
                if (name == null)
                {
                    throw new System.ArgumentNullException("name");
                }
                if (string.IsNullOrWhiteSpace(name))
                {
                    throw new System.ArgumentException("name");
                }
                foreach (ModelElements.ExternalNodeElement externalNode in this)
                {
                    if (ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(externalNode.InstanceName, name))
                    {
                        return externalNode;
                    }
                }
                return null;
            }
        }

        IExternalNode IDorvetecCollection<IExternalNode>.this[int index]
        {
            get
            {
                return base[index];
            }
        }

        public IExternalNode Create(string name)
        {
            // A null name skips both checks and leaves the new node's InstanceName null. A blank
            // non-null name, or one already in use, throws before CreateNode runs, so a rejected
            // call creates nothing.
            if (string.IsNullOrWhiteSpace(name) && name != null)
            {
                throw new System.ArgumentException("name");
            }
            if (name != null && this[name] != null)
            {
                throw new System.ArgumentException("name");
            }
            ModelElements.ExternalNodeElement created = owner.CreateNode();
            created.InstanceName = name;
            return created;
        }

        public IExternalNode Create()
        {
            return owner.CreateNode();
        }

        bool IMutableDorvetecCollection<IExternalNode>.Remove(IExternalNode item)
        {
            if (item == null)
            {
                throw new System.ArgumentNullException("item");
            }
            // Membership is read before DetachNode, so the result reports whether the item was
            // present beforehand. An item of another IExternalNode type becomes null through the
            // as-casts.
            bool contained = Contains(item as ModelElements.ExternalNodeElement);
            owner.DetachNode(item as ModelElements.ExternalNodeElement, true);
            return contained;
        }

        IEnumerator<IExternalNode> IEnumerable<IExternalNode>.GetEnumerator()
        {
            return (IEnumerator<IExternalNode>)GetEnumerator();
        }

        void IMutableDorvetecCollection<IExternalNode>.RemoveRange(int index, int count)
        {
            // GetRange returns a copy of the slice, so detaching nodes inside the loop does not
            // disturb the enumeration. An invalid index or count throws before any node is
            // detached.
            foreach (ModelElements.ExternalNodeElement externalNode in GetRange(index, count))
            {
                owner.DetachNode(externalNode, true);
            }
        }
    }
}
