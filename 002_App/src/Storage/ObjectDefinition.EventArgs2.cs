using System;

namespace Storage
{
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// A transfer point (external node) of the definition was moved, added, removed or
        /// replaced.
        /// </summary>
        public class ResetArgs : EventArgs
        {
            public ResetArgs(global::ModelElements.ExternalNodeElement transferPoint)
            {
                TransferPoint = transferPoint;
            }

            public global::ModelElements.ExternalNodeElement TransferPoint { get; }
        }

        /// <summary>
        /// A network element was transferred onto a link.
        /// </summary>
        public class TransferArgs : EventArgs
        {
            public TransferArgs(global::App.Inventory.NetworkElement element, global::Nodes.RouteLink link)
            {
                Element = element;
                Link = link;
            }

            public global::App.Inventory.NetworkElement Element { get; }

            public global::Nodes.RouteLink Link { get; }
        }

        /// <summary>
        /// A placed object was resized (its children already moved and resized); Resize is the
        /// size it was scaled from.
        /// </summary>
        public class ArrivalArgs : ElementInfoBase
        {
            public ArrivalArgs(IExportContext2 element, global::Schedules.ResizeInfo resize, bool flag)
                : base(element)
            {
                Resize = resize;
                Flag = flag;
            }

            public global::Schedules.ResizeInfo Resize { get; }

            public bool Flag { get; }
        }

        /// <summary>
        /// A count kept for a placed object changed.
        /// </summary>
        public class CountArgs : ElementInfoBase
        {
            public CountArgs(IExportContext2 element, int count)
                : base(element)
            {
                Count = count;
            }

            public int Count { get; }
        }

        /// <summary>
        /// An agent of the model raised a notice.
        /// </summary>
        public class NoticeArgs : EventArgs
        {
            public NoticeArgs(global::Textures.PopulationAgent agent)
            {
                Agent = agent;
            }

            public global::Textures.PopulationAgent Agent { get; }
        }

        /// <summary>
        /// The model a definition belongs to changed from OldModel to NewModel.
        /// </summary>
        public class ModelChangedArgs : EventArgs
        {
            public ModelChangedArgs(ObjectDefinition oldModel, ObjectDefinition newModel)
            {
                OldModel = oldModel;
                NewModel = newModel;
            }

            public ObjectDefinition OldModel { get; }

            public ObjectDefinition NewModel { get; }
        }

        /// <summary>
        /// Asks handlers for the direction of a node; all handlers share the instance, so a later
        /// handler sees (and may replace) what an earlier one set.
        /// </summary>
        public class ResourceChangedArgs : EventArgs
        {
            private global::Expressions2.Direction3D result;

            public ResourceChangedArgs(global::Nodes.FacilityNode node)
            {
                Node = node;
            }

            public global::Nodes.FacilityNode Node { get; }

            public global::Expressions2.Direction3D GetResult()
            {
                return result;
            }

            public void SetResult(global::Expressions2.Direction3D value)
            {
                result = value;
            }
        }

        /// <summary>
        /// Asks handlers for the size of a placed object; until a handler sets one, the result
        /// is the object's own size.
        /// </summary>
        public class QueueChangedArgs : ElementInfoBase
        {
            private global::Schedules.ResizeInfo result;

            public QueueChangedArgs(IExportContext2 element)
                : base(element)
            {
                result = element != null ? element.Size : default(global::Schedules.ResizeInfo);
            }

            public global::Schedules.ResizeInfo GetResult()
            {
                return result;
            }

            public void SetResult(global::Schedules.ResizeInfo value)
            {
                result = value;
            }
        }

        /// <summary>
        /// A placed object was moved to Location with the orientation Direction.
        /// </summary>
        public class IntelligentObjectArgs : ElementInfoBase
        {
            public IntelligentObjectArgs(IExportContext2 element, global::Schedules.LocationData location, global::Expressions2.Direction3D direction)
                : base(element)
            {
                Location = location;
                Direction = direction;
            }

            public global::Schedules.LocationData Location { get; }

            public global::Expressions2.Direction3D Direction { get; }
        }

        /// <summary>
        /// Two placed objects were connected (Flag set) or disconnected.
        /// </summary>
        public class IntelligentObjectAddedArgs : ElementInfoBase
        {
            public IntelligentObjectAddedArgs(IExportContext2 first, IExportContext2 second, bool flag)
                : base(first)
            {
                Second = second;
                Flag = flag;
            }

            public IExportContext2 First => Element();

            public IExportContext2 Second { get; }

            public bool Flag { get; }
        }

        /// <summary>
        /// A placed object was renamed from OldName to NewName.
        /// </summary>
        public class ExperimentRemovedArgs : ElementInfoBase
        {
            public ExperimentRemovedArgs(IExportContext2 element, string oldName, string newName)
                : base(element)
            {
                OldName = oldName;
                NewName = newName;
            }

            public string OldName { get; }

            public string NewName { get; }
        }

        /// <summary>
        /// A placed object is being removed from the model.
        /// </summary>
        public class ExperimentChangedArgs : ElementInfoBase
        {
            public ExperimentChangedArgs(IExportContext2 element)
                : base(element)
            {
            }
        }

        /// <summary>
        /// A placed object was rotated by Angle degrees.
        /// </summary>
        public class ExperimentAddedArgs : ElementInfoBase
        {
            public ExperimentAddedArgs(IExportContext2 element, double angle)
                : base(element)
            {
                Angle = angle;
            }

            public double Angle { get; }
        }
    }
}
