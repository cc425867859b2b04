/*
 * Abstract base for one instruction in an expression's instruction stack. Evaluate is the only
 * member a subclass must write: it receives the run context, a value stack and a ref index, and
 * returns a Token2. Subclasses fill ArgumentCount and ResultCount through the protected setters.
 * Every other member has a neutral default (false, empty, null or no-op), so a subclass overrides
 * only the ones that concern it. This covers the Makes…Reference queries, fix-ups, reference
 * collection and infix rendering.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Bindings;
using Calendars;
using DataTable2;
using Expressions2;
using Hosting;
using ModelElements;
using Properties;
using Properties2;
using PropertyGrid;
using Recording;
using Resources2;
using Storage;
using BoundTable = Tables.BoundTable;
using ExecutionContext = Calendars.ExecutionContext;

namespace ModelHelpers
{
	internal abstract class Operation
	{
		int pargumentCount;
		int presultCount;
		string pinfixText;

		/// <summary>
		/// index is passed by ref, so any change an override makes to it is seen by the caller once
		/// the call returns.
		/// </summary>
		public abstract Token2 Evaluate(ObjectRunSpace objectRunSpace, ExecutionContext context, LogExpressions.ElementRunSpace element, LogExpressions.ElementRunSpace callerElement, ref int index, ExpressionValue[] valueStack, Dorvetec.DorvetecEnums.UnitType unitType, int count, UnitConversions conversions, bool flag, IErrorReporter errorReporter);

		public int ArgumentCount
		{
			get
			{
				return this.pargumentCount;
			}
		}

		protected void SetArgumentCount(int count)
		{
			this.pargumentCount = count;
		}

		public int ResultCount
		{
			get
			{
				return this.presultCount;
			}
		}

		protected void SetResultCount(int count)
		{
			this.presultCount = count;
		}

		public virtual bool MakesElementReference(LogExpressions.ModelElement element)
		{
			return false;
		}

		public virtual bool MakesPropertyReference(PropertyDefinition property)
		{
			return false;
		}

		public virtual bool MakesPropertyReference(string name, Type type)
		{
			return false;
		}

		public virtual bool MakesStateReference(StateVariableDefinition state)
		{
			return false;
		}

		public virtual bool MakesListReference(ObjectList list)
		{
			return false;
		}

		public virtual bool MakesTableReference(BoundTable table)
		{
			return false;
		}

		public virtual bool MakesLookupTableReference(LookupTable table)
		{
			return false;
		}

		public virtual bool MakesChangeoverMatrixReference(ChangeoverMatrix matrix)
		{
			return false;
		}

		public virtual bool MakesTokenDefinitionReference(Definitions.TokenDefinition token)
		{
			return false;
		}

		public virtual bool MakesObjectDefinitionReference(Storage.ObjectDefinition definition)
		{
			return false;
		}

		public virtual bool MakesExpressionFunctionReference(ExpressionFunction function)
		{
			return false;
		}

		public virtual bool MakesInputParameterReference(InputParameter parameter)
		{
			return false;
		}

		public virtual bool MakesElementFunctionReference(string name)
		{
			return false;
		}

		public virtual bool MakesTransferPointReference(ExternalNodeElement node)
		{
			return false;
		}

		public virtual bool MakesScheduleReference(CalendarDefinition schedule)
		{
			return false;
		}

		public virtual bool RequiresRunSpaceToEvaluate()
		{
			return false;
		}

		/// <summary>
		/// Empty default; only subclasses that override it react to being placed in the stack.
		/// </summary>
		public virtual void NotifyAddedToInstructionStackAt(int index)
		{
		}

		public virtual bool NeedsFixups
		{
			get
			{
				return false;
			}
		}

		public virtual void CollectReferencedObjects(IReferenceCollector collector)
		{
		}

		public virtual Operand Scope
		{
			get
			{
				return Operand.NullSource;
			}
		}

		public virtual ModelHelpers.InstructionClassification Classification
		{
			get
			{
				return InstructionClassification.None;
			}
		}

		/// <summary>
		/// Returns null unless overridden; the base ignores popFunc and previous.
		/// </summary>
		public virtual string ToInfixString(Func<string> popFunc, Operation previous)
		{
			return null;
		}

		/// <summary>
		/// Plain stored text, null until something sets it.
		/// </summary>
		public string InfixText
		{
			get
			{
				return this.pinfixText;
			}
			set
			{
				this.pinfixText = value;
			}
		}

		/// <summary>
		/// nameFunc runs before qualifierFunc, which matters if both read from one shared source. A
		/// non-empty qualifier is joined with a dot, e.g. "Tank" and "Level" give "Tank.Level".
		/// With an empty name only "Tank" comes back. With an empty or null qualifier the name is
		/// returned as is, even when it is null.
		/// </summary>
		protected string JoinNames(Func<string> qualifierFunc, Func<string> nameFunc)
		{
			string name = nameFunc();
			string qualifier = qualifierFunc();
			if (!string.IsNullOrEmpty(qualifier))
			{
				if (string.IsNullOrEmpty(name))
				{
					return qualifier;
				}
				return string.Format("{0}.{1}", (object)qualifier, (object)name);
			}
			return name;
		}

		public virtual IEnumerable<IExpressionNode> Expressions
		{
			get
			{
				return Enumerable.Empty<IExpressionNode>();
			}
		}

		public virtual bool IsUnary
		{
			get
			{
				return false;
			}
		}

		protected Operation()
		{
		}
	}
}
