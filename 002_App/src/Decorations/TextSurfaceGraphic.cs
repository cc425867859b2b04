/*
 * Draws a table of expression values as a flat grid of text boxes inside one display group, framed
 * by a border shape. Layout sizes the columns by the length of the header texts and places one box
 * per cell, centred on the group's origin. It reuses, adds or removes boxes so that the number of
 * boxes equals the number of cells. SetOrientation and SetPosition store their values so each
 * Layout reapplies them, and ClearLabels detaches the boxes and the group when the graphic is
 * discarded.
 */
using System;
using System.Collections.Generic;
using App.Geometry;
using App.Tools;
using Expressions;
using Expressions2;
using Support;

namespace Decorations
{
    internal class TextSurfaceGraphic
    {
        /// <summary>
        /// The group and the border both take statusObject as endpoint, and the border is a child
        /// of the group so it moves with it.
        /// </summary>
        public TextSurfaceGraphic(IPositionable statusObject, IDisplayNode host)
        {
            group = host.GetStyle();
            ((IVisualTransform)group).SetEndpoint(statusObject);
            border = host.GetLocalTransform();
            ((IVisualTransform)border).SetEndpoint(statusObject);
            group.AddChild(border);
        }

        public void Layout(List<ExpressionValue[]> rows, double width, double height, IDisplayNode host, IPositionable statusObject, System.Drawing.Color borderColor, System.Drawing.Color backColor, System.Drawing.Color textColor, System.Drawing.Color headerBackColor, System.Drawing.Color headerTextColor)
        {
            int columnCount = (rows.Count > 0) ? rows[0].Length : 0;
            int rowCount = rows.Count;
            // The gap between cells is 5% of the smaller of the column pitch and the row pitch.
            // Example: width 4, height 2, 2 columns and 4 rows give min(0.1, 0.025) = 0.025, so
            // cellWidth = 1.975 and cellHeight = 0.475.
            double spacing = Math.Min(width / columnCount * 0.05, height / rowCount * 0.05);
            double cellWidth = (width - spacing * columnCount) / columnCount;
            double cellHeight = (height - spacing * rowCount) / rowCount;
            string text = string.Empty;
            for (int i = 0; i < columnCount; i++)
            {
                text += rows[0][i].ToString();
            }

            // Estimates the text height from the combined header length. With headers Name and
            // Value (9 characters) and the numbers above, 3.95 / 9 * 2 ≈ 0.878, so rowHeight takes
            // the smaller 0.475.
            double textHeight = (width - columnCount * spacing) / text.Length * 2.0;
            double rowHeight = Math.Min(cellHeight, textHeight);
            double[] columnEnds = new double[columnCount];
            for (int j = 0; j < columnCount; j++)
            {
                // Columns share the total cell width in proportion to their header length. Name
                // gets 4/9 * 2 * 1.975 ≈ 1.756 and Value ≈ 2.194, so columnEnds becomes [1.756,
                // 3.95].
                double columnWidth = (rows[0][j].ToString() ?? string.Empty).Length / (double)text.Length * columnCount * cellWidth;
                if (j == 0)
                {
                    columnEnds[j] = columnWidth;
                }
                else
                {
                    columnEnds[j] = columnEnds[j - 1] + columnWidth;
                }
            }

            group.SetOrientation(orientation);
            ((IVisualTransform)group).MoveTo(position);

            // The border spans the full width and height and sits at y -0.001, just below the
            // cells at y 0.
            border.SetShape(width, height, (uint)borderColor.ToArgb(), 0.0, spacing, EvlaRex.LineStyle.Solid, (uint)borderColor.ToArgb(), 0.0, false);
            ((IVisualTransform)border).MoveTo(new DorvetecTypes.Vector3(0.0, -0.001, 0.0));
            int labelIndex = 0;
            for (int column = 0; column < columnCount; column++)
            {
                double labelWidth = columnEnds[0];
                if (column > 0)
                {
                    labelWidth = columnEnds[column] - columnEnds[column - 1];
                }

                // Centre of the column: the earlier columns' widths, one spacing per earlier
                // column plus half a spacing, shifted by half the width so the grid is centred on
                // x 0.
                double x = spacing / 2.0 + columnEnds[0] / 2.0 - width / 2.0;
                if (column > 0)
                {
                    x = columnEnds[column - 1] + column * spacing + spacing / 2.0 + (columnEnds[column] - columnEnds[column - 1]) / 2.0 - width / 2.0;
                }

                for (int row = 0; row < rowCount; row++)
                {
                    // Rows run along z from -height/2 with row 0 first, each taking rowHeight plus
                    // one spacing.
                    double z = spacing / 2.0 + rowHeight / 2.0 + row * (rowHeight + spacing) - height / 2.0;
                    string cellText = rows[row][column].ToString();
                    // Row 0 is the header: its text is split at camel-case boundaries and it uses
                    // the header colours.
                    if (row == 0 && cellText != null)
                    {
                        cellText = StringExtensions.SplitCamelCase(cellText);
                    }

                    // Boxes are indexed column by column and created when needed. A larger table
                    // grows the list, and a smaller one leaves extra boxes that the loop after the
                    // cells removes from the end.
                    while (labels.Count - 1 < labelIndex)
                    {
                        IBoxDisplay newLabel = host.GetTextureInfo();
                        ((IVisualTransform)newLabel).SetEndpoint(statusObject);
                        labels.Add(newLabel);
                        group.AddChild(newLabel);
                    }

                    System.Drawing.Color color = backColor;
                    System.Drawing.Color color2 = textColor;
                    if (row == 0)
                    {
                        color = headerBackColor;
                        color2 = headerTextColor;
                    }

                    IBoxDisplay label = labels[labelIndex];
                    DorvetecTypes.Vector3 vector2 = new DorvetecTypes.Vector3(x, 0.0, z);
                    ((IVisualTransform)label).MoveTo(vector2);
                    label.SetBoxLayout(labelWidth, rowHeight, 0.0, (uint)color.ToArgb(), (uint)color2.ToArgb(), 0.0);
                    label.SetBoxTexture(cellText);
                    labelIndex++;
                }
            }

            while (labels.Count > labelIndex)
            {
                IBoxDisplay last = labels[labels.Count - 1];
                labels.RemoveAt(labels.Count - 1);
                RemoveDisplay(group, last);
            }
        }

        public void SetOrientation(DorvetecTypes.Quaternion quaternion)
        {
            orientation = quaternion;
            group?.SetOrientation(quaternion);
        }

        public void SetPosition(DorvetecTypes.Vector3 y)
        {
            position = y;
            ((IVisualTransform)group)?.MoveTo(y);
        }

        /// <summary>
        /// Removes each box from this graphic's own group, then removes the group from y; the
        /// border stays inside the group.
        /// </summary>
        public void ClearLabels(DisplayGroup y)
        {
            foreach (IBoxDisplay s in labels)
            {
                RemoveDisplay(group, s);
            }

            labels.Clear();
            RemoveDisplay(y, group);
        }

        /// <summary>
        /// With no parent group, the display is detached through LinkEndpoint instead of
        /// RemoveChild.
        /// </summary>
        private void RemoveDisplay(DisplayGroup parentGroup, IVisualTransform y)
        {
            if (parentGroup != null)
            {
                parentGroup.RemoveChild(y);
                return;
            }

            y.LinkEndpoint();
        }

        public DisplayGroup GetGroup()
        {
            return group;
        }

        public IEnumerable<IVisualTransform> GetLabels()
        {
            return labels;
        }

        private readonly DisplayGroup group;

        private readonly Ellipse border;

        private readonly List<IBoxDisplay> labels = new List<IBoxDisplay>();

        private DorvetecTypes.Quaternion orientation = DorvetecTypes.Quaternion.IDENTITY;

        private DorvetecTypes.Vector3 position = DorvetecTypes.Vector3.ZERO;
    }
}
