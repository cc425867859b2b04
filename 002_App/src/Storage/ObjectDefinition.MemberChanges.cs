using System;
using Allocation;
using Calendars;
using Constraints;
using Experimentation;
using Properties2;
using PropertyGrid;
using Recording;
using Schedules;

namespace Storage
{
    /// <summary>
    /// The captured changes to the member lists of a definition (function tables, changeover
    /// matrices, work schedules, day patterns, shifts, rate tables, neural network models,
    /// expression functions, input parameters). NotifyParentChange tells one dependent listener;
    /// Apply repeats the change on a definition derived from this one, whose own list passes it
    /// on to the definitions derived from it. Inherited members come first in a derived list,
    /// so the index of the base list is the index in the derived one.
    /// </summary>
    internal partial class ObjectDefinition
    {
        /// <summary>
        /// Captures an insertion at Index. There is no NotifyParentChange, because listeners hear
        /// only of members that leave a list and an insertion removes none.
        /// </summary>
        private sealed class LookupTableInserter
        {
            /// <summary>
            /// This is the position in the base list. Inherited members lead the derived list, so
            /// the same number is the place to insert there too.
            /// </summary>
            public int Index;

            public LookupTable Table;

            internal void Apply(ObjectDefinition definition)
            {
                // Inserting moves every later member up by one, including the derived definition's
                // own members that follow the inherited ones.
                definition.getObjectCollection().Insert(Index, Table);
            }
        }

        /// <summary>
        /// Removal goes by reference rather than by index, so it finds the member wherever it sits
        /// in the derived list.
        /// </summary>
        private sealed class LookupTableRemover
        {
            public LookupTable Table;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                // The listener learns which table leaves. Every notification in this file goes out
                // with ChangeScope.Scope0.
                listener.UpdateForParentObjectLookupTableChange(Table, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.getObjectCollection().Remove(Table);
            }
        }

        /// <summary>
        /// Captures an in-place replacement at Index. OldTable is used only to notify, and NewTable
        /// only to fill the list.
        /// </summary>
        private sealed class LookupTableReplacer
        {
            public int Index;

            public LookupTable OldTable;

            public LookupTable NewTable;

            /// <summary>
            /// Listeners lose the old member, as with a removal.
            /// </summary>
            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectLookupTableChange(OldTable, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                // The slot is overwritten rather than removed and reinserted, so the new member
                // keeps the old one's position and no other index moves.
                definition.getObjectCollection()[Index] = NewTable;
            }
        }

        private sealed class ChangeoverMatrixInserter
        {
            public int Index;

            public ChangeoverMatrix Matrix;

            internal void Apply(ObjectDefinition definition)
            {
                // Changeover matrices live in the list from getRunSetup. The matching remover and
                // replacer must touch that same list.
                definition.getRunSetup().Insert(Index, Matrix);
            }
        }

        private sealed class ChangeoverMatrixRemover
        {
            public ChangeoverMatrix Matrix;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectChangeoverMatrixChange(Matrix, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.getRunSetup().Remove(Matrix);
            }
        }

        private sealed class ChangeoverMatrixReplacer
        {
            public int Index;

            public ChangeoverMatrix OldMatrix;

            public ChangeoverMatrix NewMatrix;

            /// <summary>
            /// Listeners lose the old member, as with a removal.
            /// </summary>
            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectChangeoverMatrixChange(OldMatrix, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.getRunSetup()[Index] = NewMatrix;
            }
        }

        private sealed class WorkScheduleInserter
        {
            public int Index;

            public Experimentation.WorkSchedule Schedule;

            internal void Apply(ObjectDefinition definition)
            {
                // Work schedules, day patterns and shifts are three separate lists of the
                // experiment setup, and an Index counts within its own list only.
                definition.getExperimentSetup().GetSchedules().Insert(Index, Schedule);
            }
        }

        private sealed class WorkScheduleRemover
        {
            public Experimentation.WorkSchedule Schedule;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectWorkScheduleChange(Schedule, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.getExperimentSetup().GetSchedules().Remove(Schedule);
            }
        }

        private sealed class WorkScheduleReplacer
        {
            public int Index;

            public Experimentation.WorkSchedule OldSchedule;

            public Experimentation.WorkSchedule NewSchedule;

            /// <summary>
            /// Listeners lose the old member, as with a removal.
            /// </summary>
            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectWorkScheduleChange(OldSchedule, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.getExperimentSetup().GetSchedules()[Index] = NewSchedule;
            }
        }

        private sealed class DayPatternInserter
        {
            public int Index;

            public DayPattern2 Pattern;

            internal void Apply(ObjectDefinition definition)
            {
                definition.getExperimentSetup().GetDays().Insert(Index, Pattern);
            }
        }

        private sealed class DayPatternRemover
        {
            public DayPattern2 Pattern;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectDayPatternChange(Pattern, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.getExperimentSetup().GetDays().Remove(Pattern);
            }
        }

        private sealed class DayPatternReplacer
        {
            public int Index;

            public DayPattern2 OldPattern;

            public DayPattern2 NewPattern;

            /// <summary>
            /// Listeners lose the old member, as with a removal.
            /// </summary>
            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectDayPatternChange(OldPattern, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.getExperimentSetup().GetDays()[Index] = NewPattern;
            }
        }

        private sealed class ShiftInserter
        {
            public int Index;

            public TableSchedule Shift;

            internal void Apply(ObjectDefinition definition)
            {
                // Shifts live in the exceptions list, apart from the work schedules and day
                // patterns.
                definition.getExperimentSetup().GetExceptions().Insert(Index, Shift);
            }
        }

        private sealed class ShiftRemover
        {
            public TableSchedule Shift;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                // Shifts are reported through the work-schedule call, so one listener method
                // handles both kinds.
                listener.UpdateForParentObjectWorkScheduleChange(Shift, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.getExperimentSetup().GetExceptions().Remove(Shift);
            }
        }

        private sealed class ShiftReplacer
        {
            public int Index;

            public TableSchedule OldShift;

            public TableSchedule NewShift;

            /// <summary>
            /// Listeners lose the old member, as with a removal.
            /// </summary>
            internal void NotifyParentChange(IParentChangeListener listener)
            {
                // The replaced shift also goes through the work-schedule call, as a removed shift
                // does.
                listener.UpdateForParentObjectWorkScheduleChange(OldShift, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.getExperimentSetup().GetExceptions()[Index] = NewShift;
            }
        }

        /// <summary>
        /// Rate tables go to the list from GetBehaviorHelper, neural network models to
        /// GetFacilityHelper, expression functions to GetHierarchyHelper and input parameters to
        /// GetIndexHelper. The remover and replacer of each kind use the same list as its inserter.
        /// </summary>
        private sealed class RateTableInserter
        {
            public int Index;

            public RateTable Table;

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetBehaviorHelper().Insert(Index, Table);
            }
        }

        private sealed class RateTableRemover
        {
            public RateTable Table;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectRateTableChange(Table, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetBehaviorHelper().Remove(Table);
            }
        }

        private sealed class RateTableReplacer
        {
            public int Index;

            public RateTable OldTable;

            public RateTable NewTable;

            /// <summary>
            /// Listeners lose the old member, as with a removal.
            /// </summary>
            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectRateTableChange(OldTable, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetBehaviorHelper()[Index] = NewTable;
            }
        }

        private sealed class NeuralNetworkInserter
        {
            public int Index;

            public NeuralNetworkModel Model;

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetFacilityHelper().Insert(Index, Model);
            }
        }

        private sealed class NeuralNetworkRemover
        {
            public NeuralNetworkModel Model;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectNeuralNetworkModelChange(Model, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetFacilityHelper().Remove(Model);
            }
        }

        private sealed class NeuralNetworkReplacer
        {
            public int Index;

            public NeuralNetworkModel OldModel;

            public NeuralNetworkModel NewModel;

            /// <summary>
            /// Listeners lose the old member, as with a removal.
            /// </summary>
            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectNeuralNetworkModelChange(OldModel, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetFacilityHelper()[Index] = NewModel;
            }
        }

        private sealed class FunctionInserter
        {
            public int Index;

            public ExpressionFunction Function;

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetHierarchyHelper().Insert(Index, Function);
            }
        }

        private sealed class FunctionRemover
        {
            public ExpressionFunction Function;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectExpressionFunctionChange(Function, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetHierarchyHelper().Remove(Function);
            }
        }

        private sealed class FunctionReplacer
        {
            public int Index;

            public ExpressionFunction OldFunction;

            public ExpressionFunction NewFunction;

            /// <summary>
            /// Listeners lose the old member, as with a removal.
            /// </summary>
            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectExpressionFunctionChange(OldFunction, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetHierarchyHelper()[Index] = NewFunction;
            }
        }

        private sealed class InputParameterInserter
        {
            public int Index;

            public InputParameter Parameter;

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetIndexHelper().Insert(Index, Parameter);
            }
        }

        private sealed class InputParameterRemover
        {
            public InputParameter Parameter;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectInputParameterChange(Parameter, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetIndexHelper().Remove(Parameter);
            }
        }

        private sealed class InputParameterReplacer
        {
            public int Index;

            public InputParameter OldParameter;

            public InputParameter NewParameter;

            /// <summary>
            /// Listeners lose the old member, as with a removal.
            /// </summary>
            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectInputParameterChange(OldParameter, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                definition.GetIndexHelper()[Index] = NewParameter;
            }
        }

        // The token list does not tell its definition of edits, so Apply also raises the change
        // on the derived definition, which passes it on in turn.
        private sealed class TokenDefinitionInserter
        {
            public int Index;

            public Definitions.TokenDefinition Definition;

            internal void Apply(ObjectDefinition definition)
            {
                // The list changes first and the change is raised after it. The raise takes the
                // definition before the index, the reverse of the order Insert takes.
                definition.GetTokenDefinitions().Insert(Index, Definition);
                definition.InsertTokenDefinition(Definition, Index);
            }
        }

        private sealed class TokenDefinitionRemover
        {
            public Definitions.TokenDefinition Definition;

            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectTokenDefinitionChange(Definition, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                // The change is raised only when this definition's list actually held the member.
                // A derived definition without it therefore passes nothing on.
                if (definition.GetTokenDefinitions().Remove(Definition))
                {
                    definition.RemoveTokenDefinition(Definition);
                }
            }
        }

        /// <summary>
        /// Unlike the other replacers, Apply hands both the old and the new definition on, so the
        /// derived definition can raise the replacement itself.
        /// </summary>
        private sealed class TokenDefinitionReplacer
        {
            public int Index;

            public Definitions.TokenDefinition OldDefinition;

            public Definitions.TokenDefinition NewDefinition;

            /// <summary>
            /// Listeners lose the old definition, as with a removal.
            /// </summary>
            internal void NotifyParentChange(IParentChangeListener listener)
            {
                listener.UpdateForParentObjectTokenDefinitionChange(OldDefinition, ChangeScope.Scope0);
            }

            internal void Apply(ObjectDefinition definition)
            {
                // This list is replaced through ReplaceItem rather than the indexer the other
                // replacers use, and it is updated before the replacement is raised.
                definition.GetTokenDefinitions().ReplaceItem(Index, NewDefinition);
                definition.ReplaceTokenDefinition(Index, OldDefinition, NewDefinition);
            }
        }
    }
}
