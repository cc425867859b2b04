using System;

using GalteZa;
using GalteZa.Extensions;

using App.Collections;
using App.Experiments;
using Calendars;
using Expressions2;
using Localization;
using LogExpressions;
using Properties;
using Storage;
using ErrorReporter = Properties.ErrorReporter;

namespace Definitions
{
    /// <summary>
    /// Implementation of an addin element that calls the referenced addin's CreateElement
    /// method to create an addin element object, and then uses delegation to call methods
    /// on the newly created addin element.  The referenced addin element is shutdown when
    /// this element is cleared, and initialized when this element is initialized.
    /// </summary>
    internal class AddInElementHost : LogExpressions.ElementRunSpace
    {
        /// <summary>
        /// Null until create() succeeds, and it stays null when the referenced definition supplies
        /// none, so every use checks for null first.
        /// </summary>
        private IElement _element;
        private bool _muteException;

        public AddInElementHost(ObjectRunSpace parent, ModelRun modelRun, ElementInstance3 instance) : base(parent, modelRun, instance)
        {
        }

        /// <summary>
        /// Lazy initialization of the delegated element.  This is done for two reasons:
        /// 1) the specific element might not get used in the simulation run and therefore doesn't need to be created.
        /// 2) the CreateElement call requires an IElementData (arg1) that is only available after the element is added to the parent structure.
        /// </summary>
        private void create()
        {
            if (_element != null)
                // already created
                return;

            var elementInstance = (ElementInstance3)ElementDefinition;
            var referencingElementDefinition = (ElementDefinition)elementInstance.definition;
            // Set on each create() call until an element exists. When true, add-in exceptions
            // propagate unchanged instead of being wrapped or reported.
            _muteException = referencingElementDefinition.IsPublished();

            var argData = new ElementDataAdapter(this);

            try
            {
                if (referencingElementDefinition.GetElementDefinition() != null)
                    _element = referencingElementDefinition.GetElementDefinition().CreateElement(argData);
            }
            catch (System.OperationCanceledException) when ((argData.ExecutionContext as ExecutionContextBase).HasReportedError())
            {
                throw;
            }
            catch (Exception ex) when (!(ex is DorvetecRuntimeException) && !_muteException)
            {
                throw new DorvetecRuntimeException(
                    string.Format("Exception creating add-in element '{0}'. You may want to contact the author of the add-in with this error.\nSee the DorvetecActions.log file for the content of this message.\n\nException Message: {1}\n\nStack Trace:\n{2}", elementInstance.Name, ex.Message, ex.StackTrace));
            }
        }

        public IElement Element
        {
            get
            {
                this.create();
                return _element;
            }
        }

        public bool IsRethrowEnabled
        {
            get
            {
                return _muteException;
            }
        }

        public override void Initialize(bool firstExecution, bool isNewReplication)
        {
            // The element is created here even if nothing has read Element yet.
            create();

            base.Initialize(firstExecution, isNewReplication);

            // The add-in is initialized only on first execution, not again for each new
            // replication.
            if (firstExecution && _element != null)
            {
                try
                {
                    _element.Initialize();
                }
                catch (Exception ex)
                {
                    // When flagged, the exception is rethrown. Otherwise it is reported in this
                    // context and initialization continues.
                    if (_muteException)
                        throw;

                    ErrorReporter.ReportErrorInContext((ExecutionContext)this, string.Format(ResourceStrings.ErrorUserDefinedElementInitializeException(), this.HierarchicalName, ex.Message));
                }
            }
        }

        public override void Clear(DisplayMode currentState)
        {
            // Clear never creates the element, so only one that was actually created gets shut
            // down.
            if (_element != null)
            {
                try
                {
                    _element.Shutdown();
                }
                catch (Exception ex)
                {
                    if (_muteException)
                        throw;

                    ErrorReporter.ReportErrorInContext((ExecutionContext)this, string.Format(ResourceStrings.ErrorUserDefinedElementShutdownException(), this.HierarchicalName, ex.Message));
                }
            }

            // Runs after the add-in shutdown, including when that shutdown failed and was
            // reported.
            base.Clear(currentState);
        }
    }
}
