/*
 * Holds one resource candidate as a mutable value type: the resource object, its resource list, a
 * selection priority, two reservation flags, a list position and a units-per-resource count. A
 * single shared comparer ranks candidates, putting reserved ones first, then those reserved on the
 * same resource list, then lower priority values, then lower list index. Equality and hashing
 * cover all seven fields, and ToString prints them in a record-like form. Because this is a
 * struct, the setters change only the copy they are called on.
 */
namespace Routing;

using Storage;
using PropertyGrid;
using System;
using System.Collections.Generic;

internal struct ResourceCandidate : IEquatable<ResourceCandidate>
{
    /// <summary>
    /// The tie-break chain runs in a fixed order, and a later key is read only when all earlier
    /// keys are equal. For example, if A is reserved and B is not, A sorts first whatever their
    /// priorities are. If both are unreserved and neither is reserved on the same list, priority
    /// 0.5 sorts before 2.0.
    /// </summary>
    private static readonly Comparer<ResourceCandidate> comparer = Comparer<ResourceCandidate>.Create((first, second) =>
    {
        // The operands are swapped so that true ranks before false. With first reserved and second
        // not, false.CompareTo(true) gives -1, so first sorts earlier.
        int result = second.GetIsReserved().CompareTo(first.GetIsReserved());
        if (result != 0)
        {
            return result;
        }

        // This uses the same swapped order as the first flag, so a same-list reservation ranks
        // first.
        result = second.GetIsReservedSameResourceList().CompareTo(first.GetIsReservedSameResourceList());
        if (result != 0)
        {
            return result;
        }

        // Priority sorts ascending. double.CompareTo treats NaN as less than every number, so a
        // NaN priority sorts ahead of the others when the earlier keys tie.
        result = first.GetSelectionPriority().CompareTo(second.GetSelectionPriority());
        if (result != 0)
        {
            return result;
        }

        // The final key is the list index, so two candidates tie only if all four keys match.
        return first.GetListIndex().CompareTo(second.GetListIndex());
    });

    private ObjectRunSpace resourceObject;
    private ColumnValue resourceList;
    private double selectionPriority;
    private bool isReserved;
    private bool isReservedSameResourceList;
    private int listIndex;
    private int unitsPerResource;

    /// <summary>
    /// Parameter order matches Deconstruct, so a deconstructed candidate can be rebuilt by passing
    /// its parts back in the same order.
    /// </summary>
    public ResourceCandidate(ObjectRunSpace resourceObject, ColumnValue resourceList, double selectionPriority, bool isReserved, bool isReservedSameResourceList, int listIndex, int unitsPerResource)
    {
        this.resourceObject = resourceObject;
        this.resourceList = resourceList;
        this.selectionPriority = selectionPriority;
        this.isReserved = isReserved;
        this.isReservedSameResourceList = isReservedSameResourceList;
        this.listIndex = listIndex;
        this.unitsPerResource = unitsPerResource;
    }

    public ObjectRunSpace GetResourceObject()
    {
        return this.resourceObject;
    }

    public void SetResourceObject(ObjectRunSpace value)
    {
        this.resourceObject = value;
    }

    public ColumnValue GetResourceList()
    {
        return this.resourceList;
    }

    public void SetResourceList(ColumnValue value)
    {
        this.resourceList = value;
    }

    public double GetSelectionPriority()
    {
        return this.selectionPriority;
    }

    public void SetSelectionPriority(double value)
    {
        this.selectionPriority = value;
    }

    public bool GetIsReserved()
    {
        return this.isReserved;
    }

    public void SetIsReserved(bool value)
    {
        this.isReserved = value;
    }

    public bool GetIsReservedSameResourceList()
    {
        return this.isReservedSameResourceList;
    }

    public void SetIsReservedSameResourceList(bool value)
    {
        this.isReservedSameResourceList = value;
    }

    public int GetListIndex()
    {
        return this.listIndex;
    }

    public void SetListIndex(int value)
    {
        this.listIndex = value;
    }

    public int GetUnitsPerResource()
    {
        return this.unitsPerResource;
    }

    public void SetUnitsPerResource(int value)
    {
        this.unitsPerResource = value;
    }

    /// <summary>
    /// This returns the one static instance rather than a new comparer per call, and is usable with
    /// List.Sort or sorted collections.
    /// </summary>
    public static Comparer<ResourceCandidate> GetComparer()
    {
        return ResourceCandidate.comparer;
    }

    public override string ToString()
    {
        System.Text.StringBuilder builder = new System.Text.StringBuilder();
        builder.Append("CandidateResource");
        builder.Append(" { ");
        if (this.PrintMembers(builder))
        {
            builder.Append(' ');
        }

        builder.Append('}');
        return builder.ToString();
    }

    /// <summary>
    /// The member labels differ from the field names. The method always returns true, so ToString
    /// always adds a space before the closing brace.
    /// </summary>
    private bool PrintMembers(System.Text.StringBuilder builder)
    {
        builder.Append("ResourceObjectRunSpace = ");
        builder.Append(this.GetResourceObject());
        builder.Append(", ResourceListObjectRunSpace = ");
        builder.Append(this.GetResourceList().ToString());
        builder.Append(", SelectionPriority = ");
        builder.Append(this.GetSelectionPriority().ToString());
        builder.Append(", IsReserved = ");
        builder.Append(this.GetIsReserved().ToString());
        builder.Append(", IsReservedSameResourceList = ");
        builder.Append(this.GetIsReservedSameResourceList().ToString());
        builder.Append(", ListIndex = ");
        builder.Append(this.GetListIndex().ToString());
        builder.Append(", UnitsPerResource = ");
        builder.Append(this.GetUnitsPerResource().ToString());
        return true;
    }

    public static bool operator !=(ResourceCandidate left, ResourceCandidate right)
    {
        return !(left == right);
    }

    /// <summary>
    /// Equality is field by field through Equals(ResourceCandidate), so two candidates with the
    /// same values compare equal even when they were built separately.
    /// </summary>
    public static bool operator ==(ResourceCandidate left, ResourceCandidate right)
    {
        return left.Equals(right);
    }

    public override int GetHashCode()
    {
        // Each step multiplies the running hash by the same constant and adds the next field's
        // hash in declaration order. Values that Equals reports as equal therefore produce equal
        // hashes.
        return (((((EqualityComparer<ObjectRunSpace>.Default.GetHashCode(this.resourceObject) * -1521134295 + EqualityComparer<ColumnValue>.Default.GetHashCode(this.resourceList)) * -1521134295 + EqualityComparer<double>.Default.GetHashCode(this.selectionPriority)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(this.isReserved)) * -1521134295 + EqualityComparer<bool>.Default.GetHashCode(this.isReservedSameResourceList)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(this.listIndex)) * -1521134295 + EqualityComparer<int>.Default.GetHashCode(this.unitsPerResource);
    }

    public override bool Equals(object obj)
    {
        // Only a boxed ResourceCandidate can match, so null or any other type returns false.
        return obj is ResourceCandidate && Equals((ResourceCandidate)obj);
    }

    public bool Equals(ResourceCandidate other)
    {
        // EqualityComparer<double>.Default uses double.Equals, which counts two NaN priorities as
        // equal, unlike the == operator on doubles.
        return EqualityComparer<ObjectRunSpace>.Default.Equals(this.resourceObject, other.resourceObject) && EqualityComparer<ColumnValue>.Default.Equals(this.resourceList, other.resourceList) && EqualityComparer<double>.Default.Equals(this.selectionPriority, other.selectionPriority) && EqualityComparer<bool>.Default.Equals(this.isReserved, other.isReserved) && EqualityComparer<bool>.Default.Equals(this.isReservedSameResourceList, other.isReservedSameResourceList) && EqualityComparer<int>.Default.Equals(this.listIndex, other.listIndex) && EqualityComparer<int>.Default.Equals(this.unitsPerResource, other.unitsPerResource);
    }

    /// <summary>
    /// This allows tuple-style deconstruction into seven variables, in the same order as the
    /// constructor.
    /// </summary>
    public void Deconstruct(out ObjectRunSpace resourceObject, out ColumnValue resourceList, out double selectionPriority, out bool isReserved, out bool isReservedSameResourceList, out int listIndex, out int unitsPerResource)
    {
        resourceObject = this.GetResourceObject();
        resourceList = this.GetResourceList();
        selectionPriority = this.GetSelectionPriority();
        isReserved = this.GetIsReserved();
        isReservedSameResourceList = this.GetIsReservedSameResourceList();
        listIndex = this.GetListIndex();
        unitsPerResource = this.GetUnitsPerResource();
    }
}
