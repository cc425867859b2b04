/*
 * Holds one StorageBin in a model, keeping typed handles to its volume, weight and total capacity
 * expressions once property references are bound, and creating a StorageRunSpaceBase for each run.
 */
using Constraints;
using ComponentExtensions;
using Bindings;
using LogExpressions;
using App.Inventory;
using App.Experiments;
using Visuals;
using Dorvetec;
using Dorvetec.DorvetecEnums;

namespace Storage;

class StorageBinElement : ModelElement
{
  /// <summary>
  /// Filled only by BindPropertyInstanceReferences; before binding they are null.
  /// </summary>
  private NumericExpression volumeReference;
  private NumericExpression weightReference;
  private NumericExpression totalReference;

  public StorageBinElement(StorageBinDefinition definition, string name, ElementScope scope)
    : base(definition, name, scope)
  {
  }

  public NumericExpression VolumeReference() => this.volumeReference;

  private void SetVolumeReference(NumericExpression value) => this.volumeReference = value;

  public NumericExpression WeightReference() => this.weightReference;

  private void SetWeightReference(NumericExpression value) => this.weightReference = value;

  public NumericExpression TotalReference() => this.totalReference;

  private void SetTotalReference(NumericExpression value) => this.totalReference = value;

  /// <exclude />
  protected override int BindPropertyInstanceReferences(int index)
  {
    // Base properties come first; the three capacity expressions follow in the order
    // StorageBinDefinition added them, and the returned index tells any further override where to
    // carry on.
    index = base.BindPropertyInstanceReferences(index);
    this.SetVolumeReference((NumericExpression) this.propertyGroup[index++]);
    this.SetWeightReference((NumericExpression) this.propertyGroup[index++]);
    this.SetTotalReference((NumericExpression) this.propertyGroup[index++]);
    return index;
  }

  /// <summary>
  /// Each run gets a new StorageRunSpaceBase tied to this element and its parent run space.
  /// </summary>
  public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace parent, ModelRun run) => (ElementRunSpace) new StorageRunSpaceBase(parent, run, this);

  public override int IconIndex => 28;
}
