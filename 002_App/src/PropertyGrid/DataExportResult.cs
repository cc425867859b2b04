namespace PropertyGrid
{
	/// <summary>
	/// Result of a data export.
	/// </summary>
	internal class DataExportResult : GalteZa.IDataExportResult
	{
#region Static variables

		/// <summary>
		/// Pre-existing object instance that indicates an incomplete result
		/// with no additional message, for situations where no
		/// corresponding query exists, such as database insert.
		/// </summary>
		public static readonly DataExportResult Incomplete = new DataExportResult(false, null, (Descriptors.NamedDataBinding)null, false, false);

		/// <summary>
		/// Pre-existing object instance that indicates "cancellation"
		/// with no additional message, for situations where no
		/// corresponding query exists, such as database insert.
		/// </summary>
		public static readonly DataExportResult CancelledResult = new DataExportResult(true, null, (Descriptors.NamedDataBinding)null, true, false);

        /// <summary>
        /// Shared instance for a complete result that is also marked retryable, with no message or
        /// binding.
        /// </summary>
        public static readonly DataExportResult CompletedRetry = new DataExportResult(true, null, (Descriptors.NamedDataBinding)null, false, true);

		/// <summary>
		/// Get a new result instance with a specified results-summary
		/// message filled in, which is not complete.  For situations where
		/// no corresponding query exists, such as database insert.
		/// </summary>
		/// <param name="message">The message to be set in the instance.</param>
		/// <returns>Read-only result instance.</returns>
		public static DataExportResult Failure(string message)
		{
			return new DataExportResult(false, message, (Descriptors.NamedDataBinding)null, false, false);
		}
#endregion

#region Fields

		/// <summary>
		/// All fields are readonly, so the shared static instances cannot change after creation.
		/// </summary>
		readonly bool complete;
		readonly string message;
		readonly bool cancelled;
        readonly bool retryable;
        readonly Descriptors.NamedDataBinding data;

#endregion 

#region Construction

		/// <summary>
		/// The binding may be null, as in every static instance; Data then returns null.
		/// </summary>
		public DataExportResult(bool complete, string message, Descriptors.NamedDataBinding binding, bool cancelled, bool retryable)
		{
			this.complete = complete;
			this.message = message;
			this.data = binding;		
			this.cancelled = cancelled;
            this.retryable = retryable;
		}

#endregion

#region Public Implementation

		public bool Complete
		{
			get
			{
				return complete;
			}
		}

		public string Message
		{
			get
			{
				return message;
			}
		}

		public bool Cancelled
		{
			get
			{
				return cancelled;
			}
		}

        public bool Retryable()
        {
            return retryable;
        }

        public Descriptors.NamedDataBinding Data()
        {
            return data;
        }
#endregion
    }
}
