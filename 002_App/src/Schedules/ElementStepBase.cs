/*
 * Declares an event argument that carries a single name. It also declares a base class that stores
 * a model definition, an element name, a scope, an owner name and a secondary name for derived
 * step classes to read.
 */
using System;
using Dorvetec.DorvetecEnums;
using Storage;

namespace Schedules
{
    internal class NameEventArgs : EventArgs
    {
        public string Name;

        public NameEventArgs(string name)
        {
            Name = name;
        }
    }

    internal class ElementStepBase
    {
        protected ObjectDefinition model;
        protected string elementName;
        protected ElementScope scope;
        protected string ownerName;
        protected string secondaryName;

        internal ElementStepBase(ObjectDefinition model, string elementName, ElementScope scope, string ownerName, string secondaryName)
        {
            this.model = model;
            this.elementName = elementName;
            this.scope = scope;
            this.ownerName = ownerName;
            this.secondaryName = secondaryName;
        }
    }
}
