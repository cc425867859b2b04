/*
 * Keeps one property collection for each add-in instance, and both the Properties getter and
 * GetAddInProperties return that same collection.
 */
using GalteZa;
using GalteZa.Extensions;

namespace ModelHelpers
{
    class ModelHelperAddIn : GalteZa.Extensions.IModelHelperAddInSchema
    {
        /// <summary>
        /// This field is created once and is readonly, so every call on this instance returns the
        /// same object.
        /// </summary>
        private readonly AddInPropertyCollection properties = new AddInPropertyCollection();
        public IAddInProperties Properties => this.GetAddInProperties();

        public AddInPropertyCollection GetAddInProperties()
        {
            return this.properties;
        }
    }
}
