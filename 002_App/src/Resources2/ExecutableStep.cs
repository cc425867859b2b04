/*
 * Base for model steps whose work happens in a subclass's DoExecute. Execute creates a StepContext
 * for the token, runs DoExecute, turns failures into DorvetecRuntimeException, and then routes the
 * token by the exit type returned. HandleExit is shared with StepContext.ProceedOut, which lets a
 * step that returned Wait leave later. The context's exited flag ensures a token leaves a step at
 * most once.
 */
using System;
using Localization;
using LogExpressions;
using Tables;
using ValueProviders;

namespace Resources2;

abstract class ExecutableStep : ModelStep {
    protected abstract GalteZa.ExitType DoExecute(Definitions.TokenRunSpace2 token, StepContext context);

    protected ExecutableStep(Tables.StepDefinition definition, string name) : base(definition, name) {
    }

    /// <summary>
    /// Any exception other than DorvetecRuntimeException is rewrapped with the step's instance name,
    /// message and stack trace, so the run reports which step failed.
    /// </summary>
    public override void Execute(Definitions.TokenRunSpace2 token) {
        var exitType = GalteZa.ExitType.FirstExit;
        var context = new StepContext(token, this);
        try {
            exitType = DoExecute(token, context);
        } catch (OperationCanceledException) when (context.HasReportedError() || ((ElementRunSpace)token)?.GetRunContext().Clock().IsBusy() == false) {
            throw;
        } catch (Exception ex) when (ex is not GalteZa.DorvetecRuntimeException) {
            throw new GalteZa.DorvetecRuntimeException(
                String.Format("Exception from step '{0}' execution. Message: {1}\n\nStack Trace:\n{2}", InstanceName, ex.Message, ex.StackTrace));
        }

        // Reached only when DoExecute returned normally. A Wait result leaves the token in the
        // step until the context's ProceedOut is called.
        HandleExit(exitType, token, context, ExitMode.Direct);
    }

    internal enum ExitMode {
        Direct,
        FromToken
    }
    /// <summary>
    /// Wait does nothing. Any other exit type marks the context exited, rejects a second exit and a
    /// still-pending calendar event, and then fires the matching exit.
    /// </summary>
    internal void HandleExit(GalteZa.ExitType exitType, Definitions.TokenRunSpace2 token, StepContext context, ExitMode mode) {
        switch (exitType) {
            case GalteZa.ExitType.Wait:
                break;
            default:
                if (context.HasExited()) {
                    throw new InvalidOperationException("Trying to proceed from a step that was already exited by the executing token.");
                }

                // The flag is set before the calendar check and before the exit fires, so a repeat
                // call fails even if this call throws.
                context.SetExited(true);
                if (context.IsCalendarEventPending()) {
                    throw new GalteZa.DorvetecRuntimeException(string.Format(ResourceStrings.ErrorUserStepCalendarEventButNoWait(), InstanceName));
                }

                // Exit types other than FirstExit and AlternateExit fire no exit, but the context
                // is still marked exited.
                switch (exitType) {
                    case GalteZa.ExitType.FirstExit:
                        PrimaryExit.Execute(token, false);
                        break;
                    case GalteZa.ExitType.AlternateExit:
                        if (AlternateExit is null) {
                            throw new GalteZa.DorvetecRuntimeException(string.Format(ResourceStrings.ErrorUserStepAlternateExitButOnlyOneDefined(), InstanceName));
                        }

                        AlternateExit.Execute(token, false);
                        break;
                }

                // Only in FromToken mode does the token's owner restart the token with
                // RunFromStep. In Direct mode control returns to Execute's caller.
                if (mode == ExitMode.FromToken) {
                    token.GetOwner().RunFromStep(token, 0, true, null);
                }

                break;
        }
    }
}
