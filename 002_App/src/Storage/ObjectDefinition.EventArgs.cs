using System;
using System.Collections.Generic;

namespace Storage
{
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// An element is being taken out of use (or its data is queried). Handlers store data
        /// under keys with SetData; the definition keeps it and hands it back through
        /// ElementInsertedEventArgs when the element comes back.
        /// </summary>
        public class ElementAddedEventArgs : ElementInfoBase
        {
            private readonly ToggleState binding;
            private Dictionary<Guid, List<object>> data;

            public ElementAddedEventArgs(IExportContext2 element, ToggleState binding)
                : base(element)
            {
                this.binding = binding;
            }

            public ToggleState Binding()
            {
                return binding;
            }

            /// <summary>
            /// The data handlers stored, by key; null when none stored anything.
            /// </summary>
            public Dictionary<Guid, List<object>> StoredData()
            {
                return data;
            }

            public void SetData(Guid key, object value)
            {
                if (data == null)
                    data = new Dictionary<Guid, List<object>>();
                if (!data.TryGetValue(key, out var values))
                {
                    values = new List<object>();
                    data[key] = values;
                }
                values.Add(value);
            }
        }

        /// <summary>
        /// An element came (back) into use, with the data handlers stored when it was taken out.
        /// </summary>
        public class ElementInsertedEventArgs : ElementInfoBase
        {
            private readonly Dictionary<Guid, List<object>> data;

            public ElementInsertedEventArgs(IExportContext2 element, Dictionary<Guid, List<object>> data)
                : base(element)
            {
                this.data = data;
            }

            /// <summary>
            /// What was stored under the key, or null.
            /// </summary>
            public List<object> GetData(Guid key)
            {
                return data != null && data.TryGetValue(key, out var values) ? values : null;
            }
        }

        /// <summary>
        /// A step or other instance was added to or removed from the model.
        /// </summary>
        public class ElementRemovedEventArgs : EventArgs
        {
            private readonly Bindings.ObjectInstance item;

            public ElementRemovedEventArgs(Bindings.ObjectInstance item)
            {
                this.item = item;
            }

            public Bindings.ObjectInstance Item()
            {
                return item;
            }
        }

        /// <summary>
        /// A process or other model element was added to or removed from the model.
        /// </summary>
        public class ProcessAddedEventArgs : EventArgs
        {
            private readonly LogExpressions.ModelElement element;

            public ProcessAddedEventArgs(LogExpressions.ModelElement element)
            {
                this.element = element;
            }

            public LogExpressions.ModelElement ModelElement()
            {
                return element;
            }

            public IExportContext2 Element()
            {
                return element as IExportContext2;
            }
        }

        /// <summary>
        /// A process took the place of another; either may be null.
        /// </summary>
        public class ProcessSwapEventArgs : EventArgs
        {
            private readonly Definitions.ProcessElement oldProcess;
            private readonly Definitions.ProcessElement newProcess;

            public ProcessSwapEventArgs(Definitions.ProcessElement oldProcess, Definitions.ProcessElement newProcess)
            {
                this.oldProcess = oldProcess;
                this.newProcess = newProcess;
            }

            /// <summary>
            /// The process that was replaced.
            /// </summary>
            public Definitions.ProcessElement OldProcess()
            {
                return oldProcess;
            }

            /// <summary>
            /// The process that took its place.
            /// </summary>
            public Definitions.ProcessElement NewProcess()
            {
                return newProcess;
            }
        }

        /// <summary>
        /// A list of the model changed (items, count or order).
        /// </summary>
        public class SourceChangedArgs : EventArgs
        {
            private readonly global::ModelElements.ObjectList list;

            public SourceChangedArgs(global::ModelElements.ObjectList list)
            {
                this.list = list;
            }

            public global::ModelElements.ObjectList GetList()
            {
                return list;
            }
        }

        /// <summary>
        /// A definition was renamed; OldName is the name it had.
        /// </summary>
        public class NameChangedArgs : EventArgs
        {
            public NameChangedArgs(ObjectDefinition definition, string oldName)
            {
                Definition = definition;
                OldName = oldName;
            }

            public ObjectDefinition Definition { get; }

            public string OldName { get; }
        }

        /// <summary>
        /// An element of the model was renamed; OldName is the name it had.
        /// </summary>
        public class ElementRenamedEventArgs : ElementInfoBase
        {
            public ElementRenamedEventArgs(IExportContext2 element, string oldName)
                : base(element)
            {
                OldName = oldName;
            }

            public string OldName { get; }
        }

        /// <summary>
        /// Something the model's limits count changed; Item is what changed.
        /// </summary>
        public class LimitCountChangedEventArgs : EventArgs
        {
            public LimitCountChangedEventArgs(object item)
            {
                Item = item;
            }

            public object Item { get; }
        }
    }
}
