using AddInLoading;
using Bindings;
using Localization;
using Properties2;
using Storage;
using ExecutionContext = Calendars.ExecutionContext;

namespace Experimentation
{
    /// <summary>
    /// Definition of a task sequence number column (such as a task sequence's TaskSequenceNumber
    /// or a loopback's From/To sequence numbers): dotted numbers like "10" or "10.2.1" that order
    /// the tasks (see <see cref="SequenceNumber"/>).
    /// </summary>
    [Dorvetec.Containers.PropertyDefinitionName("SequenceNumberProperty")]
    internal class SequenceNumberPropertyDefinition : PropertyDefinition
    {
        public SequenceNumberPropertyDefinition(string name) : base(name)
        {
            this.DefaultString = string.Empty;
        }

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.SequenceNumberPropertyClassName();
        }

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.SequenceNumberPropertyLongDescription();
        }

        /// <summary>Each row gets its own value; the task sequence reads it with ResolveValue.</summary>
        public override PropertyInstance CreateInstance(TableRow row)
        {
            return new SequenceNumberProperty(this, row);
        }
    }

    /// <summary>
    /// Value of a sequence number column: the text parsed as a <see cref="SequenceNumber"/> when
    /// compiled, or the name of a parent sequence-number property it refers to.
    /// </summary>
    internal class SequenceNumberProperty : PropertyInstance
    {
        private SequenceNumber? value;

        public SequenceNumberProperty(SequenceNumberPropertyDefinition definition, TableRow row) : base(definition, row)
        {
        }

        /// <summary>
        /// Parses the text; blank text is allowed unless a value is required, and a name of a
        /// parent sequence-number property compiles as a reference (resolved at run time).
        /// </summary>
        public override string CompileValue()
        {
            ClearError();
            value = null;
            string text = TrimEnumQualifier(StoredText);
            if (string.IsNullOrEmpty(text))
                return GetDefinition().RequiredValue ? ResourceStrings.ErrorPropertyValueIsRequired() : null;
            if (IsPropertyReference<SequenceNumberPropertyDefinition>(text, LookupScope.DPG))
                return null;
            SequenceNumber parsed;
            string message;
            if (!SequenceNumber.TryParse(text, out parsed, out message))
                return message;
            value = parsed;
            return null;
        }

        /// <summary>The parsed number, or null when blank, invalid or a reference.</summary>
        public override object GetObjectValue => value;

        /// <summary>
        /// The sequence number in effect for <paramref name="runSpace"/> (a reference is followed
        /// to the parent's value); null when none is given or the value is invalid.
        /// <paramref name="rowIndex"/> is the row of an enclosing table, set up by the caller's
        /// row scope.
        /// </summary>
        public SequenceNumber? ResolveValue(ExecutionContext context, ObjectRunSpace runSpace, int rowIndex)
        {
            return ResolveObjectValue(context, runSpace, rowIndex) as SequenceNumber?;
        }
    }
}
