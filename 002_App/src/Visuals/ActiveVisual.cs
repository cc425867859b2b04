using System;
using System.Collections.Generic;
using App.Geometry;
using Behaviors;
using Storage;
using ST = DorvetecTypes;

namespace Visuals
{
    /// <summary>
    /// An animated queue: a line drawn in a model view along which the entities waiting in a
    /// queue of the attached object are laid out while the model runs.
    /// </summary>
    internal class ActiveVisual : PolylineDisplay, AttachableObject
    {
        /// <summary>
        /// How entities are placed on the queue line.
        /// </summary>
        internal enum AlignmentType
        {
            /// <summary>Along the line, each facing the world x axis.</summary>
            None,
            /// <summary>Along the line, each facing along its segment.</summary>
            Inline,
            /// <summary>On the line's points, one entity a point.</summary>
            Point,
            /// <summary>On the line's points, each facing the direction stored for its point.</summary>
            OrientedPoint,
        }

        [Flags]
        internal enum Options
        {
            None = 0,
            /// <summary>An entity keeps its slot when the ones ahead of it leave.</summary>
            KeepInPlace = 1,
        }

        /// <summary>
        /// Used as the XML element name, so renaming it changes how stored queues are read.
        /// </summary>
        public const string QueueElementName = "Queue";

        private readonly string name;
        private IExportContext2 attachedObject;

        public ActiveVisual(List<ST.Vector3> points, ChangeTracker host)
            : this(points, host, null)
        {
        }

        /// <summary>
        /// name is the queue state of the attached object that the line shows.
        /// </summary>
        public ActiveVisual(List<ST.Vector3> points, ChangeTracker host, string name)
            : base(points, host)
        {
            this.name = name;
        }

        public string Name
        {
            get { return this.name; }
        }

        public bool IsAttached
        {
            get { return this.attachedObject != null; }
        }

        public IExportContext2 AttachedObject
        {
            get { return this.attachedObject; }
            set { this.attachedObject = value; }
        }

        public void SetAttachedObject(IExportContext2 element)
        {
            this.AttachedObject = element;
        }

        public override DisplayInstance CreateDisplayInstance(IDisplayNode display, ChangeTracker tracker, VisualAlignment alignment, ST.Vector3 offset)
        {
            return new QueueInstance(this, display, tracker, alignment, offset);
        }

        protected override string XmlElementName
        {
            get { return QueueElementName; }
        }

        public override string ToString()
        {
            return this.name ?? QueueElementName;
        }

        private class QueueInstance : PolylineDisplay.PolylineDisplayBase
        {
            public QueueInstance(ActiveVisual owner, IDisplayNode display, ChangeTracker tracker, VisualAlignment alignment, ST.Vector3 offset)
                : base(owner, display, tracker, alignment, offset)
            {
            }

            /// <summary>
            /// The queue line is drawn with the node's material set, like a plain line.
            /// </summary>
            protected override IShapeRenderer CreateGraphic(IDisplayNode display)
            {
                return display.GetMaterialSet();
            }
        }
    }
}
