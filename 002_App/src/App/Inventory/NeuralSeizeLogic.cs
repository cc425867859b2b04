/*
 * Runs a neural network model inside a simulation element and gathers training data for it.
 * Initialize resolves the model and sizes the shared input buffer. When the run mode and model
 * settings allow, it also subscribes handlers to two sets of events. Input events store a feature
 * vector in pendingInputs under a record key. Actual events look up the same key and add the
 * stored vector and an evaluated actual value to the model as one training record. Evaluate
 * returns NaN with no model, an expression result while untrained, and otherwise the output of a
 * lazily created inference session. Clear removes all of this state.
 */
#region Using directives
using System;
using System.Collections.Generic;

using AllocationModel;
using App.Experiments;
using Calendars;
using Descriptors;
using Expressions2;
using Localization;
using LogExpressions;
using PeriodicStatistics;
using Properties;
using Recording;
using Resources2;
using Routing;
using Storage;
using Tables;
using ExecutionContext = Calendars.ExecutionContext;
using ErrorReporter = Properties.ErrorReporter;
using PooledRunSpace = DataTable2.PooledRunSpace;
using TokenRunSpace2 = Definitions.TokenRunSpace2;
#endregion

namespace App.Inventory
{
    /// <summary>
    /// Per-run state for one neural network element. The definition is cast once in the
    /// constructor; the other fields are filled by Initialize and the event handlers, and emptied
    /// by Clear.
    /// </summary>
    class NeuralSeizeLogic
        : ElementRunSpace
    {
        #region Read-Write Properties
        /// <summary>
        /// Accessors for the resolved model. Only Initialize and Clear call the setter, so the
        /// model changes only at those two points.
        /// </summary>
        [System.Runtime.CompilerServices.SpecialName]
        public NeuralNetworkModel GetNetwork() { return this.network; }
        [System.Runtime.CompilerServices.SpecialName]
        void SetNetwork( NeuralNetworkModel value ) { this.network = value; }
        #endregion

        #region Constructors
        public NeuralSeizeLogic( ObjectRunSpace parentRunSpace, ModelRun run, ModelElement modelElement )
            : base( parentRunSpace, run, modelElement )
        {
            // Every other method reads its expressions through NeuralNetworkElement-typed
            // properties, so the definition is cast once here and kept in a readonly field.
            this.element = this.ElementDefinition as NeuralNetworkElement;
        }
        #endregion

        #region Other Methods
        /// <summary>
        /// Fills inputValues with one number per row of LinkCountExpression, taken from column 0 of
        /// that row and resolved against the target. The caller owns the array. Evaluate passes the
        /// reused inputs buffer, while OnInputsRecorded passes a fresh array so a stored vector is
        /// not overwritten by later calls.
        /// </summary>
        void FillInputs( ExecutionContext context, ObjectRunSpace target, double[] inputValues )
        {
            // The pooled run space binds expressions to the target and its current location
            // parent, and it is disposed when the rows have been read.
            using ( PooledRunSpace runSpace = this.GetRunContext().GetTokenRunSpacePool().Acquire( target, (ElementRunSpace)(target?.CurrentLocationParent), this.ParentRunSpace, (RunSpaceTableCache)null ) )
            {
                int inputFeatureCount = this.element.LinkCountExpression.GetRowCount( runSpace, this.ParentRunSpace, this );
                // A row count that differs from the array length, for example 3 rows for a model
                // with 4 input nodes, is reported with both numbers.
                if (inputFeatureCount != inputValues.Length)
                {
                    ErrorReporter.ReportErrorInContext( context,
                        string.Format( ResourceStrings.ErrorNeuralNetworkUnexpectedNumberInputsException(), this.HierarchicalName, inputFeatureCount.ToString(), inputValues.Length.ToString() ) );
                }
                for( int i=0; i<inputFeatureCount; i++ )
                {
                    // Each row gets its own resolution scope, which is disposed before the next
                    // row is read.
                    using ( ResolutionScope scope = this.element.LinkCountExpression.CreateRowScope( i, runSpace, this.ParentRunSpace, this, StatisticsOption.Option0 ) )
                    {
                        ElementHandle<NumericExpression> input = scope.CreateHandle<NumericExpression>( 0 );
                        // The value is stored at the same index as its row, so the order of inputs
                        // follows the order of rows.
                        inputValues[i] = (double)input.Resolve( runSpace, this.ParentRunSpace, i );
                    }
                }
            }
        }

        /// <summary>
        /// Returns NaN when no model is resolved. While the model is untrained it returns the
        /// GraphTypeSource expression for target. Otherwise it fills the inputs for target and runs
        /// them through the inference session, writing trace messages along the way when tracing is
        /// on.
        /// </summary>
        public double Evaluate( ExecutionContext context, ObjectRunSpace target )
        {
            if( null == this.GetNetwork() )
                return double.NaN;
            // NaN remains the result if the session cannot be created or if running it throws.
            double result = double.NaN;

            if( false == this.GetNetwork().IsTrained )
            {
                result = this.EvaluateUntrainedResult( target );

                if( context.TraceFlag )
                {
                    string format = ResourceStrings.NeuralNetworkUntrainedResult();
                    string name = this.HierarchicalName;
                    string resultText = result.ToString();
                    string targetName = target?.HierarchicalName ?? "<nothing>";
                    // The fallback expression text is read only when tracing is on, because it is
                    // used only in the trace message.
                    string expressionText = this.element.GraphTypeSource.GetExpressionText( context, this.ParentRunSpace );

                    string message = string.Format( format, name, resultText, targetName, expressionText );
                    ((IRuntimeEventHandler)context).traceMethod( context as TokenRunSpace2, ScopeKind.Scope0, message );
                }
            }
            else
            {
                // The shared inputs buffer is overwritten on every trained call, so it holds only
                // the most recent inputs.
                this.FillInputs( context, target, this.inputs );

                if( context.TraceFlag )
                {
                    string format = ResourceStrings.NeuralNetworkRunning();
                    string name = this.HierarchicalName;
                    string inputCount = ( null != this.GetNetwork() ? this.GetNetwork().NumberInputNodes : 0 ).ToString();
                    string targetName = target?.HierarchicalName ?? "<nothing>";
                    string message = string.Format( format, name, inputCount, targetName );
                    ((IRuntimeEventHandler)context).traceMethod( context as TokenRunSpace2, ScopeKind.Scope0, message );
                }
                try
                {
                    // The session is created on the first trained evaluation and reused after
                    // that. If creation returns null, result stays NaN and the next call tries
                    // again.
                    if( null == this.session )
                    {
                        this.session = this.GetNetwork().CreateInferenceSession();
                    }
                    if( null != this.session )
                    {
                        // The session takes single-precision values, so each double is narrowed to
                        // float; for example 0.1 becomes about 0.100000001.
                        result = this.session.Run( Array.ConvertAll<double, float>( this.inputs, value => (float)value ) );
                    }
                }
                catch( Exception ex )
                {
                    // An exception from creating or running the session is reported together with
                    // the element, the target and the comma-joined inputs, not rethrown, and
                    // Evaluate goes on to return NaN.
                    string format = ResourceStrings.ErrorNeuralNetworkRunException();
                    string name = this.HierarchicalName;
                    string targetName = target?.HierarchicalName ?? "<nothing>";
                    // A null buffer (as after Clear) or an empty one is printed as <unspecified>
                    // instead of an empty list.
                    string inputsText = (null != this.inputs && 0 != this.inputs.Length)?string.Join<double>( "," , this.inputs ) : "<unspecified>";
                    string exceptionMessage = ex.Message;

                    string message = string.Format( format, name, targetName, inputsText, exceptionMessage );

                    ErrorReporter.ReportErrorInContext( context, message );
                }
                // This trace also runs after a failure, so the message then shows NaN as the
                // result.
                if( context.TraceFlag )
                {
                    string format = ResourceStrings.NeuralNetworkRunResult();
                    string name = this.HierarchicalName;
                    string resultText = result.ToString();
                    string targetName = target?.HierarchicalName ?? "<nothing>";
                    string inputsText = ( null != this.inputs && 0 != this.inputs.Length )?string.Join<double>( ",", this.inputs  ):"<unspecified>";

                    string message = string.Format( format, name, resultText, targetName, inputsText );
                    ((IRuntimeEventHandler)context).traceMethod( context as TokenRunSpace2, ScopeKind.Scope0, message );
                }
            }
            return result;
        }

        /// <summary>
        /// Result used while the model is untrained: the GraphTypeSource expression, evaluated for
        /// the target and cast to double.
        /// </summary>
        double EvaluateUntrainedResult( ObjectRunSpace target )
        {
            using ( PooledRunSpace runSpace = this.GetRunContext().GetTokenRunSpacePool().Acquire( target, (ElementRunSpace)(target?.CurrentLocationParent), this.ParentRunSpace, (RunSpaceTableCache)null ) )
            {
                return (double)this.element.GraphTypeSource.Evaluate( runSpace, this.ParentRunSpace, this, (ElementRunSpace)null, true, -1 );
            }
        }

        /// <summary>
        /// Handler for input events. It captures a new feature vector sized to the model's input
        /// node count and keeps it in pendingInputs under the record key until the matching actual
        /// event arrives.
        /// </summary>
        void OnInputsRecorded( object sender, ScheduledEventArgs args )
        {
            double[] inputValues = new double[this.GetNetwork().NumberInputNodes];
            this.FillInputs( this, args.GetAssociatedRunSpace(), inputValues );

            string key = this.GetRecordKey( args.GetAssociatedRunSpace() );

            if( this.TraceFlag )
            {
                string message = string.Format( ResourceStrings.NeuralNetworkSavingInputs(), this.HierarchicalName, string.Join<double>( ",", inputValues ), key );
                this.traceMethod( (TokenRunSpace2)null, ScopeKind.Scope0, message );
            }

            // A second input for a key that is still pending is reported and dropped, so the first
            // vector stays waiting. For example, two input events for key A before any actual
            // event keep only the first vector.
            if( this.pendingInputs.ContainsKey( key ) )
            {
                ErrorReporter.ReportErrorInContext( this, string.Format( ResourceStrings.ErrorNeuralNetworkTrainingKeyAlreadyExistsException(), this.HierarchicalName, string.Join<double>( ",", inputValues ), key ) );
                return;
            }
            this.pendingInputs.Add( key, inputValues );
        }

        /// <summary>
        /// Handler for actual events. It evaluates the actual value, takes the pending inputs
        /// stored under the same key, and adds the two to the model as one training record.
        /// </summary>
        void OnActualRecorded( object sender, ScheduledEventArgs args )
        {
            double actual = this.EvaluateActual( args.GetAssociatedRunSpace() );
            string key = this.GetRecordKey( args.GetAssociatedRunSpace() );

            if( this.TraceFlag )
            {
                string message = string.Format( ResourceStrings.NeuralNetworkSavingActual(), this.HierarchicalName, actual.ToString(), key );
                this.traceMethod( (TokenRunSpace2)null, ScopeKind.Scope0, message );
            }

            // An actual value with no pending inputs is reported and not recorded. This happens
            // when the input event never fired or its vector was already used.
            if( !this.pendingInputs.TryGetValue( key, out double[] featureValues ) )
            {
                ErrorReporter.ReportErrorInContext( this, string.Format( ResourceStrings.ErrorNeuralNetworkTrainingKeyNotFoundException(), this.HierarchicalName, actual.ToString(), key ) );
                return;
            }

            if( this.TraceFlag )
            {
                string format = ResourceStrings.NeuralNetworkAddingTrainingDataRecord();
                string name = this.HierarchicalName;
                string inputsText = string.Join<double>( ",", featureValues );
                string actualText = actual.ToString();
                string networkName = this.GetNetwork().Name;

                string message = string.Format( format, name, inputsText, actualText, networkName );
                this.traceMethod( (TokenRunSpace2)null, ScopeKind.Scope0, message );
            }

            // Removing the entry before adding the record lets the same key start a new input and
            // actual pair later.
            this.pendingInputs.Remove( key );

            this.GetNetwork().AddTrainingDataRecord( featureValues, actual );

            // When generating training data, recording stops once the model holds exactly its
            // maximum number of records; with a maximum of 100, the 100th record unsubscribes
            // every handler. In other run modes recording is not stopped here.
            if (this.GetRunContext().RunMode() == ModelSession.RunMode.GenerateNeuralNetworkTrainingData && this.GetNetwork().TrainingDataRecordsCount() == this.GetNetwork().MaximumTrainingDataRecords())
            {
                this.UnsubscribeAll();
            }
        }

        /// <summary>
        /// Actual value for a training record: the TieBreakerSource expression, evaluated for the
        /// target and cast to double.
        /// </summary>
        double EvaluateActual( ObjectRunSpace target )
        {
            using ( PooledRunSpace runSpace = this.GetRunContext().GetTokenRunSpacePool().Acquire( target, (ElementRunSpace)(target?.CurrentLocationParent), this.ParentRunSpace, (RunSpaceTableCache)null ) )
            {
                return (double)this.element.TieBreakerSource.Evaluate( runSpace, this.ParentRunSpace, this, (ElementRunSpace)null, true, -1 );
            }
        }

        /// <summary>
        /// Builds the key that pairs an input event with its actual event. Both handlers call it
        /// with the event's associated run space, so both events must give the same key for a
        /// record to form.
        /// </summary>
        string GetRecordKey( ObjectRunSpace target )
        {
            // SubscribeRecordEvents sets this flag. When PathUpdateExpression has no value, the
            // key is the target's hierarchical name; otherwise it is the expression's string
            // result.
            if( this.useHierarchicalNameAsKey )
            {
                return target?.HierarchicalName;
            }
            using ( PooledRunSpace runSpace = this.GetRunContext().GetTokenRunSpacePool().Acquire( target, (ElementRunSpace)(target?.CurrentLocationParent), this.ParentRunSpace, (RunSpaceTableCache)null ) )
            {
                return (string)this.element.PathUpdateExpression.Evaluate( runSpace, this.ParentRunSpace, this, (ElementRunSpace)null, true, -1 );
            }
        }

        /// <summary>
        /// Subscribes OnInputsRecorded to the event in each row of LinkCostExpression, and
        /// OnActualRecorded to the event in each row of FixedCostExpression. In both, column 0
        /// names the event and column 1 is the condition passed to Subscribe. Rows whose event does
        /// not resolve, or whose Subscribe returns null, are skipped.
        /// </summary>
        void SubscribeRecordEvents()
        {
            int count = this.element.LinkCostExpression.GetRowCount( this, this.ParentRunSpace, this );
            for( int i=0; i<count; i++ )
            {
                using ( ResolutionScope scope = this.element.LinkCostExpression.CreateRowScope( i, this, this.ParentRunSpace, this, StatisticsOption.Option0 ) )
                {
                    EventSource eventSource = ElementResolver.ResolveEventByProperty( this, scope.CreateHandle<LogExpressions.EventDefinition>( 0 ), i );
                    ElementHandle<NumericExpression> condition = scope.CreateHandle<NumericExpression>( 1 );
                    ScheduledEvent subscription = eventSource == null ? null : eventSource.Subscribe( this, condition, ItemReference.Empty, i, this.OnInputsRecorded, false );
                    if( null != subscription )
                    {
                        // Kept so that UnsubscribeAll can deactivate every subscription later.
                        this.subscriptions.Add( subscription );
                    }
                }
            }
            count = this.element.FixedCostExpression.GetRowCount( this, this.ParentRunSpace, this );
            for( int i=0; i<count; i++ )
            {
                using ( ResolutionScope scope = this.element.FixedCostExpression.CreateRowScope( i, this, this.ParentRunSpace, this, StatisticsOption.Option0 ) )
                {
                    EventSource eventSource = ElementResolver.ResolveEventByProperty( this, scope.CreateHandle<LogExpressions.EventDefinition>( 0 ), i );
                    ElementHandle<NumericExpression> condition = scope.CreateHandle<NumericExpression>( 1 );
                    ScheduledEvent subscription = eventSource == null ? null : eventSource.Subscribe( this, condition, ItemReference.Empty, i, this.OnActualRecorded, false );
                    if( null != subscription )
                    {
                        this.subscriptions.Add( subscription );
                    }
                }
            }
            // The source of the record key is chosen once here, for all later events in this run.
            this.useHierarchicalNameAsKey = this.element.PathUpdateExpression.HasValueFor( this, this.ParentRunSpace ) == 0.0;
        }

        /// <summary>
        /// Deactivates every subscription and empties the list, so a second call does nothing.
        /// Clear calls it, and so does OnActualRecorded when the training data limit is reached.
        /// </summary>
        void UnsubscribeAll()
        {
            foreach( ScheduledEvent subscription in this.subscriptions )
            {
                subscription.Deactivate();
            }
            this.subscriptions.Clear();
        }

        /// <summary>
        /// The model is resolved and recording is set up only when y is true.
        /// </summary>
        public override void Initialize(bool y, bool ac)
        {
            base.Initialize(y, ac);
            if (y)
            {
                this.SetNetwork( this.element.LinksTypeSource.ResolveItem( this, this.ParentRunSpace ) );
                // The buffer length follows the model's input node count; 4 nodes give a 4-element
                // array that FillInputs checks the row count against. With no model the buffer is
                // empty.
                this.inputs = ( null != this.GetNetwork() )? new double[this.GetNetwork().NumberInputNodes] : new double[0];

                // Subscribes in two cases. When generating training data, the model must have a
                // record limit and hold fewer records than it, for example 40 of 100. In any other
                // run mode, the model must enable automatic training data recording. A missing
                // model fails both tests.
                if( ( this.GetRunContext().RunMode() == ModelSession.RunMode.GenerateNeuralNetworkTrainingData && ( (this.GetNetwork()?.HasTrainingDataRecordsLimit() ?? false) && ( this.GetNetwork().TrainingDataRecordsCount() < this.GetNetwork().MaximumTrainingDataRecords() ) ) ) || ( this.GetRunContext().RunMode() != ModelSession.RunMode.GenerateNeuralNetworkTrainingData && ( this.GetNetwork()?.AutomaticTrainingDataRecording() ?? false ) ) )
                {
                    this.SubscribeRecordEvents();
                }
            }
        }

        /// <summary>
        /// Undoes Initialize. Handlers are removed first, then the pending inputs, the inference
        /// session, the input buffer and the model are dropped.
        /// </summary>
        public override void Clear( DisplayMode y )
        {
            this.UnsubscribeAll();
            this.pendingInputs.Clear();
            // The session is disposed and set to null, so a later Evaluate would create a new one.
            this.session?.Dispose();
            this.session = null;
            this.inputs = null;
            this.SetNetwork( null );
        }
        #endregion

        #region Other Fields, Properties and Methods
        readonly NeuralNetworkElement element;
        /// <summary>
        /// Resolved model. It is null before Initialize with y true and after Clear.
        /// </summary>
        NeuralNetworkModel network;
        /// <summary>
        /// Inference session, created lazily by Evaluate and disposed by Clear.
        /// </summary>
        InferenceSession2 session;
        /// <summary>
        /// True when record keys come from target hierarchical names instead of
        /// PathUpdateExpression.
        /// </summary>
        bool useHierarchicalNameAsKey;
        /// <summary>
        /// Feature vectors waiting for their actual value, keyed by GetRecordKey.
        /// </summary>
        readonly Dictionary<string, double[] > pendingInputs = new Dictionary<string, double[]>();
        /// <summary>
        /// Active event subscriptions from SubscribeRecordEvents, held until UnsubscribeAll.
        /// </summary>
        readonly List<ScheduledEvent> subscriptions = new List<ScheduledEvent>( 0 );
        /// <summary>
        /// Input buffer reused by Evaluate and sized by Initialize.
        /// </summary>
        double[] inputs;
        #endregion
    }
}
