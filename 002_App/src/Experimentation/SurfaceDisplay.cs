/*
 * Shows a status table object as text grids on the faces of a box. The top face is always shown;
 * front, back, left and right faces are added while the table's scaled height is above zero.
 * UpdateGraphics works out the run spaces for the table, builds the rows once and lays the same
 * rows out on every face. It creates side graphics when they are first needed, and clears and
 * drops them when the height returns to zero. DestroyGraphics clears every face that exists, and
 * TopLevelDisplays lists the face groups currently in use.
 */
using System.Collections.Generic;
using App.Geometry;
using App.Tools;
using Behaviors;
using Decorations;
using Expressions;
using Expressions2;
using LogExpressions;
using Nodes;
using Storage;
using Textures;

namespace Experimentation
{
    internal class SurfaceDisplay : DisplayInstance
    {
        private readonly StatusTableObject tableObject;

        private readonly TextSurfaceGraphic topLabel;

        /// <summary>
        /// The side faces stay null until a height above zero is seen, and go back to null when the
        /// height drops to zero.
        /// </summary>
        private TextSurfaceGraphic frontLabel;

        private TextSurfaceGraphic backLabel;

        private TextSurfaceGraphic leftLabel;

        private TextSurfaceGraphic rightLabel;

        /// <summary>
        /// The first update runs with unit scale and no run space or graphics group, so the
        /// run-space adjustments are skipped and the rows are built with null run spaces.
        /// </summary>
        public SurfaceDisplay(StatusTableObject tableObject, IDisplayNode host, ChangeTracker context, DorvetecTypes.Vector3 offset)
        {
            this.tableObject = tableObject;
            Offset = offset;
            topLabel = new TextSurfaceGraphic(this.tableObject, host);
            UpdateGraphics(UpdateReason.Immediate, host, context, DorvetecTypes.Vector3.UNIT_SCALE, null, null, null);
        }

        public void UpdateGraphics(UpdateReason displayUpdateType, IDisplayNode host, ChangeTracker context, DorvetecTypes.Vector3 scale, DisplayGroup graphics, ObjectRunSpace runSpace, ContextStack contextStack)
        {
            // tableRunSpace, the run space the rows are read from, starts as the caller's run
            // space; runSpace is narrowed separately to the attached target's run space.
            ObjectRunSpace tableRunSpace = runSpace;
            if (tableRunSpace != null && tableObject.AttachedTarget != null && tableObject.Table != null)
            {
                // When the table's library definition has the Gamma relation to the table's
                // parent, the table's run space is looked up through the attached target.
                if (tableObject.LibraryDefinition?.GetInheritanceRelation(tableObject.Table.Parent) == ObjectDefinition.DefinitionRelation.Gamma)
                {
                    tableRunSpace = ((ModelElement)tableObject.AttachedTarget).FindRunSpace(tableRunSpace) as ObjectRunSpace;
                }
            }

            if (runSpace != null && tableObject.AttachedTarget != null)
            {
                runSpace = ((ModelElement)tableObject.AttachedTarget).FindRunSpace(runSpace) as ObjectRunSpace;
            }

            if (runSpace != null && tableObject.Table != null)
            {
                // When the element definition's parent has the Gamma relation to the table's
                // parent, the table is read from the enclosing run space: the population's parent
                // run space for a population agent, otherwise the run space's own parent.
                if (runSpace.ElementDefinition.Parent?.GetInheritanceRelation(tableObject.Table.Parent) == ObjectDefinition.DefinitionRelation.Gamma)
                {
                    ObjectRunSpace populationRunSpace = (runSpace as PopulationAgent)?.ParentPopulation?.ParentRunSpace;
                    if (populationRunSpace != null)
                    {
                        tableRunSpace = populationRunSpace;
                    }
                    else if (runSpace.ParentRunSpace != null)
                    {
                        tableRunSpace = runSpace.ParentRunSpace;
                    }
                }
            }

            List<ExpressionValue[]> rows = tableObject.BuildTableRows(runSpace, tableRunSpace);
            // The centre and the sizes are divided axis by axis by scale; for example, width 4
            // with scale.x 2 gives a face 2 wide.
            DorvetecTypes.Vector3 value = Offset + LocationExtensions.RelativeLocation(tableObject, runSpace);
            DorvetecTypes.Vector3 center = (tableObject.GetCenter() + value) / scale;
            double width = tableObject.GetWidth() / scale.x;
            double length = tableObject.GetLength() / scale.z;
            double height = tableObject.GetYHeight() / scale.y;

            topLabel.Layout(rows, width, length, host, tableObject, tableObject.GetBorderColor(), tableObject.GetBackColor(), tableObject.GetTextColor(), tableObject.GetHeaderBackColor(), tableObject.GetHeaderTextColor());
            // The table rotation turns every face about the first axis of FromRadians; the side
            // faces add further turns on top of it.
            DorvetecTypes.Quaternion orientation = DorvetecTypes.Quaternion.FromRadians(-tableObject.Rotation, 0.0, 0.0);
            topLabel.SetOrientation(orientation);

            if (height > 0.0)
            {
                // With height, the top face is lifted to the top of the box and each side face is
                // centred at half height on its edge. Front and back sit at ±length/2 and are
                // width by height; left and right sit at ∓width/2 and are length by height.
                topLabel.SetPosition(center + new DorvetecTypes.Vector3(0.0, height, 0.0));
                if (frontLabel == null)
                {
                    frontLabel = new TextSurfaceGraphic(tableObject, host);
                }

                frontLabel.Layout(rows, width, height, host, tableObject, tableObject.GetBorderColor(), tableObject.GetBackColor(), tableObject.GetTextColor(), tableObject.GetHeaderBackColor(), tableObject.GetHeaderTextColor());
                frontLabel.SetOrientation(orientation * SideTilt);
                frontLabel.SetPosition(center + orientation * new DorvetecTypes.Vector3(0.0, height / 2.0, length / 2.0));
                if (backLabel == null)
                {
                    backLabel = new TextSurfaceGraphic(tableObject, host);
                }

                backLabel.Layout(rows, width, height, host, tableObject, tableObject.GetBorderColor(), tableObject.GetBackColor(), tableObject.GetTextColor(), tableObject.GetHeaderBackColor(), tableObject.GetHeaderTextColor());
                // The back face adds a half turn relative to the front face before the tilt.
                backLabel.SetOrientation(orientation * HalfTurn * SideTilt);
                backLabel.SetPosition(center + orientation * new DorvetecTypes.Vector3(0.0, height / 2.0, -length / 2.0));
                if (leftLabel == null)
                {
                    leftLabel = new TextSurfaceGraphic(tableObject, host);
                }

                leftLabel.Layout(rows, length, height, host, tableObject, tableObject.GetBorderColor(), tableObject.GetBackColor(), tableObject.GetTextColor(), tableObject.GetHeaderBackColor(), tableObject.GetHeaderTextColor());
                // The left and right faces add opposite quarter turns before the tilt.
                leftLabel.SetOrientation(orientation * QuarterTurn * SideTilt);
                leftLabel.SetPosition(center + orientation * new DorvetecTypes.Vector3(-width / 2.0, height / 2.0, 0.0));
                if (rightLabel == null)
                {
                    rightLabel = new TextSurfaceGraphic(tableObject, host);
                }

                rightLabel.Layout(rows, length, height, host, tableObject, tableObject.GetBorderColor(), tableObject.GetBackColor(), tableObject.GetTextColor(), tableObject.GetHeaderBackColor(), tableObject.GetHeaderTextColor());
                rightLabel.SetOrientation(orientation * NegativeQuarterTurn * SideTilt);
                rightLabel.SetPosition(center + orientation * new DorvetecTypes.Vector3(width / 2.0, height / 2.0, 0.0));
                return;
            }

            // Without height only the top face remains, at the centre. Each side face is removed
            // from graphics and released, so a later height creates fresh ones.
            topLabel.SetPosition(center);
            if (frontLabel != null)
            {
                frontLabel.ClearLabels(graphics);
            }

            frontLabel = null;
            if (backLabel != null)
            {
                backLabel.ClearLabels(graphics);
            }

            backLabel = null;
            if (leftLabel != null)
            {
                leftLabel.ClearLabels(graphics);
            }

            leftLabel = null;
            if (rightLabel != null)
            {
                rightLabel.ClearLabels(graphics);
            }

            rightLabel = null;
        }

        /// <summary>
        /// Side faces are cleared only if they exist; the top face is created in the constructor
        /// and always exists.
        /// </summary>
        public void DestroyGraphics(DisplayGroup graphics)
        {
            topLabel.ClearLabels(graphics);
            if (frontLabel != null)
            {
                frontLabel.ClearLabels(graphics);
            }

            if (backLabel != null)
            {
                backLabel.ClearLabels(graphics);
            }

            if (leftLabel != null)
            {
                leftLabel.ClearLabels(graphics);
            }

            if (rightLabel != null)
            {
                rightLabel.ClearLabels(graphics);
            }
        }

        public IEnumerable<IVisualTransform> TopLevelDisplays
        {
            get
            {
                yield return topLabel.GetGroup();
                // Checks the unscaled table height, and lists a side face only if it has already
                // been created.
                if (tableObject.GetYHeight() > 0.0)
                {
                    if (frontLabel != null)
                    {
                        yield return frontLabel.GetGroup();
                    }

                    if (backLabel != null)
                    {
                        yield return backLabel.GetGroup();
                    }

                    if (leftLabel != null)
                    {
                        yield return leftLabel.GetGroup();
                    }

                    if (rightLabel != null)
                    {
                        yield return rightLabel.GetGroup();
                    }
                }
            }
        }

        public DorvetecTypes.Vector3 Offset { get; set; }

        public IEnumerable<DisplayInstance> ChildDisplays => null;

        public IDisplayContainer Source => tableObject;

        public IEnumerable<DorvetecTypes.IMaterial> AppliedMaterials => null;

        /// <summary>
        /// 90 degrees on the second axis of FromAngles, applied last to the orientation of each
        /// side face.
        /// </summary>
        private static readonly DorvetecTypes.Quaternion SideTilt = DorvetecTypes.Quaternion.FromAngles(0.0, 90.0, 0.0);

        /// <summary>
        /// π, π/2 and -π/2 radians on the same axis as the table rotation.
        /// </summary>
        private static readonly DorvetecTypes.Quaternion HalfTurn = DorvetecTypes.Quaternion.FromRadians(3.141592653589793, 0.0, 0.0);

        private static readonly DorvetecTypes.Quaternion QuarterTurn = DorvetecTypes.Quaternion.FromRadians(1.5707963267948966, 0.0, 0.0);

        private static readonly DorvetecTypes.Quaternion NegativeQuarterTurn = DorvetecTypes.Quaternion.FromRadians(-1.5707963267948966, 0.0, 0.0);
    }
}
