/*
 * Adds two per-object switches that decide whether a parent's rotation moves the rectangle and
 * whether it turns it, and carries them through XML and copies. Both switches start true, and
 * every change sends an Appearance change to the tracker. The Supports properties say when the
 * switches apply at all: when the object is attached, or when its context is an
 * ExternalInfoProvider. Writing uses them to decide whether an attribute is needed.
 */
using System.Xml;
using App.Geometry;
using Xml;
using Behaviors;
using App.Tools;
using Visuals;
using DorvetecTypes;

namespace Textures
{
	/**
	 * Base class for rectangles whose location and orientation can follow
     * the rotation of their parent.
	 */
	internal abstract class RotationAwareRectangle : RectangleBase, IRotationAware
    {
        private bool rotationChangesLocation = true;

        private bool rotationChangesOrientation = true;

        /// <summary>
        /// Both Supports properties use the same test. A rectangle that is not an AttachableObject
        /// counts as not attached.
        /// </summary>
        public bool SupportsRotationChangesLocation {
            get {
                return (((object)this as AttachableObject)?.IsAttached ?? false) || this.drawingContext is ExternalInfoProvider;
            }
        }

        public bool ParentRotationChangesLocation {
            get {
                return this.rotationChangesLocation;
            }
            set {
                this.rotationChangesLocation = value;
                this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
            }
        }

        public bool SupportsRotationChangesOrientation {
            get {
                return (((object)this as AttachableObject)?.IsAttached ?? false) || this.drawingContext is ExternalInfoProvider;
            }
        }

        public bool ParentRotationChangesOrientation {
            get {
                return this.rotationChangesOrientation;
            }
            set {
                this.rotationChangesOrientation = value;
                this.drawingContext.NotifyChanged(this, ChangeTracker.ChangeKind.Appearance, true);
            }
        }

        protected RotationAwareRectangle(Vector3 corner1, Vector3 corner2, ChartContext context) : base(corner1, corner2, context)
        {
        }

        protected override void WriteAttributesToXml(XmlWriter writer, SymbolExportWriter exporter)
        {
            base.WriteAttributesToXml(writer, exporter);
            // Only a false value of a supported switch is written, so a saved object without the
            // attribute relies on the initial true.
            if (this.SupportsRotationChangesLocation && !this.ParentRotationChangesLocation)
            {
                XmlFormatter.WriteBoolAttribute(writer, "RotationChangesLocation", this.ParentRotationChangesLocation);
            }
            if (this.SupportsRotationChangesOrientation && !this.ParentRotationChangesOrientation)
            {
                XmlFormatter.WriteBoolAttribute(writer, "RotationChangesOrientation", this.ParentRotationChangesOrientation);
            }
        }

        protected override void ReadAttributesFromXml(XmlReader reader, XmlReadContext context)
        {
            base.ReadAttributesFromXml(reader, context);
            // For files with a version below 229, the attributes are not read and both switches
            // are set to false instead of keeping the initial true.
            if (context.GetFileVersion() < 229)
            {
                this.ParentRotationChangesLocation = false;
            }
            else
            {
                XmlFormatter.ReadBoolAttribute(reader, "RotationChangesLocation", this.SetRotationChangesLocation);
            }
            if (context.GetFileVersion() >= 229)
            {
                XmlFormatter.ReadBoolAttribute(reader, "RotationChangesOrientation", this.SetRotationChangesOrientation);
            }
            else
            {
                this.ParentRotationChangesOrientation = false;
            }
        }

        /// <summary>
        /// Assigning through the properties sends an Appearance change on the target's context for
        /// each switch.
        /// </summary>
        protected void CopyRotationSettingsTo(RotationAwareRectangle target)
        {
            target.ParentRotationChangesLocation = this.ParentRotationChangesLocation;
            target.ParentRotationChangesOrientation = this.ParentRotationChangesOrientation;
        }

        /// <summary>
        /// Used as the read callback, so a value from XML goes through the notifying property
        /// setter.
        /// </summary>
        private void SetRotationChangesLocation(bool value)
        {
            this.ParentRotationChangesLocation = value;
        }

        private void SetRotationChangesOrientation(bool value)
        {
            this.ParentRotationChangesOrientation = value;
        }
    }
}
