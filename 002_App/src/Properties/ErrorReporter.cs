/*
 * Routes runtime errors either to the handler of the execution context that raised them, or, when
 * there is no context, throws them as an exception. It also builds the full text shown for an
 * error. That text includes the simulation time scaled to display units, the token, process and
 * step, the property involved, the related objects and any table-selection trace.
 * TryBuildErrorMessage wraps the building in a NestingCounter scope, so an error raised while a
 * message is being built does not start another nested build.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using Bindings;
using Calendars;
using Definitions;
using Expressions2;
using Localization;
using LogExpressions;
using Nodes;
using Properties2;
using Support;
using Tables;
using ElementRunSpace = LogExpressions.ElementRunSpace;
using ExecutionContext = Calendars.ExecutionContext;

namespace Properties
{
   internal static class ErrorReporter {
      /// <summary>
      /// With no context, this always ends in ReportErrorDetailed's exception path.
      /// </summary>
      public static void ReportError(string message) {
         ErrorReporter.ReportErrorDetailed(null, null, null, message, null);
      }
      public static void ReportErrorInContext(ExecutionContext runSpaceContext, string message) {
         ErrorReporter.ReportErrorDetailed(runSpaceContext, null, null, message, null);
      }
      public static void ReportPropertyError(ExecutionContext runSpaceContext, PropertyInstance propertyInstance, string message) {
         ErrorReporter.ReportErrorDetailed(runSpaceContext, null, propertyInstance, message, null);
      }
      /// <summary>
      /// With no context there is no handler to call, so the error becomes a DorvetecRuntimeException
      /// and stops the caller.
      /// </summary>
      public static void ReportErrorDetailed(ExecutionContext sContext, ObjectInstance sPropertyBagInstance, PropertyInstance sPropertyInstance, string sMessage, ElementRunSpace foreignElementRunSpace) {
         // The context must implement IRuntimeEventHandler; otherwise this cast throws
         // InvalidCastException instead of reaching a handler.
         if ( sContext != null ) {
            ((IRuntimeEventHandler)sContext).runtimeErrorHandler(sContext, sPropertyBagInstance, sPropertyInstance, sMessage, foreignElementRunSpace);
         }
         else {
            throw new global::GalteZa.DorvetecRuntimeException(sMessage);
         }
      }
      /// <summary>
      /// Returns false and leaves result null when the counter is already active, which is the case
      /// while another message is being built inside a scope. A null calledFromInvoke is treated as
      /// false.
      /// </summary>
      public static bool TryBuildErrorMessage(NestingCounter counter, double currentTime, ExecutionContext context, ObjectInstance propertyBagInstance, PropertyInstance propertyInstance, string sMessage, ElementRunSpace foreignElementRunSpace, [NotNullWhen(true)] out string result, bool? calledFromInvoke = false) {
         result = null;
         if ( counter.IsActive ) {
            return false;
         }
         {
            // The scope keeps the counter active until the message is built, so any nested call
            // made during BuildErrorMessage returns false.
            using ( NestingCounter.CounterScope scope = counter.CreateScope() ) {
               result = ErrorReporter.BuildErrorMessage(currentTime, context, propertyBagInstance, propertyInstance, sMessage, foreignElementRunSpace, calledFromInvoke.GetValueOrDefault());
            }
            return true;
         }
      }

      private static string BuildErrorMessage(double currentTime, ExecutionContext context, ObjectInstance sPropertyBagInstance, PropertyInstance sPropertyInstance, string sMessage, ElementRunSpace foreignElementRunSpace, bool calledFromInvoke) {
         string runtimeErrorMessage = string.Empty;
         string additionalInstructionFailureIndicatedMessage = "";
         TokenRunSpace2 sThisAsToken = context as TokenRunSpace2;
         // Token details are added only when trace information exists. A token without trace
         // information goes to the else branch.
         if (sThisAsToken != null && sThisAsToken.traceInfo != null) {
            if ( sThisAsToken.ParentOverride != null ) {
               runtimeErrorMessage += (sThisAsToken.ParentOverride is TravelingEntity ? String.Format(ResourceStrings.RuntimeErrorFullMessageDetailsEntity(), sThisAsToken.ParentOverride.HierarchicalName) : String.Format(ResourceStrings.RuntimeErrorFullMessageDetailsObject(), sThisAsToken.ParentOverride.HierarchicalName)) + "\n\n";
            }
            runtimeErrorMessage += String.Format(ResourceStrings.RuntimeErrorFullMessageDetailsTimeTokenRunSpaceContext(), ((ElementRunSpace)sThisAsToken).GetRunContext().ScaleToDisplayUnits(currentTime, Dorvetec.DorvetecEnums.UnitType.Time), ((ElementRunSpace)sThisAsToken).GetRunContext().GetDisplayUnitName(Dorvetec.DorvetecEnums.UnitType.Time)) + "\n\n";
            runtimeErrorMessage += String.Format(ResourceStrings.RuntimeErrorFullMessageDetailsObject(), sThisAsToken.ParentRunSpace.HierarchicalName) + "\n";
            runtimeErrorMessage += String.Format(ResourceStrings.RuntimeErrorFullMessageDetailsProcess(), sThisAsToken.GetOwner().Name) + "\n";
            runtimeErrorMessage += String.Format(ResourceStrings.RuntimeErrorFullMessageDetailsToken(), sThisAsToken.Name) + "\n";
            runtimeErrorMessage += String.Format(ResourceStrings.RuntimeErrorFullMessageDetailsStep(), sThisAsToken.traceInfo.TraceName) + "\n";
            // The table-selection trace is appended at the end, after the related objects. It is
            // added only under the condition checked further down.
            additionalInstructionFailureIndicatedMessage = BoundTable.BuildResolutionTrace((ExecutionContext)sThisAsToken, (ElementRunSpace)sThisAsToken?.ParentRunSpace, ((ElementRunSpace)sThisAsToken)?.GetRunContext());
         }
         else {
            ElementRunSpace sThisAsRunSpace = context as ElementRunSpace;
            if (sThisAsRunSpace != null) {
               runtimeErrorMessage += String.Format(ResourceStrings.RuntimeErrorFullMessageDetailsTime(), sThisAsRunSpace.GetRunContext().ScaleToDisplayUnits(currentTime, Dorvetec.DorvetecEnums.UnitType.Time), sThisAsRunSpace.GetRunContext().GetDisplayUnitName(Dorvetec.DorvetecEnums.UnitType.Time)) + "\n\n";
               runtimeErrorMessage += String.Format(ResourceStrings.RuntimeErrorFullMessageDetailsObjectOrElement(), sThisAsRunSpace.HierarchicalName) + "\n";
            }
            else if (sPropertyBagInstance != null) {
               // This time value is not scaled to display units, unlike the run-space branches.
               // The unit shown is the name of the TimeUnit member whose value is 0.
               runtimeErrorMessage += String.Format(ResourceStrings.RuntimeErrorFullMessageDetailsTime(), currentTime, System.Enum.GetName(typeof(GalteZa.TimeUnit), 0)) + "\n\n";
               runtimeErrorMessage += String.Format(ResourceStrings.RuntimeErrorFullMessageDetailsItem(), sPropertyBagInstance.InstanceName) + "\n";
            }
         }
         bool instructionFailureIndicated = true;
         // The marker sets off text meant only for invoked calls. For example, "A
         // __INSTRUCTION_FAILURE_INDICATOR__x__INSTRUCTION_FAILURE_INDICATOR__ B" keeps "x" with
         // the markers stripped when calledFromInvoke is set, and drops the marked span otherwise.
         // The lazy pattern removes each pair separately. A match taking longer than two seconds
         // throws RegexMatchTimeoutException.
         if ( sMessage.Contains("__INSTRUCTION_FAILURE_INDICATOR__") ) {
            if ( calledFromInvoke ) {
               sMessage = sMessage.Replace("__INSTRUCTION_FAILURE_INDICATOR__", "");
            }
            else {
               sMessage = System.Text.RegularExpressions.Regex.Replace(sMessage, "__INSTRUCTION_FAILURE_INDICATOR__[\\s\\S]*?__INSTRUCTION_FAILURE_INDICATOR__", "", System.Text.RegularExpressions.RegexOptions.None, System.TimeSpan.FromSeconds(2));
            }
            instructionFailureIndicated = !calledFromInvoke;
         }
         // The property's definition name is shown as well unless the message carried the marker
         // and the call came from an invoke.
         if ( sPropertyInstance != null ) {
            if (instructionFailureIndicated) {
               runtimeErrorMessage += string.Format(ResourceStrings.RuntimeErrorFullMessageDetailsPropertyValue(), sPropertyInstance.GetDisplayName(), sPropertyInstance.PropertyDefinitionName) + "\n";
            }
            else {
               runtimeErrorMessage += string.Format(ResourceStrings.RuntimeErrorFullMessageDetailsProperty(), sPropertyInstance.GetDisplayName()) + "\n";
            }
         }
         runtimeErrorMessage += "\n" + sMessage;
         if (context != null) {
            runtimeErrorMessage += "\n\n";
            if ( foreignElementRunSpace != null ) {
               runtimeErrorMessage += String.Format(ResourceStrings.ErrorMessageCandidateObject(), foreignElementRunSpace.GetDisplayPath()) + "\n";
            }
            if ( context.AssociatedObjectRunSpace != null ) {
               runtimeErrorMessage += String.Format(ResourceStrings.ErrorMessageAssociatedObject(), ((ElementRunSpace)context.AssociatedObjectRunSpace).GetDisplayPath()) + "\n";
            }
            if ( context.ContextElementRunSpace != null ) {
               runtimeErrorMessage += String.Format(ResourceStrings.ErrorMessageContextObject(), context.ContextElementRunSpace.GetDisplayPath()) + "\n";
            }
            if ( context.ParentObjectRunSpace != null ) {
               runtimeErrorMessage += String.Format(ResourceStrings.ErrorMessageParentObject(), ((ElementRunSpace)context.ParentObjectRunSpace).GetDisplayPath()) + "\n";
            }
         }

         // The trace is appended when the property or the property bag is missing, or when the
         // text built so far does not already contain it.
         if ( !String.IsNullOrEmpty(additionalInstructionFailureIndicatedMessage) && 
                    ((sPropertyInstance == null || sPropertyBagInstance == null) ||
                    (!runtimeErrorMessage.Contains(additionalInstructionFailureIndicatedMessage)))
               ) {
            runtimeErrorMessage += "\n\n";
            runtimeErrorMessage += ResourceStrings.ErrorMessageTableSelections() + "\n" + additionalInstructionFailureIndicatedMessage;
         }
         return runtimeErrorMessage;
      }
   }
}
