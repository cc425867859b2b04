/*
 * Drives an OptQuest optimization from an experiment's controls, responses and constraints, then
 * turns each candidate solution OptQuest proposes into a scenario replication for the
 * experimentation context to run. Run validates the experiment parameters, registers variables,
 * objectives, requirements and linear string constraints, then calls Optimize, which calls back
 * into Evaluate and MonitorStatus. Evaluate either submits a solution through SubmitSolution or,
 * when handed null, waits for replication results and feeds response values back. CompleteSolution
 * reports finished solutions to OptQuest strictly in submission order, using the pending queue and
 * the finished list as shared state. MonitorStatus marks scenarios inactive or active once their
 * last replication is done.
 */
namespace Support
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Globalization;
    using System.IO;
    using System.Linq;
    using com.opttek.optquest;
    using ComponentExtensions;
    using GalteZa;
    using GalteZa.Extensions;

    internal class OptQuestRunner : COptQuestOptimization, IExperimentRunner
    {
        /// <summary>
        /// Passed to the base constructor as its only argument.
        /// </summary>
        private const int OptQuestLicenseKey = 0;
        private readonly ExperimentAddIn addIn;
        /// <summary>
        /// Holds -1 until the first SetEvaluate call; afterwards it is the concurrency level last
        /// given to OptQuest.
        /// </summary>
        private int evaluationCount = -1;
        /// <summary>
        /// Set once any replication comes back canceled; from then on finished solutions are still
        /// dequeued but are no longer reported to OptQuest.
        /// </summary>
        private bool canceled;
        /// <summary>
        /// Stays -1, meaning no cap, unless every included control is discrete, in which case Run
        /// stores the product of their value counts here.
        /// </summary>
        private int maxCombinations = -1;
        /// <summary>
        /// Running count of submitted solutions, used only for trace output.
        /// </summary>
        private int runningSolutions;
        private IExperimentationContext context;
        /// <summary>
        /// Maps an OptQuest iteration number to its scenario, so that every replication of one
        /// iteration shares one scenario.
        /// </summary>
        private Dictionary<int, IScenario> scenarios = new Dictionary<int, IScenario>();
        private bool isSingleObjective;
        private bool isWeightedObjective;
        private bool isPatternFrontier;
        /// <summary>
        /// These three maps are keyed by response name and let Evaluate find which OptQuest items a
        /// response value must be written to.
        /// </summary>
        private Dictionary<string, COptQuestUserControlledVariable> responseVariables = new Dictionary<string, COptQuestUserControlledVariable>();
        private Dictionary<string, COptQuestUserControlledObjective> responseObjectives = new Dictionary<string, COptQuestUserControlledObjective>();
        private Dictionary<string, COptQuestRequirement> responseRequirements = new Dictionary<string, COptQuestRequirement>();
        private Dictionary<string, COptQuestStringConstraint> stringConstraints = new Dictionary<string, COptQuestStringConstraint>();
        /// <summary>
        /// Solutions in the order they were handed to OptQuest's evaluation path; CompleteSolution
        /// releases them only from the front.
        /// </summary>
        private Queue<COptQuestSolution> pendingSolutions = new Queue<COptQuestSolution>();
        /// <summary>
        /// Solutions that finished ahead of an earlier pending one, each paired with whether it
        /// must be rejected.
        /// </summary>
        private List<Tuple<COptQuestSolution, bool>> finishedSolutions = new List<Tuple<COptQuestSolution, bool>>();

        internal OptQuestRunner(ExperimentAddIn addIn) : base(OptQuestLicenseKey)
        {
            this.addIn = addIn;
        }

        /// <summary>
        /// Caps the requested count at the number of distinct discrete combinations, so OptQuest is
        /// never asked to run more solutions at once than exist. The first call sets the level
        /// directly. Later calls only raise it, one step per SetEvaluate call, and a lower request
        /// is ignored. For example, with a level of 4 and a request of 6, SetEvaluate is called
        /// with 5 and then 6.
        /// </summary>
        private void SetSimultaneousEvaluations(int count)
        {
            if (this.maxCombinations >= 1)
            {
                count = Math.Min(count, this.maxCombinations);
            }
            if (this.evaluationCount == -1)
            {
                this.evaluationCount = count;
                base.SetEvaluate(count);
            }
            else
            {
                while (count > this.evaluationCount)
                {
                    this.evaluationCount++;
                    base.SetEvaluate(this.evaluationCount);
                }
            }
        }

        /// <summary>
        /// Multiplies the running combination count by a factor, treating a null count as 1. Any
        /// overflow saturates at int.MaxValue. Because every caller passes a factor of at least 1,
        /// a saturated count stays at int.MaxValue. For example, three lists of 10 values give 1 ×
        /// 10 × 10 × 10 = 1000.
        /// </summary>
        private int MultiplyCombinations(int? current, int factor)
        {
            int num = 1;
            try
            {
                checked
                {
                    num = (current ?? 1) * factor;
                }
            }
            catch (OverflowException)
            {
                num = 0x7fffffff;
            }
            catch (Exception)
            {
                num = 0x7fffffff;
            }
            return num;
        }

        /// <summary>
        /// Builds the whole optimization model and runs it to completion. Validation happens before
        /// OptQuest is started, so any invalid setting throws InvalidOperationException without
        /// creating scenarios. Scenarios are created lazily during Optimize through GetScenario.
        /// </summary>
        public void Run(IExperimentationContext experimentationContext)
        {
            COptQuestMultiObjective multiObjective;
            bool hasPrimaryResponse;
            this.context = experimentationContext;
            IExperimentParameter minReplicationsParameter = this.context.Experiment.Parameters["Min Replications"];
            IExperimentParameter maxReplicationsParameter = this.context.Experiment.Parameters["Max Replications"];
            IExperimentParameter maxScenariosParameter = this.context.Experiment.Parameters["Max Scenarios"];
            IExperimentParameter confidenceLevelParameter = this.context.Experiment.Parameters["Confidence Level"];
            IExperimentParameter relativeErrorParameter = this.context.Experiment.Parameters["Relative Error"];
            IExperimentParameter objectiveTypeParameter = this.context.Experiment.Parameters["Objective Type"];
            // Integer parameters are parsed with the invariant culture, so malformed text throws
            // FormatException here, before any model is built.
            int minReplications = int.Parse(minReplicationsParameter.Value, NumberStyles.Integer, CultureInfo.InvariantCulture);
            int maxReplications = int.Parse(maxReplicationsParameter.Value, NumberStyles.Integer, CultureInfo.InvariantCulture);
            int maxScenarios = int.Parse(maxScenariosParameter.Value, NumberStyles.Integer, CultureInfo.InvariantCulture);
            int confidenceLevel = ExperimentAddIn.IndexOfConfidenceLevel(confidenceLevelParameter.Value);
            double relativeError = double.Parse(relativeErrorParameter.Value, NumberStyles.Any, CultureInfo.InvariantCulture);
            int controlCount = 0;
            int constraintCount = 0;
            bool allDiscrete = true;
            int? combinationCount = null;
            // Both values equal to 1 means no replications. Any other pair is rejected unless Min
            // is above 1 and below Max. For example, 1/5 and 3/3 throw, while 1/1 and 2/5 pass.
            if (((minReplications != 1) || (maxReplications != 1)) && ((minReplications == 1) || (minReplications >= maxReplications)))
            {
                throw new InvalidOperationException(string.Format("When running replication-based optimization, Min Replications must be greater than 1 (current value is {0}), and Max Replications must be greater than Min Replications (current value is {1})", minReplications, maxReplications));
            }
            // Only controls whose "Include in Optimization" parameter is exactly "Yes" become
            // OptQuest variables; the others are skipped silently.
            foreach (IExperimentControl control in this.context.Experiment.Controls)
            {
                IExperimentParameter includeParameter = control.Parameters["Include in Optimization"];
                if ((includeParameter == null) || (includeParameter.Value != "Yes"))
                {
                    continue;
                }
                // An empty name is rejected by this check as well as a name that starts with a
                // digit.
                if ((control.Name.Length == 0) || char.IsNumber(control.Name[0]))
                {
                    throw new InvalidOperationException(string.Format("The control '{0}' has an invalid OptQuest variable name. OptQuest variable names cannot start with numbers.", control.Name));
                }
                if ((control.Type == ExperimentControlType.DiscreteList) || (control.Type == ExperimentControlType.Enumeration))
                {
                    // List and enumeration controls become an index variable from 0 to count − 1
                    // in steps of 1. SubmitSolution maps that index back to PossibleValues. A
                    // control with no possible values is not counted at all.
                    if (control.PossibleValues.Length > 0)
                    {
                        COptQuestDesignVariable designVariable = new COptQuestDesignVariable(control.Name, 0.0, control.PossibleValues.Length - 1, 1.0);
                        this.AddVariableIfMissing(designVariable);
                        controlCount++;
                        combinationCount = new int?(this.MultiplyCombinations(combinationCount, control.PossibleValues.Length));
                    }
                }
                else if (control.Type == ExperimentControlType.Boolean)
                {
                    COptQuestBinaryVariable binaryVariable = new COptQuestBinaryVariable(control.Name);
                    this.AddVariableIfMissing(binaryVariable);
                    controlCount++;
                    combinationCount = new int?(this.MultiplyCombinations(combinationCount, 2));
                }
                else
                {
                    IExperimentParameter minimumParameter = control.Parameters["Minimum Value"];
                    IExperimentParameter maximumParameter = control.Parameters["Maximum Value"];
                    IExperimentParameter incrementParameter = control.Parameters["Increment"];
                    // A range control missing any of its three parameters, or with an unparsable
                    // minimum or maximum, is skipped and does not count toward controlCount.
                    if (((minimumParameter != null) && (maximumParameter != null)) && (incrementParameter != null))
                    {
                        double value;
                        double increment = double.NaN;
                        if (double.TryParse(minimumParameter.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double lower) && double.TryParse(maximumParameter.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double upper))
                        {
                            // An unparsable increment leaves TryParse's result of 0, which is then
                            // turned into NaN like an explicit 0, meaning no increment.
                            double.TryParse(incrementParameter.Value, NumberStyles.Any, CultureInfo.InvariantCulture, out increment);
                            if (increment == 0.0)
                            {
                                increment = double.NaN;
                            }
                            if (lower > upper)
                            {
                                throw new InvalidOperationException(string.Format("The lower limit of {1} on control '{0}' is larger than its upper limit of {2}", control.Name, lower, upper));
                            }
                            switch (control.Type)
                            {
                                case ExperimentControlType.IntegerList:
                                    {
                                        // An increment other than 1 makes a discrete variable. The
                                        // upper bound is pulled down to the last reachable step.
                                        // For example, lower 0, upper 10 and increment 3 give 10 −
                                        // (10 % 3) = 9.
                                        if (!double.IsNaN(increment) && (increment != 1.0))
                                        {
                                            upper -= (upper - lower) % increment;
                                            COptQuestDiscreteVariable discreteVariable = new COptQuestDiscreteVariable(control.Name, lower, upper, increment);
                                            this.AddVariableIfMissing(discreteVariable);
                                        }
                                        else
                                        {
                                            COptQuestIntegerVariable integerVariable = new COptQuestIntegerVariable(control.Name, lower, upper);
                                            this.AddVariableIfMissing(integerVariable);
                                        }
                                        controlCount++;
                                        int num = 0;
                                        // Counts values from lower to upper with an integer step
                                        // of at least 1. With 0, 9 and step 3 it counts 0, 3, 6
                                        // and 9, which gives 4.
                                        int step = double.IsNaN(increment) ? 1 : Math.Max(1, (int)increment);
                                        int integerValue = (int)lower;
                                        while (integerValue <= (int)upper)
                                        {
                                            num++;
                                            integerValue += step;
                                        }
                                        if (num > 0)
                                        {
                                            combinationCount = new int?(this.MultiplyCombinations(combinationCount, num));
                                        }
                                        break;
                                    }

                                // A real control with no increment is continuous. This clears
                                // allDiscrete, so no combination cap is applied later.
                                case ExperimentControlType.RealList:
                                    if (!double.IsNaN(increment))
                                    {
                                        COptQuestDiscreteVariable discreteVariable = new COptQuestDiscreteVariable(control.Name, lower, upper, increment);
                                        this.AddVariableIfMissing(discreteVariable);
                                    }
                                    else
                                    {
                                        COptQuestContinuousVariable continuousVariable = new COptQuestContinuousVariable(control.Name, lower, upper);
                                        this.AddVariableIfMissing(continuousVariable);
                                        allDiscrete = false;
                                    }
                                    controlCount++;
                                    if (!double.IsNaN(increment))
                                    {
                                        // For example, lower 0, upper 1 and increment 0.25 give 0,
                                        // 0.25, 0.5, 0.75 and 1.0, a count of 5.
                                        int num2 = 0;
                                        value = lower;
                                        // The increment is added repeatedly as a floating-point
                                        // value, so rounding can change the count near the upper
                                        // bound. The step size is used regardless of the
                                        // increment's sign.
                                        while (value <= upper)
                                        {
                                            num2++;
                                            value += Math.Abs(increment);
                                        }
                                        if (num2 > 0)
                                        {
                                            combinationCount = new int?(this.MultiplyCombinations(combinationCount, num2));
                                        }
                                    }
                                    break;
                            }
                        }
                    }
                }
            }
            if (controlCount == 0)
            {
                throw new InvalidOperationException("No controls are available for use by the OptQuest add-in. At least one control must be set to 'Include in Optimization', and it must have valid Minimum, Maximum, and optional Increment values.");
            }
            // The objective type is matched case-insensitively against three names. The container
            // is a frontier only for Pattern Frontier; otherwise it is weighted.
            this.isSingleObjective = ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(objectiveTypeParameter.Value, "Single Objective");
            this.isWeightedObjective = ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(objectiveTypeParameter.Value, "Multi-Objective Weighted");
            this.isPatternFrontier = ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(objectiveTypeParameter.Value, "Pattern Frontier");
            multiObjective = null;
            if (this.isPatternFrontier)
            {
                multiObjective = new COptQuestFrontierMultiObjective();
            }
            else
            {
                multiObjective = new COptQuestWeightedMultiObjective();
            }
            this.AddObjective(multiObjective);
            // Validation above ensures that replications are on only when Min is above 1 and Max
            // is above Min.
            bool useReplications = (minReplications > 1) || (maxReplications > 1);
            this.SetUseReplications(useReplications);
            if (useReplications)
            {
                if (minReplications == 1)
                {
                    minReplications = 2;
                    this.context.WriteLogMessage(string.Format("Adjusting {1} to {0} for this run. To disable replication-based optimization, set both {1} and {2} to 1.", minReplications, "Min Replications", "Max Replications"));
                }
                this.SetMinimumReplications(minReplications);
                this.SetMaximumReplications(maxReplications);
            }
            hasPrimaryResponse = false;
            // Every response becomes a user-controlled variable so that its value can be written
            // back after each run. Lower and upper bounds that are not infinite become a dual,
            // upper-only or lower-only requirement.
            foreach (IExperimentResponse response in this.context.Experiment.Responses)
            {
                // An empty response name passes this check, unlike an empty control name.
                if ((response.Name.Length >= 1) && char.IsNumber(response.Name[0]))
                {
                    throw new InvalidOperationException(string.Format("The response '{0}' has an invalid OptQuest variable name. OptQuest variable names cannot start with numbers.", response.Name));
                }
                COptQuestUserControlledVariable responseVariable = new COptQuestUserControlledVariable(response.Name);
                this.responseVariables.Add(response.Name, responseVariable);
                // Controls are registered first, so a response that shares a control's name keeps
                // the control's variable registered in OptQuest. The response's variable is still
                // stored in responseVariables.
                this.AddVariableIfMissing(responseVariable);
                COptQuestRequirement requirement = null;
                if (!double.IsPositiveInfinity(response.UpperBound) && !double.IsNegativeInfinity(response.LowerBound))
                {
                    requirement = new COptQuestDualRequirement(response.Name, response.LowerBound, response.UpperBound);
                }
                else if (!double.IsPositiveInfinity(response.UpperBound))
                {
                    requirement = new COptQuestUpperRequirement(response.Name, response.UpperBound);
                }
                else if (!double.IsNegativeInfinity(response.LowerBound))
                {
                    requirement = new COptQuestLowerRequirement(response.Name, response.LowerBound);
                }
                if (requirement != null)
                {
                    this.responseRequirements.Add(response.Name, requirement);
                    this.AddRequirement(requirement);
                }
                if (this.isSingleObjective)
                {
                    // In single-objective mode, a non-primary response still becomes the objective
                    // when it is the only response whose Objective is not None. Every other
                    // non-primary response keeps its variable and requirement but gets no
                    // objective.
                    if (!response.Primary)
                    {
                        if ((from r in this.context.Experiment.Responses
                             where r.Objective != ResponseObjective.None
                             select r).Count<IExperimentResponse>() != 1)
                        {
                            continue;
                        }
                        if ((from r in this.context.Experiment.Responses
                             where r.Objective != ResponseObjective.None
                             select r).SingleOrDefault<IExperimentResponse>() != response)
                        {
                            continue;
                        }
                    }
                    hasPrimaryResponse = true;
                    if (response.Objective == ResponseObjective.None)
                    {
                        throw new InvalidOperationException("The Primary response must have an Objective setting of Minimize or Maximize, but it is None.");
                    }
                }
                else if (response.Objective == ResponseObjective.None)
                {
                    continue;
                }
                // Responses reaching this point become objectives, each minimized or maximized as
                // their Objective setting says.
                COptQuestUserControlledObjective objective = new COptQuestUserControlledObjective(response.Name);
                this.responseObjectives.Add(response.Name, objective);
                if (response.Objective == ResponseObjective.Minimize)
                {
                    objective.SetMinimize();
                }
                else
                {
                    objective.SetMaximize();
                }
                if (useReplications)
                {
                    // The first argument is 1 when Max Replications is above 1 and 0 otherwise.
                    // The confidence level index and relative error come from the experiment
                    // parameters.
                    objective.SetReplicationConfidence((maxReplications > 1) ? 1 : 0, confidenceLevel, relativeError);
                }
                // Single-objective mode uses the weighted container with one objective at weight
                // 1.0. Weighted mode requires each response to have a parseable "Weight"
                // parameter.
                if (this.isSingleObjective)
                {
                    ((COptQuestWeightedMultiObjective)multiObjective).AddObjective(objective, 1.0);
                }
                else if (this.isWeightedObjective)
                {
                    if (!double.TryParse(response.Parameters["Weight"].Value, NumberStyles.Any, CultureInfo.InvariantCulture, out double weight))
                    {
                        throw new InvalidOperationException(string.Format("Invalid Weight parameter on response '{0}'.", response.Name));
                    }
                    ((COptQuestWeightedMultiObjective)multiObjective).AddObjective(objective, weight);
                }
                else if (this.isPatternFrontier)
                {
                    ((COptQuestFrontierMultiObjective)multiObjective).AddObjective(objective);
                }
            }
            // These checks run after every response is processed, so an experiment with no usable
            // objective fails here rather than during optimization.
            if (this.isSingleObjective && !hasPrimaryResponse)
            {
                throw new InvalidOperationException("No response is selected as the experiment's primary response.");
            }
            if (this.isWeightedObjective && (multiObjective.GetObjectiveCount() == 0))
            {
                throw new InvalidOperationException("At least one response must have its Objective set to Minimize or Maximize when the experiment's Objective Type is set to Multi-Objective Weighted");
            }
            if (this.isPatternFrontier && (multiObjective.GetObjectiveCount() == 0))
            {
                throw new InvalidOperationException("At least one response must have its Objective set to Minimize or Maximize when the experiment's Objective Type is set to Pattern Frontier");
            }
            foreach (IExperimentConstraint constraint in this.context.Experiment.Constraints)
            {
                // Constraints with an empty expression are ignored. Those with text must give at
                // least one finite bound.
                if (!string.IsNullOrEmpty(constraint.Expression))
                {
                    if (double.IsPositiveInfinity(constraint.UpperBound) && double.IsNegativeInfinity(constraint.LowerBound))
                    {
                        throw new InvalidOperationException(string.Format("Constraint '{0}' must specify at least one limit (an upper or lower bound)", constraint.Name));
                    }
                    // The constraint is added to OptQuest before its expression is checked. Any
                    // COptQuestException from the check becomes an InvalidOperationException,
                    // carrying OptQuest's message when it has one.
                    COptQuestStringConstraint stringConstraint = this.CreateStringConstraint(constraint);
                    if (stringConstraint != null)
                    {
                        this.AddConstraint(stringConstraint);
                        try
                        {
                            stringConstraint.CheckExpression();
                        }
                        catch (COptQuestException exception)
                        {
                            string message = exception.getMessage();
                            if (!string.IsNullOrWhiteSpace(message))
                            {
                                throw new InvalidOperationException("OptQuest rejected the constraint with the following error message: " + Environment.NewLine + message);
                            }
                            throw new InvalidOperationException("OptQuest rejected the constraint but did not provide a reason");
                        }
                        // Only linear constraints are accepted, which matches turning off
                        // nonlinear handling before optimizing.
                        if (!stringConstraint.IsLinear())
                        {
                            throw new InvalidOperationException(string.Format(MessageCatalog2.NonlinearConstraintMessage, constraint.Name));
                        }
                        this.stringConstraints.Add(constraint.Name, stringConstraint);
                        constraintCount++;
                    }
                }
            }
            // Without a license, more than two included controls or constraints throws, and the
            // scenario limit is capped at 20.
            if (!this.addIn.IsLicensed())
            {
                if ((controlCount > 2) || (constraintCount > 2))
                {
                    throw new InvalidOperationException(MessageCatalog2.UnlicensedLimitMessage);
                }
                maxScenarios = Math.Min(maxScenarios, 20);
            }
            // Existing scenarios are cleared, so the scenario map only ever holds scenarios
            // created by this run.
            this.context.Experiment.Scenarios.Clear();
            base.SetHandleNonLinear(false);
            base.SetMaximumIterations(maxScenarios);
            // The combination cap is stored before the first SetSimultaneousEvaluations call so
            // that this call already honours it.
            if (allDiscrete && combinationCount.HasValue)
            {
                this.maxCombinations = combinationCount.Value;
            }
            this.SetSimultaneousEvaluations(this.context.NumberOfSimultaneousReplications);
            this.StartDebugLogging();
            try
            {
                // Optimize blocks while OptQuest repeatedly calls Evaluate and MonitorStatus.
                // After it returns, four termination codes get the add-in's own log text. Any
                // other code keeps OptQuest's string, and a null string is not logged.
                base.Optimize();
                int terminationReason = this.GetTerminationReason();
                string terminationReasonString = this.GetTerminationReasonString();
                switch (terminationReason)
                {
                    case 8:
                        {
                            terminationReasonString = "The optimization was canceled by the user.";
                            break;
                        }
                    case 5:
                        {
                            terminationReasonString = "The optimization stopped because all scenarios have been generated.";
                            break;
                        }
                    case 6:
                        {
                            terminationReasonString = string.Format("The optimization stopped due to MaxScenarios limit of {0}, or enough scenarios failed that OptQuest gave up.", maxScenarios);
                            break;
                        }
                    case 12:
                        {
                            terminationReasonString = "The optimization stopped because no scenarios can be generated that satisfy the constraints.";
                            break;
                        }
                }
                if (terminationReasonString != null)
                {
                    this.context.WriteLogMessage(terminationReasonString);
                }
            }
            catch (COptQuestException exception)
            {
                // On an OptQuest failure, the termination string and exception message are logged
                // when not blank. The rethrown exception carries the exception message, or the
                // termination string if that message is null.
                string str3 = this.GetTerminationReasonString();
                if (!string.IsNullOrWhiteSpace(str3))
                {
                    this.context.WriteLogMessage(str3);
                }
                string str4 = exception.getMessage();
                if (!string.IsNullOrWhiteSpace(str4))
                {
                    this.context.WriteLogMessage(str4);
                }
                throw new DorvetecRuntimeException(str4 ?? str3);
            }
            finally
            {
                // Runs on every exit path so that any debug log files opened before Optimize are
                // closed.
                this.StopDebugLogging();
            }
        }

        /// <summary>
        /// Marked Conditional, so calls to this method and to StopDebugLogging are compiled in only
        /// for DEBUG builds. It writes the setup and solution logs to the user's Documents folder.
        /// </summary>
        [Conditional("DEBUG")]
        private void StartDebugLogging()
        {
            this.LogSetup(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DebugOptQuestSetup.xml"));
            this.LogSolutions(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments), "DebugOptQuestSolutions.csv"));

        }

        [Conditional("DEBUG")]
        private void StopDebugLogging()
        {
            this.CloseSolutionLog();
            this.CloseLogSetupFile();
        }

        /// <summary>
        /// Adds a variable only if none with the same name exists, so the first registration for a
        /// name wins.
        /// </summary>
        private void AddVariableIfMissing(COptQuestVariable variable)
        {
            if (this.GetVariable(variable.GetName()) == null)
            {
                this.AddVariable(variable);
            }
        }

        /// <summary>
        /// A non-null solution is either rejected at once or submitted for simulation. A rejected
        /// one is still queued first so that it is reported in order with the others. A null
        /// solution makes this call wait on replication results until CompleteSolution reports at
        /// least one solution to OptQuest. After a cancel, it keeps waiting until every pending
        /// solution has drained, then stops the optimization.
        /// </summary>
        public override void Evaluate(COptQuestSolution solution)
        {
            if (solution != null)
            {
                if (solution.IsRejected())
                {
                    this.pendingSolutions.Enqueue(solution);
                    this.CompleteSolution(solution, true);
                }
                else
                {
                    this.SubmitSolution(solution);
                }
            }
            else
            {
                do
                {
                    // Each result is recorded in the context before its values are copied into the
                    // solution stored as the replication's user state.
                    IReplicationResults results = this.context.WaitForResults();
                    if (results != null)
                    {
                        this.context.RecordReplicationResults(results);
                        if (results.Status == ExperimentationStatus.Succeeded)
                        {
                            COptQuestSolution userState = results.UserState as COptQuestSolution;
                            // One response value can feed up to three OptQuest items: its
                            // variable, its objective and its requirement.
                            foreach (IExperimentResponse response in results.Responses)
                            {
                                double responseValueFor = results.GetResponseValueFor(response);
                                if (this.responseVariables.ContainsKey(response.Name))
                                {
                                    COptQuestUserControlledVariable variable = this.responseVariables[response.Name];
                                    userState.SetVariableValue(variable, responseValueFor);
                                }
                                if (this.responseObjectives.ContainsKey(response.Name))
                                {
                                    COptQuestUserControlledObjective objective = this.responseObjectives[response.Name];
                                    userState.SetObjectiveValue(objective, responseValueFor);
                                }
                                if (this.responseRequirements.ContainsKey(response.Name))
                                {
                                    COptQuestRequirement requirement = this.responseRequirements[response.Name];
                                    userState.SetRequirementValue(requirement, responseValueFor);
                                }
                            }
                            // Returns control to OptQuest only when at least one solution was
                            // actually reported. A result that finishes behind an unfinished
                            // earlier solution keeps this loop waiting.
                            if (this.CompleteSolution(userState, false) && !this.canceled)
                            {
                                return;
                            }
                        }
                        else if (results.Status == ExperimentationStatus.Canceled)
                        {
                            // Cancellation is latched here. The solution is still completed so
                            // that the pending queue can drain.
                            this.canceled = true;
                            COptQuestSolution canceledSolution = results.UserState as COptQuestSolution;
                            this.CompleteSolution(canceledSolution, false);
                        }
                        else if (results.Status == ExperimentationStatus.Failed)
                        {
                            COptQuestSolution failedSolution = results.UserState as COptQuestSolution;
                            Trace.WriteLine(string.Format("Evaluate() rejecting solution for scenario '{0}' replication {1} due to Status == ExperimentationStatus.Failed\n", results.ScenarioName, results.ReplicationNumber));
                            // A failed replication is reported to OptQuest as a rejected solution
                            // rather than one with response values.
                            if (this.CompleteSolution(failedSolution, true) && !this.canceled)
                            {
                                return;
                            }
                        }
                    }
                }
                while (!this.canceled || (this.pendingSolutions.Count != 0));
                this.StopOptimization();
            }
        }

        /// <summary>
        /// Writes the solution's variable values into the controls of its iteration's scenario,
        /// then submits one replication. Response variables are skipped because their values come
        /// back from the simulation. The solution is passed as user state, so Evaluate can recover
        /// it from the results.
        /// </summary>
        private void SubmitSolution(COptQuestSolution solution)
        {
            IScenario x = this.GetScenario(solution);
            foreach (IExperimentControl control in this.context.Experiment.Controls)
            {
                double variableValue;
                COptQuestVariable variable = base.GetVariable(control.Name);
                if (((variable != null) && !(variable is COptQuestUserControlledVariable)) && (variable != null))
                {
                    variableValue = solution.GetVariableValue(variable);
                    switch (control.Type)
                    {
                        case ExperimentControlType.IntegerList:
                        case ExperimentControlType.RealList:
                            x.SetControlValue(control, variableValue.ToString(CultureInfo.InvariantCulture));
                            break;

                        case ExperimentControlType.Boolean:
                            {
                                string str = variableValue.ToString(CultureInfo.InvariantCulture);
                                // A binary variable value of 1 formats as "1" and maps to "True";
                                // any other value maps to "False".
                                x.SetControlValue(control, (str == "1") ? "True" : "False");
                                break;
                            }
                        case ExperimentControlType.DiscreteList:
                        case ExperimentControlType.Enumeration:
                            {
                                // The variable's value is used as an index into the control's
                                // possible values, matching the 0-based range set up in Run.
                                string possibleValue = control.PossibleValues[(int)variableValue];
                                x.SetControlValue(control, possibleValue);
                                break;
                            }
                    }
                }
            }
            // The solution is queued before the replication is submitted, so its position in the
            // queue is fixed by submission order.
            this.pendingSolutions.Enqueue(solution);
            int replication = solution.GetReplication();
            // With replications on, the scenario's required count grows to the highest replication
            // number OptQuest has asked for.
            if (base.GetUseReplications() && (replication > x.ReplicationsRequired))
            {
                x.ReplicationsRequired = replication;
            }
            this.context.SubmitReplication(x, replication, solution);
            Trace.WriteLine(string.Format("OptQuest: {0} solutions running", ++this.runningSolutions));
        }

        /// <summary>
        /// Records one finished solution, then releases solutions from the front of the pending
        /// queue for as long as each has a finished entry, preserving submission order. For
        /// example, if solutions A, B and C are pending and B finishes first, nothing is released.
        /// When A finishes later, A and B are both released and the method returns true. Once
        /// canceled, released solutions are dropped without calling EvaluateComplete.
        /// </summary>
        private bool CompleteSolution(COptQuestSolution solution, bool rejected = false)
        {
            Trace.WriteLine(string.Format("OptQuest: {0} solutions running", --this.runningSolutions));
            this.finishedSolutions.Add(Tuple.Create(solution, rejected));
            int count = 0;
            while (this.pendingSolutions.Count > 0)
            {
                COptQuestSolution candidate = this.pendingSolutions.Peek();
                int index = this.finishedSolutions.FindIndex(t => t.Item1 == candidate);
                if (index < 0)
                {
                    break;
                }
                this.pendingSolutions.Dequeue();
                bool item = this.finishedSolutions[index].Item2;
                this.finishedSolutions.RemoveAt(index);
                if (!this.canceled)
                {
                    // The rejection flag is applied just before EvaluateComplete, so OptQuest
                    // receives each solution in its final state.
                    if (item)
                    {
                        candidate.RejectSolution();
                    }
                    base.EvaluateComplete(candidate);
                }
                count++;
            }
            return count > 0;
        }

        /// <summary>
        /// Called by OptQuest as solutions are monitored. It first raises concurrency if the
        /// context now allows more simultaneous replications. Scenario activity is changed only
        /// after a solution's last replication, or on every call when replications are off.
        /// </summary>
        public override void MonitorStatus(COptQuestSolution solution)
        {
            base.MonitorStatus(solution);
            this.SetSimultaneousEvaluations(this.context.NumberOfSimultaneousReplications);
            bool IsReplicationLast = base.GetUseReplications() ? solution.IsLastReplication() : true;
            // An infeasible solution deactivates its scenario. Each failing requirement and string
            // constraint is written to the trace.
            if (IsReplicationLast && !solution.IsFeasible())
            {
                IScenario scenario = this.GetScenario(solution);
                scenario.Active = false;
                Trace.WriteLine(string.Format("Solution '{0}' is infeasible.", scenario.Name));
                foreach (KeyValuePair<string, COptQuestRequirement> pair in this.responseRequirements)
                {
                    if (!solution.IsFeasible(pair.Value))
                    {
                        Trace.WriteLine("Requirement " + pair.Key + " has value " + solution.GetRequirementValue(pair.Value).ToString() + ".");
                    }
                }
                int stringConstraintCount = this.GetNumberOfStringConstraints();
                for (int i = 0; i < stringConstraintCount; i++)
                {
                    COptQuestStringConstraint constraint = this.GetStringConstraint(i);
                    if (!solution.IsConstraintFeasible(constraint))
                    {
                        Trace.WriteLine("Constraint '" + constraint.GetEquation() + "' is infeasible.");
                    }
                }
            }
            if (IsReplicationLast && solution.IsFeasible())
            {
                // For Pattern Frontier, every scenario whose replications are all completed
                // becomes active exactly when it is on the current frontier. Scenarios still
                // running are left alone.
                if (this.isPatternFrontier)
                {
                    HashSet<IScenario> set = new HashSet<IScenario>(from s in this.GetPatternFrontier()
                                                                    select this.GetScenario(s));
                    foreach (IScenario frontierCandidate in this.context.Experiment.Scenarios)
                    {
                        if (frontierCandidate.ReplicationsCompleted == frontierCandidate.ReplicationsRequired)
                        {
                            frontierCandidate.Active = set.Contains(frontierCandidate);
                        }
                    }
                }
                else if (this.isWeightedObjective)
                {
                    // For the weighted objective type, only the best solution's scenario stays
                    // active among fully replicated scenarios. The single-objective type does not
                    // set this flag, so it changes no scenario here.
                    COptQuestSolution bestSolution = this.GetBestSolution();
                    IScenario bestScenario = this.GetScenario(bestSolution);
                    foreach (IScenario otherScenario in this.context.Experiment.Scenarios)
                    {
                        if (otherScenario.ReplicationsCompleted == otherScenario.ReplicationsRequired)
                        {
                            otherScenario.Active = otherScenario == bestScenario;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Returns the scenario for a solution's iteration, creating it on first use. Names are
        /// zero-padded to at least three digits, so iteration 7 gives "007" and 1234 gives "1234".
        /// A new scenario starts with the minimum replication count, or 1 when replications are
        /// off.
        /// </summary>
        private IScenario GetScenario(COptQuestSolution solution)
        {
            IScenario scenario;
            int iteration = solution.GetIteration();
            if (!this.scenarios.TryGetValue(iteration, out scenario))
            {
                string name = string.Format("{0:000}", solution.GetIteration());
                scenario = this.context.Experiment.Scenarios.Create(name);
                scenario.ReplicationsRequired = base.GetUseReplications() ? this.GetMinimumReplications() : 1;
                this.scenarios.Add(iteration, scenario);
            }
            return scenario;
        }

        /// <summary>
        /// Wraps the expression in its finite bounds. For example, lower 0, upper 10 and expression
        /// "A + B" give "0 &lt;= A + B &lt;= 10". It returns null when the expression is empty or
        /// neither bound is finite, and Run skips a null result.
        /// </summary>
        private COptQuestStringConstraint CreateStringConstraint(IExperimentConstraint constraint)
        {
            string expression = this.TranslateExpression(constraint.Expression);
            if (string.IsNullOrEmpty(expression))
            {
                return null;
            }
            bool flag = false;
            if (!double.IsNegativeInfinity(constraint.LowerBound))
            {
                flag = true;
                // The bounds are formatted with the invariant culture, matching the invariant
                // parsing used elsewhere.
                expression = constraint.LowerBound.ToString(CultureInfo.InvariantCulture) + " <= " + expression;
            }
            if (!double.IsPositiveInfinity(constraint.UpperBound))
            {
                flag = true;
                expression = expression + " <= " + constraint.UpperBound.ToString(CultureInfo.InvariantCulture);
            }
            if (!flag)
            {
                return null;
            }
            return new COptQuestStringConstraint(constraint.Name, expression);
        }

        /// <summary>
        /// Returns the expression unchanged, so constraints reach OptQuest exactly as written in
        /// the experiment.
        /// </summary>
        private string TranslateExpression(string expression)
        {
            return expression;
        }
    }
}
