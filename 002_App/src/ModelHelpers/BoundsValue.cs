/*
 * Holds a bounds record (type, lower, upper, margin, label) as an immutable value, and writes it
 * to or reads it from a binary stream in one fixed field order.
 */
namespace ModelHelpers;

using System.IO;

internal struct BoundsValue
{
    /// <summary>
    /// Every number is NaN and the label is null; after a Write/Read round trip the label comes
    /// back as an empty string.
    /// </summary>
    public static readonly BoundsValue Undefined = new BoundsValue(double.NaN, null, Dorvetec.Containers.BoundsType.WithinBounds, double.NaN, double.NaN);

    public readonly Dorvetec.Containers.BoundsType BoundsType;

    public readonly double Lower;

    public readonly string Label;

    public readonly double Upper;

    public readonly double Margin;

    public BoundsValue(double lower, string label, Dorvetec.Containers.BoundsType boundsType, double upper, double margin)
    {
        this.Lower = lower;
        this.Label = label;
        this.BoundsType = boundsType;
        this.Upper = upper;
        this.Margin = margin;
    }

    internal void Write(BinaryWriter writer)
    {
        writer.Write((int)this.BoundsType);
        writer.Write(this.Lower);
        writer.Write(this.Label ?? string.Empty);
        writer.Write(this.Upper);
        writer.Write(this.Margin);
    }

    /// <summary>
    /// Reads in Write's order (int type, lower, label, upper, margin) and then reorders into the
    /// constructor's argument order; changing either sequence breaks stored data.
    /// </summary>
    internal static BoundsValue Read(BinaryReader reader)
    {
        Dorvetec.Containers.BoundsType boundsType = (Dorvetec.Containers.BoundsType)reader.ReadInt32();
        double num = reader.ReadDouble();
        string text = reader.ReadString();
        double num2 = reader.ReadDouble();
        double num3 = reader.ReadDouble();
        return new BoundsValue(num, text, boundsType, num2, num3);
    }
}
