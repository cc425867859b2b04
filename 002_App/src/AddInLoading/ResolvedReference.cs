using System.Diagnostics.CodeAnalysis;
using AllocationModel;
using Expressions2;
using LogExpressions;
using ModelElements;
using Nodes;
using Properties2;
using Schedules;
using Storage;
using Tables;
using Xml;
using ElementDefinition = Hosting.ElementDefinition;

namespace AddInLoading
{
    /// <summary>
    /// Result of resolving a name in an expression: the member found plus whichever container holds
    /// it (scope object, table, table expression or repeat group) and its element type.
    /// </summary>
    internal class ResolvedReference
    {
        private ElementDefinition scope;
        private PropertyDefinition member;
        private BoundTable table;
        private IExpressionNode expression;
        private RepeatingPropertyDefinition repeatGroup;
        private Dorvetec.ElementType elementType;

        internal ElementDefinition GetScope() { return scope; }
        private void SetScope(ElementDefinition value) { scope = value; }

        internal PropertyDefinition GetMember() { return member; }
        private void SetMember(PropertyDefinition value) { member = value; }

        internal BoundTable GetTable() { return table; }
        private void SetTable(BoundTable value) { table = value; }

        internal IExpressionNode GetExpression() { return expression; }
        private void SetExpression(IExpressionNode value) { expression = value; }

        internal RepeatingPropertyDefinition GetRepeatGroup() { return repeatGroup; }
        private void SetRepeatGroup(RepeatingPropertyDefinition value) { repeatGroup = value; }

        internal Dorvetec.ElementType GetElementType() { return elementType; }
        private void SetElementType(Dorvetec.ElementType value) { elementType = value; }

        /// <summary>Creates a reference to the given table.</summary>
        public static ResolvedReference FromTable(BoundTable DataTable)
        {
            ResolvedReference DataFlowExpression = new ResolvedReference();

            DataFlowExpression.SetTable(DataTable);
            DataFlowExpression.SetElementType(Dorvetec.ElementType.DataTable);

            return DataFlowExpression;
        }

        /// <summary>Resolves a plain or dotted name to a member reachable from the context of the given property,
        /// or returns null if the name does not resolve.</summary>
        public static ResolvedReference Resolve<T>(PropertyInstance y, string compileString, PropertyInstance.LookupScope z = PropertyInstance.LookupScope.All) where T : PropertyDefinition
        {
            // Null, empty and whitespace names all resolve to nothing.
            if (compileString is null)
            {
                return null;
            }

            if (string.IsNullOrWhiteSpace(compileString))
            {
                return null;
            }

            // A name without a dot stays unsplit; "a.b.c" gives three parts. A lone "." splits
            // into two empty strings, not zero parts.
            string[] array = ((compileString.IndexOf('.') != -1) ? compileString.Split('.') : null);
            if (array != null && array.Length == 0 || !y.GetDefinition().CanReferenceInputParameter)
            {
                return null;
            }

            ObjectDefinition dataTableContainer = y.Owner?.Parent;
            if (dataTableContainer is null)
            {
                return null;
            }

            string memberName = null;
            ElementDefinition SimEntity;
            Dorvetec.ElementType entityType;
            // A plain name is looked up as a member of the owning object itself.
            if (array is null || array.Length == 1)
            {
                SimEntity = dataTableContainer;
                entityType = Dorvetec.ElementType.Object;
                memberName = compileString;
            }
            else
            {
                // For "Table.Column", a column of a table on the owning object is tried first.
                if (array.Length == 2)
                {
                    // tag of the specified child object
                    memberName = array[1];
                    var objectName = array[0];
                    var childObjectContainer = dataTableContainer.GetScheduleHelper().FindTable(objectName);
                    if (childObjectContainer != null)
                    {
                        var tag = childObjectContainer.GetModel().FindProperty(memberName);
                        if (tag != null && PropertyInstance.IsOfType<T>(tag))
                        {
                            //if the identifier refers to the same document as the expression context
                            //we need to return null so that we can execute the default behavior.
                            //For tables, this means returning a reference to the property that uses the element name
                            //so it can be compiled there using the default comparison methods.
                            //For properties, returning null will treat this as a default property refrence
                            //which is the correct behavior.  This is all to ensure that you can have a 
                            //relative reference to a table on the same document as the expression without having to 
                            //disambiguate the name with the object that contains it.
                            if (ReferenceEquals(tag, y.GetDefinition()))
                            {
                                return null;
                            }
                            ResolvedReference reference = new ResolvedReference();
                            reference.SetMember(tag);
                            reference.SetTable(childObjectContainer);
                            reference.SetElementType(Dorvetec.ElementType.DataTable);
                            return reference;
                        }
                    }
                }

                // With at least three tokens, the prefix may be a compiled table expression; its
                // final token names a column of the bound table or a member of a repeat group.
                if (z.HasFlag(PropertyInstance.LookupScope.Tables) && TryResolveTableReference(ExpressionParser.Parse(compileString, null), dataTableContainer, ReferenceKind.Kind11, 3, out IExpressionNode am, out Operand? aNull, out Token2? bzNull, out string text))
                {
                    PropertyDefinition tableReference = null;
                    if (aNull?.Source is BoundTable boundTable)
                    {
                        // A missing last token becomes an empty name, which finds no column and so
                        // falls through.
                        tableReference = boundTable.GetModel().FindProperty(bzNull?.Text ?? string.Empty);
                    }
                    else if (aNull?.Source is RepeatingPropertyDefinition repeatingDefinition)
                    {
                        tableReference = repeatingDefinition.Definitions.FindProperty(bzNull?.Text ?? string.Empty, FactoryFlag.Flag0);
                    }
                    if (tableReference != null && PropertyInstance.IsOfType<T>(tableReference))
                    {
                        //if the identifier refers to the same document as the expression context
                        //we need to return null so that we can execute the default behavior.
                        //For tables, this means returning a reference to the property that uses the element name
                        //so it can be compiled there using the default comparison methods.
                        //For properties, returning null will treat this as a default property refrence
                        //which is the correct behavior.  This is all to ensure that you can have a 
                        //relative reference to a table on the same document as the expression without having to 
                        //disambiguate the name with the object that contains it.
                        if (ReferenceEquals(tableReference, y.GetDefinition()))
                        {
                            return null;
                        }
                        ResolvedReference reference = new ResolvedReference();
                        reference.SetMember(tableReference);
                        reference.SetExpression(am);
                        reference.SetElementType(Dorvetec.ElementType.DataTable);
                        return reference;
                    }
                }

                //return null if we didn't get a valid match
                if (array.Length != 2)
                {
                    return null;
                }
                memberName = array[1];
                var rpObjectName = array[0];
                // Next, "Group.Member" is tried against a repeat group property of the owning
                // object.
                var repeatGroupContainer = dataTableContainer.GetRootPropertyGroup().FindProperty(rpObjectName, FactoryFlag.Flag1) as RepeatingPropertyDefinition;
                if (repeatGroupContainer != null)
                {
                    var tag = repeatGroupContainer.Definitions.FindProperty(memberName, FactoryFlag.Flag0);
                    if (tag != null && PropertyInstance.IsOfType<T>(tag))
                    {
                        //if the identifier refers to the same document as the expression context
                        //we need to return null so that we can execute the default behavior.
                        //For tables, this means returning a reference to the property that uses the element name
                        //so it can be compiled there using the default comparison methods.
                        //For properties, returning null will treat this as a default property refrence
                        //which is the correct behavior.  This is all to ensure that you can have a 
                        //relative reference to a table on the same document as the expression without having to 
                        //disambiguate the name with the object that contains it.
                        if (ReferenceEquals(tag, y.GetDefinition()))
                        {
                            return null;
                        }

                        ResolvedReference reference = new ResolvedReference();
                        reference.SetMember(tag);
                        reference.SetRepeatGroup(repeatGroupContainer);
                        reference.SetElementType(Dorvetec.ElementType.RepeatGroup);
                        return reference;
                    }
                }

                // "My" is compared without case and means the owning object, so "My.Speed"
                // resolves like "Speed".
                if (ComponentExtensions.StringExtensions.IsSameIgnoreCase(array[0], "My"))
                {
                    //reference to "My" MODEL
                    SimEntity = dataTableContainer;
                    entityType = Dorvetec.ElementType.Object;
                }
                else
                {
                    //reference to a active token, if not then a document
                    SimEntity = dataTableContainer.GetTokenDefinitions().Find(array[0]);
                    if (SimEntity is not null)
                    {
                        entityType = Dorvetec.ElementType.ActiveToken;
                    }
                    else
                    {
                        if (y.SupportsDynamicObjectPropertyReferences)
                        {
                            // Associated objects are considered only when the property allows
                            // dynamic references, and normally only entity definitions qualify; a
                            // model with the compatibility flag
                            // ParseNonEntityAssociatedObjectForPropertyReference (IsValidated)
                            // accepts every object type.
                            ObjectDefinition associatedDefinition = dataTableContainer.GetQueryHelper().GetDefinitionByName(array[0]);
                            SimEntity = associatedDefinition as EntityDefinition;
                            if (y.Owner?.Parent?.IsValidated() ?? false) { SimEntity = associatedDefinition; }
                        }

                        if (SimEntity != null)
                        {
                            entityType = Dorvetec.ElementType.AssociatedObject;
                        }
                        else
                        {
                            return null;
                        }
                    }
                }
            }

            // Inside a repeat group, a member of the group at the same index in the target's
            // property list takes priority over an ordinary property.
            RepeatGroup tableGroup = y.OwningRow?.ParentGroup;
            if (tableGroup is not null && tableGroup.PropertyDefinition is RepeatingPropertyDefinition)
            {
                RepeatingPropertyDefinition groupDefinition = null;
                // The index is checked against the count because the target object may have fewer
                // properties than the context object.
                if (tableGroup.PropertyDefinition.PropertyIndex < SimEntity.GetRootPropertyGroup().Count)
                {
                    groupDefinition = SimEntity.GetRootPropertyGroup()[tableGroup.PropertyDefinition.PropertyIndex] as RepeatingPropertyDefinition;
                }
                PropertyDefinition groupMember = groupDefinition?.Definitions?.FindProperty(memberName, FactoryFlag.Flag0);
                if (groupMember is not null)
                {
                    if (PropertyInstance.IsOfType<T>(groupMember) && y.GetDefinition().QualifyAsValidReference(groupMember))
                    {
                        ResolvedReference e = new ResolvedReference();
                        e.SetScope(SimEntity);
                        e.SetMember(groupMember);
                        e.SetElementType(entityType);
                        return e;
                    }
                    else
                    {
                        // A group member that is found but of the wrong type or not accepted as a
                        // reference ends the lookup; it does not fall back to ordinary properties.
                        return null;
                    }
                }
            }

            PropertyDefinition localMember = SimEntity.GetRootPropertyGroup().FindProperty(memberName, FactoryFlag.Flag1);
            if (localMember != null)
            {
                if (PropertyInstance.IsOfType<T>(localMember) && y.GetDefinition().QualifyAsValidReference(localMember))
                {
                    ResolvedReference e = new ResolvedReference();
                    e.SetScope(SimEntity);
                    e.SetMember(localMember);
                    e.SetElementType(entityType);
                    return e;
                }
                else
                {
                    return null;
                }
            }
            return null;
        }

        /// <summary>
        /// Compiles every token except the last (and the separator before it) as a table expression
        /// and succeeds only if it ends at a bound table or at a scope of the requested kind. The
        /// out values are set only when this returns true; message may hold a compile error even on
        /// failure.
        /// </summary>
        internal static bool TryResolveTableReference(ExpressionParser.ParseResult parseResult, ObjectDefinition objectDefinition, ReferenceKind? kind, int minimumTokenCount, [NotNullWhen(true)] out IExpressionNode tableRefExpression, [NotNullWhen(true)] out Operand? endingScope, [NotNullWhen(true)] out Token2? lastToken, out string message)
        {
            endingScope = default(Operand?);
            tableRefExpression = null;
            lastToken = default(Token2?);
            message = null;
            // An expression that fails to parse, or has fewer tokens than the minimum, never
            // matches.
            if (parseResult.GetError() == null && parseResult.GetTokens()?.Length >= minimumTokenCount)
            {
                Token2 token = parseResult.GetTokens()[parseResult.GetTokens().Length - 1];
                if (token.GetKind() == ArchiveEntryKind.Entry1 && token.Text != null)
                {
                    tableRefExpression = ExpressionCompiler.CompileTokens(parseResult.GetTokens(), 0, parseResult.GetTokens().Length - 2, objectDefinition, false, true, true, out message);
                    if (tableRefExpression != null)
                    {
                        Operand endingScope2 = tableRefExpression.EndingScope;
                        if ((endingScope2.Kind == ReferenceKind.Kind10 && endingScope2.Source is BoundTable) || endingScope2.Kind == kind)
                        {
                            lastToken = token;
                            endingScope = endingScope2;
                            return true;
                        }
                    }
                }
            }
            return false;
        }
    }
}
