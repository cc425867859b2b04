/*
 * Turns an exception raised while evaluating an expression into a formatted warning and passes it
 * to the run space's warning handler.
 */
using System;
using Buffers;
using Localization;
using Storage;

namespace Decorations
{
	internal class RuntimeWarningReporter
	{
		internal static void ReportRuntimeWarning(Exception exception, string objectTypeName, string expression, ObjectRunSpace runspace)
		{
			// With no run space there is no handler to call, so the warning is dropped silently.
			if (runspace != null)
			{
				string text = string.Format("{0}\n\n", exception.Message);
				text = text + string.Format(ResourceStrings.RuntimeWarningObjectFormat(), runspace.HierarchicalName) + "\n";
				text = text + string.Format(ResourceStrings.RuntimeWarningTypeFormat(), objectTypeName) + "\n";
				text += string.Format(ResourceStrings.RuntimeWarningExpressionFormat(), expression);
				runspace.runtimeWarningHandler(runspace, new RuntimeWarning(expression), null, ResourceStrings.RuntimeWarningTitle(), text, null);
			}
		}
	}
}
