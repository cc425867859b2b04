/*
 * Holds the seven property instances of a neural network element and creates its NeuralSeizeLogic
 * run space. The instances are bound by position after the base class's properties, in the order
 * the definition added them, and each is exposed through a property with a private setter. The
 * private setters mean the values are assigned during binding in this class.
 */
using App.Experiments;
using Experimentation;
using LogExpressions;
using Dorvetec.DorvetecEnums;
using Storage;
using Tables;

namespace App.Inventory
{
  /// <summary>
  /// Model element of a neural network. It holds the property instances that were
  /// defined by its element definition and creates the run space of the element.
  /// </summary>
  internal class NeuralNetworkElement : ModelElement
  {
    // Private data
    private Experimentation.ObjectReferenceProperty m_modelName;
    private RepeatGroup m_inputValueExpressionsProperty;
    private NumericExpression m_untrainedPredictedValueExpression;
    private RepeatGroup m_saveInputsTriggersProperty;
    private RepeatGroup m_saveActualTriggersProperty;
    private NumericExpression m_actualValueExpression;
    private NumericExpression m_trainingKeyExpression;

    /// <summary>
    /// Returns the instance bound from the NeuralNetworkModelName position; each property below
    /// likewise returns the field its getter names.
    /// </summary>
    public Experimentation.ObjectReferenceProperty LinksTypeSource
    {
      get { return m_modelName; }
      private set { m_modelName = value; }
    }

    public RepeatGroup LinkCountExpression
    {
      get { return m_inputValueExpressionsProperty; }
      private set { m_inputValueExpressionsProperty = value; }
    }

    public NumericExpression GraphTypeSource
    {
      get { return m_untrainedPredictedValueExpression; }
      private set { m_untrainedPredictedValueExpression = value; }
    }

    public RepeatGroup LinkCostExpression
    {
      get { return m_saveInputsTriggersProperty; }
      private set { m_saveInputsTriggersProperty = value; }
    }

    public RepeatGroup FixedCostExpression
    {
      get { return m_saveActualTriggersProperty; }
      private set { m_saveActualTriggersProperty = value; }
    }

    public NumericExpression TieBreakerSource
    {
      get { return m_actualValueExpression; }
      private set { m_actualValueExpression = value; }
    }

    public NumericExpression PathUpdateExpression
    {
      get { return m_trainingKeyExpression; }
      private set { m_trainingKeyExpression = value; }
    }

    /// <summary>
    /// Constructor.
    /// </summary>
    public NeuralNetworkElement(NeuralNetworkDefinition definition, string name, ElementScope scope) : base(definition, name, scope)
    {
    }

    /// <summary>
    /// Starts where the base class stopped and reads seven instances in definition order. The casts
    /// must match that order or they throw. If the base returns 5, indexes 5 to 11 are read and 12
    /// is returned so later binding can continue.
    /// </summary>
    protected override int BindPropertyInstanceReferences(int index)
    {
      index = base.BindPropertyInstanceReferences(index);
      LinksTypeSource = (Experimentation.ObjectReferenceProperty)propertyGroup[index++];
      LinkCountExpression = (RepeatGroup)propertyGroup[index++];
      GraphTypeSource = (NumericExpression)propertyGroup[index++];
      LinkCostExpression = (RepeatGroup)propertyGroup[index++];
      FixedCostExpression = (RepeatGroup)propertyGroup[index++];
      TieBreakerSource = (NumericExpression)propertyGroup[index++];
      PathUpdateExpression = (NumericExpression)propertyGroup[index++];
      return index;
    }

    /// <summary>
    /// Each run creates a new NeuralSeizeLogic for this element.
    /// </summary>
    public override ElementRunSpace CreateElementRunSpace(ObjectRunSpace owner, ModelRun modelRun)
    {
      return new NeuralSeizeLogic(owner, modelRun, this);
    }

    public override int IconIndex
    {
      get { return 25; }
    }
  }
}
