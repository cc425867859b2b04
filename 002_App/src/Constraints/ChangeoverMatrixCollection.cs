/*
 * Keeps a bindable list of changeover matrices for one ObjectDefinition and keeps that
 * definition's placement records in step with every insert, replace and removal. AddNew reaches
 * AddNewCore, whose base.Add passes through the overridden InsertItem, so new matrices get
 * placements too. Remove, RemoveAt and RemoveRange all end in RemoveItem. Lookup by name compares
 * with StringExtensions.IsSameIgnoreCaseAlt. XML persistence writes only matrices owned by the
 * definition, under one ChangeoverMatrices element.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Xml;
using Buffers;
using ComponentExtensions;
using Localization;
using Recording;
using GalteZa;
using Storage;
using Xml;

namespace Constraints
{
    internal class ChangeoverMatrixCollection : BindingList<ChangeoverMatrix>, IChangeoverMatrices, INamedDorvetecCollection<IChangeoverMatrix>, IDorvetecCollection<IChangeoverMatrix>, IEnumerable<IChangeoverMatrix>, System.Collections.IEnumerable, INamedMutableDorvetecCollection<IChangeoverMatrix>, IMutableDorvetecCollection<IChangeoverMatrix>
    {
        /// <summary>
        /// Every new matrix is built with this definition, and it is told of each placement change.
        /// </summary>
        private readonly ObjectDefinition definition;

        private const string XmlElementName = "ChangeoverMatrices";

        public ChangeoverMatrixCollection(ObjectDefinition definition)
        {
            this.definition = definition;
        }

        /// <summary>
        /// Linear scan that returns the first matrix the predicate accepts. It returns null when
        /// none matches or the list is empty.
        /// </summary>
        public ChangeoverMatrix Find(Predicate<ChangeoverMatrix> predicate)
        {
            foreach (ChangeoverMatrix item in this)
            {
                if (predicate(item))
                {
                    return item;
                }
            }
            return null;
        }

        /// <summary>
        /// Assigning the same instance does nothing, so the definition is never told of a
        /// replacement that did not happen.
        /// </summary>
        public void SetItemAt(int index, ChangeoverMatrix matrix)
        {
            ChangeoverMatrix previous = base[index];
            if (previous != matrix)
            {
                base[index] = matrix;
                definition.ReplacePlacement(index, previous, matrix);
            }
        }

        /// <summary>
        /// Called by AddNew. The matrix is appended, so InsertItem registers its placement at the
        /// last index.
        /// </summary>
        protected override object AddNewCore()
        {
            ChangeoverMatrix matrix = new ChangeoverMatrix(definition);
            base.Add(matrix);
            return matrix;
        }

        protected override void InsertItem(int index, ChangeoverMatrix matrix)
        {
            base.InsertItem(index, matrix);
            definition.InsertPlacementAt(matrix, index);
        }

        /// <summary>
        /// The RowChangedArgs notice goes out while the matrix is still at its index. The
        /// definition is told only after the list no longer holds it.
        /// </summary>
        protected override void RemoveItem(int index)
        {
            ChangeoverMatrix matrix = base[index];
            OnListChanged(new RowChangedArgs(matrix, index));
            base.RemoveItem(index);
            definition.NotifyPlacementRemoved(matrix);
        }

        /// <summary>
        /// An empty collection writes nothing at all. The element is still written when items exist
        /// but none is owned by the definition.
        /// </summary>
        internal void WriteXml(XmlWriter writer)
        {
            if (Count <= 0)
            {
                return;
            }
            writer.WriteStartElement(XmlElementName);
            foreach (ChangeoverMatrix item in this)
            {
                if (item.IsOwnedBy(definition))
                {
                    item.WriteXml(writer);
                }
            }
            writer.WriteEndElement();
        }

        public bool ReadXml(XmlReader reader, XmlReadContext context)
        {
            // Each child is parsed through the outer reader with the definition as owner. The
            // lambda reports success whenever a matrix is returned.
            return XmlFormatter.ReadSimpleElement(reader, XmlElementName, null, itemReader => ChangeoverMatrix.ReadChangeoverMatrix(reader, context, definition) != null);
        }

        /// <summary>
        /// A null name throws ArgumentNullException and an empty name throws ArgumentException.
        /// Otherwise it returns the first matching item, or null.
        /// </summary>
        public IChangeoverMatrix this[string name]
        {
            get
            {
                if (name == null)
                {
                    throw new ArgumentNullException("name");
                }
                if (name.Length == 0)
                {
                    throw new ArgumentException(NameValidator.EmptyNameMessage, "name");
                }
                foreach (ChangeoverMatrix item in Items)
                {
                    if (StringExtensions.IsSameIgnoreCaseAlt(name, item.Name))
                    {
                        return item;
                    }
                }
                return null;
            }
        }

        IChangeoverMatrix IDorvetecCollection<IChangeoverMatrix>.this[int index]
        {
            get
            {
                return Items[index];
            }
        }

        IEnumerator<IChangeoverMatrix> IEnumerable<IChangeoverMatrix>.GetEnumerator()
        {
            return Items.GetEnumerator();
        }

        /// <summary>
        /// A null or empty name skips validation and keeps the default name. An invalid or already
        /// used name throws before anything is added, so a failed call leaves the list unchanged.
        /// </summary>
        public IChangeoverMatrix Create(string name)
        {
            if (!string.IsNullOrEmpty(name))
            {
                string error = null;
                if (!NameValidator.IsValidName(name, ref error))
                {
                    throw new ArgumentException(error);
                }
                if (((INamedDorvetecCollection<IChangeoverMatrix>)this)[name] != null)
                {
                    throw new ArgumentException(string.Format(ResourceStrings.ErrorRenamingChangeoverMatrixToExistingName(), name));
                }
            }
            ChangeoverMatrix matrix = AddNew();
            if (!string.IsNullOrEmpty(name))
            {
                matrix.Name = name;
            }
            return matrix;
        }

        public IChangeoverMatrix Create()
        {
            return AddNew();
        }

        /// <summary>
        /// Null throws ArgumentNullException. Any implementation other than ChangeoverMatrix throws
        /// InvalidOperationException. It returns false when the matrix is not in the list.
        /// </summary>
        public bool Remove(IChangeoverMatrix matrix)
        {
            if (matrix == null)
            {
                throw new ArgumentNullException();
            }
            ChangeoverMatrix item = matrix as ChangeoverMatrix;
            if (item == null)
            {
                throw new InvalidOperationException();
            }
            return base.Remove(item);
        }

        void IMutableDorvetecCollection<IChangeoverMatrix>.RemoveAt(int index)
        {
            RemoveAt(index);
        }

        /// <summary>
        /// All arguments are checked before anything is removed.
        /// </summary>
        void IMutableDorvetecCollection<IChangeoverMatrix>.RemoveRange(int index, int count)
        {
            if (index < 0)
            {
                throw new ArgumentOutOfRangeException("index");
            }
            if (count < 0)
            {
                throw new ArgumentOutOfRangeException("count");
            }
            if (index + count > Count)
            {
                throw new ArgumentException("index and count do not denote a valid range within the collection");
            }
            // Removing at the same index repeatedly works because later items shift down. For
            // example, index 2 and count 3 on six items removes the items first at 2, 3 and 4.
            for (int i = 0; i < count; i++)
            {
                RemoveAt(index);
            }
        }
    }
}
