/*
 * Defines the neural network element type. The constructor builds seven root property definitions
 * and adds them to the root group in a fixed order: a model reference, a repeating group of input
 * expressions, an untrained predicted value expression, two repeating trigger groups that each
 * pair an event name with a condition, and the actual value and training key expressions.
 * NeuralNetworkElement.BindPropertyInstanceReferences reads the instances back by position with
 * matching casts, so this order and the binding order must change together. Elements are
 * NeuralNetworkElement, and the run space type is NeuralSeizeLogic, which both element functions
 * cast their element to.
 */
using System;
using Bindings;
using Calendars;
using Constraints;
using Experimentation;
using Expressions2;
using Localization;
using LogExpressions;
using ModelElements;
using Properties;
using Routing;
using Dorvetec.Containers;
using Dorvetec.DorvetecEnums;
using Storage;
using ElementDefinition = Hosting.ElementDefinition;
using ExecutionContext = Calendars.ExecutionContext;

namespace App.Inventory
{
  /// <summary>
  /// The NeuralNetworkDefinition holds the property definitions of the neural network element
  /// and provides its element functions.
  /// </summary>
  internal class NeuralNetworkDefinition : ElementDefinition
  {
    /// <summary>
    /// Constructor
    /// </summary>
    /// <param name="services"></param>
    public NeuralNetworkDefinition(ServiceContainer services) : base("NeuralNetwork", services)
    {
      SetDescription(ResourceStrings.ElementDescriptionNeuralNetwork);

      ModelReferenceProperty modelNameDefinition = new ModelReferenceProperty("NeuralNetworkModelName")
      {
        DisplayName = ResourceStrings.NeuralNetworkNeuralNetworkModelNameDisplayName(),
        Description = ResourceStrings.NeuralNetworkNeuralNetworkModelNameDescription(),
        CategoryName = ResourceStrings.CategoryName_BasicLogic,
        DefaultString = string.Empty,
        RequiredValue = false
      };

      // Each row holds one expression column, which defaults to "0.0" for new rows.
      RepeatingPropertyDefinition inputValueExpressionsDefinition = new RepeatingPropertyDefinition("InputValueExpressions", this)
      {
        DisplayName = ResourceStrings.NeuralNetworkInputValueExpressionsDisplayName(),
        Description = ResourceStrings.NeuralNetworkInputValueExpressionsDescription(),
        CategoryName = ResourceStrings.CategoryName_BasicLogic,
        RequiredValue = false
      };
      ExpressionProperty inputValueExpressionDefinition = new ExpressionProperty("InputValueExpression")
      {
        DisplayName = ResourceStrings.NeuralNetworkInputValueExpressionDisplayName(),
        Description = ResourceStrings.NeuralNetworkInputValueExpressionDescription(),
        CategoryName = ResourceStrings.CategoryName_BasicLogic,
        DefaultString = "0.0"
      };
      inputValueExpressionsDefinition.Definitions.Add(inputValueExpressionDefinition);

      // Defaults to Random.Uniform(0,1) instead of a constant.
      ExpressionProperty untrainedPredictedValueExpressionDefinition = new ExpressionProperty("UntrainedPredictedValueExpression")
      {
        DisplayName = ResourceStrings.NeuralNetworkUntrainedPredictedValueExpressionDisplayName(),
        Description = ResourceStrings.NeuralNetworkUntrainedPredictedValueExpressionDescription(),
        CategoryName = ResourceStrings.CategoryName_BasicLogic,
        DefaultString = "Random.Uniform(0,1)"
      };

      // Each row pairs an event name with a condition; both start empty and are optional.
      RepeatingPropertyDefinition saveInputsTriggersDefinition = new RepeatingPropertyDefinition("SaveInputsTriggers", this)
      {
        DisplayName = ResourceStrings.NeuralNetworkSaveInputsTriggersDisplayName(),
        Description = ResourceStrings.NeuralNetworkSaveInputsTriggersDescription(),
        CategoryName = ResourceStrings.CategoryName_TrainingDataRecording,
        RequiredValue = false
      };
      StringProperty saveInputsTriggeringEventNameDefinition = new StringProperty("SaveInputsTriggeringEventName")
      {
        DisplayName = ResourceStrings.NeuralNetworkSaveInputsTriggeringEventNameDisplayName(),
        Description = ResourceStrings.NeuralNetworkSaveInputsTriggeringEventNameDescription(),
        CategoryName = ResourceStrings.CategoryName_SaveInputsTrigger,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      ExpressionProperty saveInputsTriggerConditionDefinition = new ExpressionProperty("SaveInputsTriggerCondition")
      {
        DisplayName = ResourceStrings.NeuralNetworkSaveInputsTriggerConditionDisplayName(),
        Description = ResourceStrings.NeuralNetworkSaveInputsTriggerConditionDescription(),
        CategoryName = ResourceStrings.CategoryName_SaveInputsTrigger,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      saveInputsTriggersDefinition.Definitions.Add(saveInputsTriggeringEventNameDefinition);
      saveInputsTriggersDefinition.Definitions.Add(saveInputsTriggerConditionDefinition);

      // Has the same row layout as the save-inputs triggers: an optional event name and an
      // optional condition.
      RepeatingPropertyDefinition saveActualTriggersDefinition = new RepeatingPropertyDefinition("SaveActualTriggers", this)
      {
        DisplayName = ResourceStrings.NeuralNetworkSaveActualTriggersDisplayName(),
        Description = ResourceStrings.NeuralNetworkSaveActualTriggersDescription(),
        CategoryName = ResourceStrings.CategoryName_TrainingDataRecording,
        RequiredValue = false
      };
      StringProperty saveActualTriggeringEventNameDefinition = new StringProperty("SaveActualTriggeringEventName")
      {
        DisplayName = ResourceStrings.NeuralNetworkSaveActualTriggeringEventNameDisplayName(),
        Description = ResourceStrings.NeuralNetworkSaveActualTriggeringEventNameDescription(),
        CategoryName = ResourceStrings.CategoryName_SaveActualTrigger,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      ExpressionProperty saveActualTriggerConditionDefinition = new ExpressionProperty("SaveActualTriggerCondition")
      {
        DisplayName = ResourceStrings.NeuralNetworkSaveActualTriggerConditionDisplayName(),
        Description = ResourceStrings.NeuralNetworkSaveActualTriggerConditionDescription(),
        CategoryName = ResourceStrings.CategoryName_SaveActualTrigger,
        DefaultString = string.Empty,
        RequiredValue = false
      };
      saveActualTriggersDefinition.Definitions.Add(saveActualTriggeringEventNameDefinition);
      saveActualTriggersDefinition.Definitions.Add(saveActualTriggerConditionDefinition);

      ExpressionProperty actualValueExpressionDefinition = new ExpressionProperty("ActualValueExpression")
      {
        DisplayName = ResourceStrings.NeuralNetworkActualValueExpressionDisplayName(),
        Description = ResourceStrings.NeuralNetworkActualValueExpressionDescription(),
        CategoryName = ResourceStrings.CategoryName_TrainingDataRecording,
        DefaultString = "0.0"
      };

      ExpressionProperty trainingKeyExpressionDefinition = new ExpressionProperty("TrainingKeyExpression")
      {
        DisplayName = ResourceStrings.NeuralNetworkTrainingKeyExpressionDisplayName(),
        Description = ResourceStrings.NeuralNetworkTrainingKeyExpressionDescription(),
        CategoryName = ResourceStrings.CategoryName_TrainingDataRecording,
        DefaultString = string.Empty,
        RequiredValue = false
      };

      // Position in the root group is the binding contract: index 0 after the base properties is
      // the model reference, then inputs, untrained value, the two trigger groups, actual value
      // and training key.
      GetRootPropertyGroup().Add(modelNameDefinition);
      GetRootPropertyGroup().Add(inputValueExpressionsDefinition);
      GetRootPropertyGroup().Add(untrainedPredictedValueExpressionDefinition);
      GetRootPropertyGroup().Add(saveInputsTriggersDefinition);
      GetRootPropertyGroup().Add(saveActualTriggersDefinition);
      GetRootPropertyGroup().Add(actualValueExpressionDefinition);
      GetRootPropertyGroup().Add(trainingKeyExpressionDefinition);
    }

    /// <summary>
    /// Create Instance
    /// </summary>
    /// <param name="name"></param>
    /// <returns></returns>
    public override ObjectInstance CreateInstance(string name)
    {
      // Every instance is created with Private scope.
      return new NeuralNetworkElement(this, name, ElementScope.Private);
    }
    /// <summary>
    /// Looks up the registered definition in the services and creates a new element with the given
    /// name on each call.
    /// </summary>
    public static new NeuralNetworkElement FindDefinition(string name, ServiceContainer services)
    {
      return (NeuralNetworkElement)GetDefinition<NeuralNetworkDefinition>(services).CreateInstance(name);
    }

    /// <summary>
    /// Element Type
    /// </summary>
    public override Type ElementType
    {
      get { return typeof(NeuralNetworkElement); }
    }

    /// <summary>
    /// Run Space Type
    /// </summary>
    public override Type RunSpaceType
    {
      // Both element functions below cast their element argument to this type.
      get { return typeof(NeuralSeizeLogic); }
    }

    /// <summary>
    /// IsTrained
    /// </summary>
    /// <param name="element"></param>
    /// <param name="context"></param>
    /// <returns></returns>
    [ElementFunction("IsTrained")]
    public static double IsTrained(ElementRunSpace element, ExecutionContext context)
    {
      // Returns 1 or 0 as a double; when GetNetwork returns null, the result is 0.
      return (((NeuralSeizeLogic)element).GetNetwork()?.IsTrained ?? false) ? 1 : 0;
    }

    /// <summary>
    /// PredictedValue
    /// </summary>
    /// <param name="element"></param>
    /// <param name="context"></param>
    /// <param name="arguments"></param>
    /// <returns></returns>
    [ElementFunction("PredictedValue", new[] { "object" })]
    public static double PredictedValue(ElementRunSpace element, ExecutionContext context, ExpressionValue[] arguments)
    {
      // Casts the first argument to ObjectRunSpace, so a non-object argument throws. When
      // TrainerSettings.UseExternalTrainer is false an error is reported, and the next line calls
      // Evaluate regardless of that check.
      NeuralSeizeLogic nn = (NeuralSeizeLogic)element;
      ObjectRunSpace target = (ObjectRunSpace)arguments[0].GetElement();
      if (!TrainerSettings.UseExternalTrainer)
      {
        ErrorReporter.ReportErrorInContext(context, string.Format(ResourceStrings.ErrorNeuralNetworkAIFunctionalityDisabled(), nn.HierarchicalName, target.HierarchicalName));
      }
      return nn.Evaluate(context, target);
    }
  }
}
