using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;

using Dorvetec;

namespace App.Collections
{
    //This class represents a binding list of dorvetec objects, and a list of property descriptors, which 
    // allow the dorvetec objects to present property table information through the binding list
    internal sealed class TravelerBindingList : BindingList<Textures.PopulationAgent>, ITypedList
    {
        //Keep track of all the property descriptors that describe the dorvetec objects in this binding list
        private List<PropertyDescriptor> PropertyDescriptors;

        //Constructor
        public TravelerBindingList()
        {
            this.PropertyDescriptors = new List<PropertyDescriptor>();
        }

        /// <summary>
        /// Implement the interface method for CSharp Property Models
        /// </summary>
        /// <param name="listAccessors"></param>
        /// <returns></returns>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            return new PropertyDescriptorCollection(this.PropertyDescriptors.ToArray());
        }

        //Returns the name of this collection
        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null;
        }

        /// <summary>
        /// Sets the object that represents the list of objects that are displayed in the binding list
        /// </summary>
        /// <param name="elementDef"></param>
        /// <param name="network"></param>
        public void LoadFromModel(Textures.NestedCollection elementDef, IEnumerable<Storage.ObjectRunSpace> network)
        {
            // Reset first so descriptors and rows from an earlier load never mix with the new
            // ones.
            this.Reset();
            //Build all the property descriptors we'll need
            Properties.StateBindingList tables = elementDef.GetStates().States;
            //First create a property descriptor for the name of the nodes
            this.PropertyDescriptors.Add(new TravelerPropertyDescriptor(null, "Name"));
            //Then one for each state variable
            PropertyDescriptor[] descriptorList = (from property in tables
                                                   select this.CreateDescriptor(property)).ToArray();
            //Add them to the property list descriptors
            this.PropertyDescriptors.AddRange(descriptorList);

            //now add the items of every given run space to this binding list
            foreach (Textures.PopulationAgent link in network.SelectMany(runSpace => ((Textures.PopulationAgent)runSpace).GetDisplayPath().Agents))
                this.Add(link);
            //enable changed events now that the data has been all added
            this.RaiseListChangedEvents = true;
            // One reset notification after the bulk add lets bound grids rebuild their columns and
            // rows once.
            ResetBindings();
        }

        /// <summary>
        /// Resets this binding list class to allow it to be reused to populate binding lists of another type
        /// </summary>
        public void Reset()
        {
            //reset our property descriptors. Just reset the list, dont clear it... using Clear() here 
            //completely throws off the binding list, destroying its ability to respond to events entirely
            this.PropertyDescriptors = new List<PropertyDescriptor>();
            this.Clear();
        }

        private PropertyDescriptor CreateDescriptor(Bindings.StateVariableDefinition property)
        {
            return new TravelerPropertyDescriptor(property, property.DisplayName);
        }
    }
}
