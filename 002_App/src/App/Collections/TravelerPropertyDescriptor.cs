/*
 * Read-only property descriptor that lets data binding show a PopulationAgent's name or one of its
 * state values. A null variable means the Name column. Otherwise the variable's SortOrder indexes
 * into the agent's StateRunSpaces, and the column type follows the variable's TableType.
 */
using System;
using System.ComponentModel;
using Dorvetec;
using Bindings;

namespace App.Collections
{
    internal class TravelerPropertyDescriptor : PropertyDescriptor
    {
        public TravelerPropertyDescriptor(StateVariableDefinition variable, string name)
            : base(name, null)
        {
            this.Variable = variable;
        }

        public override Type ComponentType
        {
            get
            {
                return typeof(Textures.PopulationAgent);
            }
        }

        public override object GetValue(object component)
        {
            Textures.PopulationAgent link = component as Textures.PopulationAgent;
            // A component that is not a PopulationAgent reads as null instead of throwing.
            if (link == null)
            {
                return null;
            }
            if (this.Variable == null)
            {
                return link.Name;
            }

            // The position of the variable's SortOrder in StateRunSpaces is taken to be that
            // variable's run-time state.
            return link.StateRunSpaces[this.Variable.SortOrder].TableValue(null);
        }

        public override Type PropertyType
        {
            get
            {
                if (this.Variable == null)
                {
                    return typeof(string);
                }
                return this.Variable.TableType;
            }
        }

        public override bool IsReadOnly
        {
            get
            {
                return true;
            }
        }

        /// <summary>
        /// Serialization, reset and set are all disabled or do nothing, in line with IsReadOnly
        /// returning true.
        /// </summary>
        public override bool ShouldSerializeValue(object component)
        {
            return false;
        }

        public override bool CanResetValue(object component)
        {
            return false;
        }

        public override void ResetValue(object component)
        {
        }

        public override void SetValue(object component, object value)
        {
        }

        private readonly StateVariableDefinition Variable;
    }
}
