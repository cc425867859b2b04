/*
 * Pairs an experimentation status with an error flag. ToString gives the status name, followed by
 * " (errors)" when HasErrors is set. Being a struct, the setters change only the copy they are
 * called on.
 */
using GalteZa;

namespace Localization
{
    internal struct ExperimentStatus
    {
        public ExperimentationStatus Status;

        public bool HasErrors;

        public ExperimentationStatus GetStatus()
        {
            return Status;
        }

        internal void SetStatus(ExperimentationStatus status)
        {
            Status = status;
        }

        public bool GetHasErrors()
        {
            return HasErrors;
        }

        internal void SetHasErrors(bool hasErrors)
        {
            HasErrors = hasErrors;
        }

        public override string ToString()
        {
            string statusString = this.GetStatus().ToString();
            if (this.GetHasErrors())
                statusString += " (errors)";
            return statusString;
        }
    }
}
