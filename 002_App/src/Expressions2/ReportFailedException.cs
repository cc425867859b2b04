/*
 * Exception with only a message, thrown by ThrowingReporter so that any reported error aborts the
 * caller.
 */
using System;

namespace Expressions2 {
	//-----------------------------------------------------------------------------------------------
	internal class ReportFailedException : Exception {

		#region Public (Methods)
		public ReportFailedException(string message) : base(message) { }
		#endregion

	} //class ReportFailedException
} //namespace
