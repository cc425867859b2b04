/*
 * Defines the task dependency property. Its default text is empty, and its grid class name and
 * long description come from resource strings. Each instance built from a table row is an
 * IntListSetting, the integer-list type that TaskNode.Initialize resolves into predecessor or
 * successor indices.
 */
using Dorvetec;
using Dorvetec.Containers;
using GalteZa;
using Bindings;
using Localization;
using Properties2;

namespace Experimentation
{    /// <summary>
     /// Task property definition for Task Definitation property object instance.
     /// </summary>
    [PropertyDefinitionName("TaskDependencyProperty")]
    class TaskDependencyPropertyDefinition : PropertyDefinition, GalteZa.ITaskDependencyPropertyDefinition
    {
        public TaskDependencyPropertyDefinition(string name) : base(name)
        {
            this.DefaultString = string.Empty;
        }// TaskDependencyPropertyDefinition

        public override string GetGridObjectClassName()
        {
            return ResourceStrings.TaskDependencyPropertyClassName();
        }// GetGridObjectClassName

        /// <summary>
        /// Each call builds a new IntListSetting bound to this definition and the given row.
        /// </summary>
        public override PropertyInstance CreateInstance(TableRow propertyReader)
        {
            return new IntListSetting(this, propertyReader);
        }// CreateInstance

        public override string GetGridObjectDescription()
        {
            return ResourceStrings.TaskDependencyPropertyLongDescription();
        }// GetGridObjectDescription
    }//eof TaskDependencyPropertyDefinition


}
