/*
 * Defines the run-time behaviour and file-loading rules of a search step that finds matches in a
 * chosen collection and sends the matched tokens out of its alternate exit.
 * BindToPropertyInstances must run first: it looks up each named property in the property group
 * and stores it in a field, and the getters return those fields. Execute passes the stored
 * properties to a search object from the run context's process pool, runs it, dispatches each
 * match according to the token wait action, gives the search back and sends the original token on
 * by the primary exit. The three loading overrides take the file version of the XML being read and
 * map renamed properties, rewrite stored values and restore the defaults that older files assumed.
 */
using AllocationModel;
using Calendars;
using ComponentExtensions;
using Constraints;
using Definitions;
using Localization;
using LogExpressions;
using ModelElements;
using ModelHelpers;
using Properties2;
using PropertyGrid;
using Storage;
using System;
using Tables;
using Xml;
using ElementRunSpace = LogExpressions.ElementRunSpace;

namespace App.Reservations
{
    //=======================================================================================================
    // This is the Behavior class for Search.
    //
    class SearchStep2 : SeededDefinitionBase<SearchStep>
    {
        /// <summary>
        /// Each field holds one bound property instance and stays null until
        /// BindToPropertyInstances runs, or for good if the lookup yields a property of another
        /// type.
        /// </summary>
        private EnumGridProperty collectionType;
        private EntityProperty entityType;
        private CollectionArgument objectInstanceName;
        private PropertyGrid.CollectionReference objectListName;
        private ConnectionArgument queueStateName;
        private Tables.ChoiceArgument tableName;
        private EnumGridProperty searchRelatedRowsOnly;
        private EnumGridProperty ownerType;
        private ElementPropertyInstance ownerObject;
        private NodeListPropertyInstance nodeListName;
        private TransporterListInstance transporterListName;
        private ItemSelectionValue nodeName;
        private ElementPropertyInstance networkName;
        private EnumGridProperty resourceType;
        private ElementPropertyInstance resourceObject;
        private EnumGridProperty searchType;
        private NumericExpression matchCondition;
        private NumericExpression searchExpression;
        private ConnectionArgument saveSearchExpressionSum;
        private NumericExpression limit;
        private NumericExpression startingIndex;
        private NumericExpression endingIndex;
        private ConnectionArgument saveIndexFound;
        private ConnectionArgument saveNumberFound;
        private BoolExpression copyOverTableRowReferences;
        private EnumGridProperty setTableRowConflictResolution;
        /// <summary>
        /// Unlike every other field, this one is not passed to the search object; Execute reads it
        /// itself to choose how matched tokens are dispatched.
        /// </summary>
        private EnumGridProperty tokenWaitAction;

        //---------------------------------------------------------------------------------
        // NOTE: THIS IS FOR INTERNAL USE ONLY.
        public SearchStep2( String name, ServiceContainer services ) : base( name, services )
        {
        }


        //---------------------------------------------------------------------------------
        protected override void BindToPropertyInstances()
        {
            // Each lookup matches the exact property name with ==, which is case-sensitive. The as
            // cast yields null instead of throwing when the found instance has another type, so a
            // renamed or retyped property leaves its field null and the failure only shows later,
            // when a getter's result is used.
            CollectionType( propertyGroup.Find( p => p.Name == "CollectionType", FactoryFlag.Flag0 ) as EnumGridProperty );
            EntityType( propertyGroup.Find( p => p.Name == "EntityType", FactoryFlag.Flag0 ) as EntityProperty );
            ObjectInstanceName( propertyGroup.Find( p => p.Name == "ObjectInstanceName", FactoryFlag.Flag0 ) as CollectionArgument );
            ObjectListName( propertyGroup.Find( p => p.Name == "ObjectListName", FactoryFlag.Flag0 ) as CollectionReference );
            QueueStateName( propertyGroup.Find( p => p.Name == "QueueStateName", FactoryFlag.Flag0 ) as ConnectionArgument );
            TableName( propertyGroup.Find( p => p.Name == "TableName", FactoryFlag.Flag0 ) as ChoiceArgument );
            SearchRelatedRowsOnly( propertyGroup.Find( p => p.Name == "SearchRelatedRowsOnly", FactoryFlag.Flag0 ) as EnumGridProperty );
            OwnerType( propertyGroup.Find( p => p.Name == "OwnerType", FactoryFlag.Flag0 ) as EnumGridProperty );
            OwnerObject( propertyGroup.Find( p => p.Name == "OwnerObject", FactoryFlag.Flag0 ) as ElementPropertyInstance );
            NodeListName( propertyGroup.Find( p => p.Name == "NodeListName", FactoryFlag.Flag0 ) as NodeListPropertyInstance );
            TransporterListName( propertyGroup.Find( p => p.Name == "TransporterListName", FactoryFlag.Flag0 ) as TransporterListInstance );
            NodeName( propertyGroup.Find( p => p.Name == "NodeName", FactoryFlag.Flag0 ) as ItemSelectionValue );
            NetworkName( propertyGroup.Find( p => p.Name == "NetworkName", FactoryFlag.Flag0 ) as ElementPropertyInstance );
            ResourceType( propertyGroup.Find( p => p.Name == "ResourceType", FactoryFlag.Flag0 ) as EnumGridProperty );
            ResourceObject( propertyGroup.Find( p => p.Name == "ResourceObject", FactoryFlag.Flag0 ) as ElementPropertyInstance );
            SearchType( propertyGroup.Find( p => p.Name == "SearchType", FactoryFlag.Flag0 ) as EnumGridProperty );
            MatchCondition( propertyGroup.Find( p => p.Name == "MatchCondition", FactoryFlag.Flag0 ) as NumericExpression );
            SearchExpression( propertyGroup.Find( p => p.Name == "SearchExpression", FactoryFlag.Flag0 ) as NumericExpression );
            SaveSearchExpressionSum( propertyGroup.Find( p => p.Name == "SaveSearchExpressionSum", FactoryFlag.Flag0 ) as ConnectionArgument );
            Limit( propertyGroup.Find( p => p.Name == "Limit", FactoryFlag.Flag0 ) as NumericExpression );
            StartingIndex( propertyGroup.Find( p => p.Name == "StartingIndex", FactoryFlag.Flag0 ) as NumericExpression );
            EndingIndex( propertyGroup.Find( p => p.Name == "EndingIndex", FactoryFlag.Flag0 ) as NumericExpression );
            SaveIndexFound( propertyGroup.Find( p => p.Name == "SaveIndexFound", FactoryFlag.Flag0 ) as ConnectionArgument );
            SaveNumberFound( propertyGroup.Find( p => p.Name == "SaveNumberFound", FactoryFlag.Flag0 ) as ConnectionArgument );
            CopyOverTableRowReferences( propertyGroup.Find( p => p.Name == "CopyOverTableRowReferences", FactoryFlag.Flag0 ) as BoolExpression );
            SetTableRowConflictResolution( propertyGroup.Find( p => p.Name == "SetTableRowConflictResolution", FactoryFlag.Flag0 ) as EnumGridProperty );
            TokenWaitAction( propertyGroup.Find( p => p.Name == "TokenWaitAction", FactoryFlag.Flag0 ) as EnumGridProperty );
            // The base binding runs after this class has stored all of its own properties.
            base.BindToPropertyInstances();
        }


        //---------------------------------------------------------------------------------
        // Define helper methods to set and retrieve property values without requiring casting.
        // NOTE: THIS IS FOR INTERNAL USE ONLY.
        public EnumGridProperty CollectionType()
        {
            // The getters return whatever was bound, null included; they are not valid before
            // BindToPropertyInstances has run.
            return this.collectionType;
        }


        /// <summary>
        /// Each private setter has the same name as its public getter and differs only by its
        /// parameter. It is called only from BindToPropertyInstances, so the bound properties
        /// cannot be replaced from outside the class.
        /// </summary>
        private void CollectionType( EnumGridProperty value )
        {
            this.collectionType = value;
        }


        public EntityProperty EntityType()
        {
            return this.entityType;
        }


        private void EntityType( EntityProperty value )
        {
            this.entityType = value;
        }


        public CollectionArgument ObjectInstanceName()
        {
            return this.objectInstanceName;
        }


        private void ObjectInstanceName( CollectionArgument value )
        {
            this.objectInstanceName = value;
        }


        public PropertyGrid.CollectionReference ObjectListName()
        {
            return this.objectListName;
        }


        private void ObjectListName( PropertyGrid.CollectionReference value )
        {
            this.objectListName = value;
        }


        public ConnectionArgument QueueStateName()
        {
            return this.queueStateName;
        }


        private void QueueStateName( ConnectionArgument value )
        {
            this.queueStateName = value;
        }


        public Tables.ChoiceArgument TableName()
        {
            return this.tableName;
        }


        private void TableName( Tables.ChoiceArgument value )
        {
            this.tableName = value;
        }


        public EnumGridProperty SearchRelatedRowsOnly()
        {
            return this.searchRelatedRowsOnly;
        }


        private void SearchRelatedRowsOnly( EnumGridProperty value )
        {
            this.searchRelatedRowsOnly = value;
        }


        public EnumGridProperty OwnerType()
        {
            return this.ownerType;
        }


        private void OwnerType( EnumGridProperty value )
        {
            this.ownerType = value;
        }


        public ElementPropertyInstance OwnerObject()
        {
            return this.ownerObject;
        }


        private void OwnerObject( ElementPropertyInstance value )
        {
            this.ownerObject = value;
        }


        public NodeListPropertyInstance NodeListName()
        {
            return this.nodeListName;
        }


        private void NodeListName( NodeListPropertyInstance value )
        {
            this.nodeListName = value;
        }


        public TransporterListInstance TransporterListName()
        {
            return this.transporterListName;
        }


        private void TransporterListName( TransporterListInstance value )
        {
            this.transporterListName = value;
        }


        public ItemSelectionValue NodeName()
        {
            return this.nodeName;
        }


        private void NodeName( ItemSelectionValue value )
        {
            this.nodeName = value;
        }


        public ElementPropertyInstance NetworkName()
        {
            return this.networkName;
        }


        private void NetworkName( ElementPropertyInstance value )
        {
            this.networkName = value;
        }


        public EnumGridProperty ResourceType()
        {
            return this.resourceType;
        }


        private void ResourceType( EnumGridProperty value )
        {
            this.resourceType = value;
        }


        public ElementPropertyInstance ResourceObject()
        {
            return this.resourceObject;
        }


        private void ResourceObject( ElementPropertyInstance value )
        {
            this.resourceObject = value;
        }


        public EnumGridProperty SearchType()
        {
            return this.searchType;
        }


        private void SearchType( EnumGridProperty value )
        {
            this.searchType = value;
        }


        public NumericExpression MatchCondition()
        {
            return this.matchCondition;
        }


        private void MatchCondition( NumericExpression value )
        {
            this.matchCondition = value;
        }


        public NumericExpression SearchExpression()
        {
            return this.searchExpression;
        }


        private void SearchExpression( NumericExpression value )
        {
            this.searchExpression = value;
        }


        public ConnectionArgument SaveSearchExpressionSum()
        {
            return this.saveSearchExpressionSum;
        }


        private void SaveSearchExpressionSum( ConnectionArgument value )
        {
            this.saveSearchExpressionSum = value;
        }


        public NumericExpression Limit()
        {
            return this.limit;
        }


        private void Limit( NumericExpression value )
        {
            this.limit = value;
        }


        public NumericExpression StartingIndex()
        {
            return this.startingIndex;
        }


        private void StartingIndex( NumericExpression value )
        {
            this.startingIndex = value;
        }


        public NumericExpression EndingIndex()
        {
            return this.endingIndex;
        }


        private void EndingIndex( NumericExpression value )
        {
            this.endingIndex = value;
        }


        public ConnectionArgument SaveIndexFound()
        {
            return this.saveIndexFound;
        }


        private void SaveIndexFound( ConnectionArgument value )
        {
            this.saveIndexFound = value;
        }


        public ConnectionArgument SaveNumberFound()
        {
            return this.saveNumberFound;
        }


        private void SaveNumberFound( ConnectionArgument value )
        {
            this.saveNumberFound = value;
        }


        public BoolExpression CopyOverTableRowReferences()
        {
            return this.copyOverTableRowReferences;
        }


        private void CopyOverTableRowReferences( BoolExpression value )
        {
            this.copyOverTableRowReferences = value;
        }


        public EnumGridProperty SetTableRowConflictResolution()
        {
            return this.setTableRowConflictResolution;
        }


        private void SetTableRowConflictResolution( EnumGridProperty value )
        {
            this.setTableRowConflictResolution = value;
        }


        public EnumGridProperty TokenWaitAction()
        {
            return this.tokenWaitAction;
        }


        /// <summary>
        /// The wait action is read through this getter in Execute, once per executed token.
        /// </summary>
        private void TokenWaitAction( EnumGridProperty value )
        {
            this.tokenWaitAction = value;
        }


        //---------------------------------------------------------------------------------
        // This is the main execution method where the behavior of Search is defined.
        public override void Execute( TokenRunSpace2 token )
        {
            // The explicit cast to ElementRunSpace throws InvalidCastException if the token is of
            // another run-space type. The pool comes from the token's own run context, so the
            // search object is taken from that context and later handed back to it.
            ProcessPool pool = ((ElementRunSpace)(token)).GetRunContext().GetProcessPool();
            // Arguments bind by position, and many of them share a type (EnumGridProperty,
            // NumericExpression, ConnectionArgument). A reordering would still compile but would
            // hand properties to the wrong parameters, so this order must follow Acquire's
            // parameter list and not the field order.
            SearchExecution search = pool.Acquire(token, this.CollectionType(), this.SearchType(), this.MatchCondition(), this.SearchExpression(), this.SaveSearchExpressionSum(), this.StartingIndex(), this.EndingIndex(), this.Limit(), this.SaveIndexFound(), this.SaveNumberFound(), this.CopyOverTableRowReferences(), this.EntityType(), this.ObjectInstanceName(), this.ObjectListName(), this.OwnerType(), this.OwnerObject(), this.QueueStateName(), this.TableName(), this.SearchRelatedRowsOnly(), this.SetTableRowConflictResolution(), this.NodeListName(), this.TransporterListName(), this.NodeName(), this.NetworkName(), this.ResourceType(), this.ResourceObject());
            // When the search is not prepared, nothing is searched or dispatched, and the token
            // goes straight on by the primary exit.
            if( !search.IsPrepared )
            {
                PrimaryExit.Execute( token, false );
                return;
            }
            // The loops below read MatchCount and SelectMatch, so they depend on this run having
            // happened first.
            search.Execute();
            // Matched tokens are dispatched only when the alternate exit is connected. Otherwise
            // the search still runs, and the original token goes on by the primary exit without
            // any match being sent.
            if( AlternateExit.HasDestination() )
            {
                // The wait action is evaluated for this token against its parent run space, so it
                // can differ from one execution of the step to the next.
                Dorvetec.DorvetecEnums.SearchTokenWaitAction waitAction = (Dorvetec.DorvetecEnums.SearchTokenWaitAction)(this.TokenWaitAction().GetEnumValue( (ExecutionContext)token, token.ParentRunSpace ));
                // The switch has three cases and no default. Any other value sends no match onward
                // and falls through to the release and the primary exit.
                switch( waitAction )
                {
                    // In this mode every match is sent at once, with no check of the run context
                    // between matches and without the true flag used by the two waiting modes.
                    case Dorvetec.DorvetecEnums.SearchTokenWaitAction.DoNotWaitForResourcesToSearchAgain:
                    {
                        for( int i = 0; i < search.MatchCount; ++i )
                        {
                            TokenRunSpace2 matchedToken = search.SelectMatch(i);
                            if( token.TraceFlag )
                            {
                                // The trace message puts together the matched token's hierarchical
                                // name and the search's own description of that match, taken at
                                // the same index.
                                System.String message = String.Format( ResourceStrings.SearchStepSchedulingExecutionOfNewToken(), matchedToken.HierarchicalName, search.DescribeMatchAt(i) );
                                // The trace is written against the original token, not the matched
                                // one, because the trace flag checked is the original token's.
                                token.traceMethod( token, ScopeKind.Scope0, message );
                            }
                            AlternateExit.Execute( matchedToken );
                        }
                        break;
                    }
                    // Before each match the run context is asked whether to continue. If it
                    // answers no, the remaining matches are skipped: with MatchCount 3 and a no
                    // before the second match, only match 0 is sent. A null run context skips the
                    // check.
                    case Dorvetec.DorvetecEnums.SearchTokenWaitAction.WaitForResourcesToSearchAgain:
                    {
                        for( int i = 0; i < search.MatchCount; ++i )
                        {
                            if( ((ElementRunSpace)(token)).GetRunContext() != null && ! ( ((ElementRunSpace)(token)).GetRunContext().ShouldContinue() ) )
                            {
                                break;
                            }
                            TokenRunSpace2 matchedToken = search.SelectMatch(i);
                            // The second argument is true here and in the next mode but is left
                            // out in the non-waiting mode; that is the only difference in the
                            // Execute calls between the modes.
                            AlternateExit.Execute( matchedToken, true );
                        }
                        break;
                    }
                    // Same stop check and dispatch as the previous mode, plus a waiter
                    // registration on the original token for each match that is sent.
                    case Dorvetec.DorvetecEnums.SearchTokenWaitAction.WaitForResourcesToBeReleasedAndSearchAgain:
                    {
                        for( int i = 0; i < search.MatchCount; ++i )
                        {
                            if( ((ElementRunSpace)(token)).GetRunContext() != null && ! ( ((ElementRunSpace)(token)).GetRunContext().ShouldContinue() ) )
                            {
                                break;
                            }
                            TokenRunSpace2 matchedToken = search.SelectMatch(i);
                            // The registration is made before the matched token enters the
                            // alternate exit, so it is already in place when that token starts
                            // running. Matches skipped by the stop check are never registered.
                            token.AddWaiter( matchedToken, null );
                            AlternateExit.Execute( matchedToken, true );
                        }
                        break;
                    }
                }
            }
            // The search goes back to the pool only after every dispatch loop has finished reading
            // its matches. Moving this line above the switch would let the pool reuse the object
            // while matches are still being read.
            pool.Release( search );
            // After a prepared search the original token always leaves by the primary exit,
            // whether matches were found or not and whatever the wait action.
            PrimaryExit.Execute( token, false );
        }

        //---------------------------------------------------------------------------------
        // This is called when XML is read, for an element created in an older version.
        // This method is used to upgrade stored property values that have changed in later versions.
        public override void DoVersionUpgrade( XmlReadContext context )
        {
            // The version checks are separate ifs, not else-ifs, so a file older than all three
            // thresholds passes through every upgrade in turn. For example, version 10 gets the
            // collection remap, the starting-index step and the table-row step, and version 100
            // gets only the table-row step.
            if( context.GetFileVersion() < 18 )
            {
                // The stored value is read from StoredText and the new value is written to RawValue. The
                // comparison ignores case, so "objectsseizedbyassociatedobject" also matches.
                if( String.Equals( this.CollectionType().StringValue, "ObjectsSeizedByAssociatedObject", StringComparison.OrdinalIgnoreCase ) )
                {
                    // Both old seized-object collection values become the single resource-seized
                    // collection; the owner type keeps the difference. The associated-object form
                    // maps to Object, and the parent-object form below maps to
                    // DiscreteEventController.
                    this.CollectionType().RawValue = Dorvetec.DorvetecEnums.SearchCollectionType.ObjectsSeizedByResource.ToString();
                    this.OwnerType().RawValue = Dorvetec.DorvetecEnums.OwnerType.Object.ToString();
                }
                else if( String.Equals( this.CollectionType().StringValue, "ObjectsSeizedByParentObject", StringComparison.OrdinalIgnoreCase ) )
                {
                    this.CollectionType().RawValue = Dorvetec.DorvetecEnums.SearchCollectionType.ObjectsSeizedByResource.ToString();
                    this.OwnerType().RawValue = Dorvetec.DorvetecEnums.OwnerType.DiscreteEventController.ToString();
                }
            }
            if( context.GetFileVersion() < 68 )
            {
                if(
                    String.Equals( this.SearchType().StringValue, "MaximizeExpression", StringComparison.OrdinalIgnoreCase ) ||
                    String.Equals( this.SearchType().StringValue, "MinimizeExpression", StringComparison.OrdinalIgnoreCase ) )
                {
                    // The starting index is cleared only for the maximize and minimize search
                    // types; files with any other search type keep their stored starting index.
                    this.StartingIndex().RawValue = String.Empty;
                }
            }
            if( context.GetFileVersion() < 169 )
            {
                if(
                    String.Equals( this.CollectionType().StringValue, "TableRows", StringComparison.OrdinalIgnoreCase ) )
                {
                    // Only table-row searches in files before 169 have row-reference copying
                    // turned off; other collection types keep their stored value.
                    this.CopyOverTableRowReferences().RawValue = Boolean.FalseString;
                }
            }
            // The base upgrade runs last, after this class has rewritten its own properties.
            base.DoVersionUpgrade( context );
        }

        //---------------------------------------------------------------------------------
        // This is called when XML is read, when the stored property name does not match one of the current property names.
        // This method is used to restore properties that were renamed.
        public override PropertyInstance GetPropertyForLoad( System.String propertyName, XmlReadContext context )
        {
            // Each old name is honoured only for files older than its threshold. A file at version
            // 100 that stores PopulationName loads it into EntityType, while a version 102 file
            // with that name falls through to the base lookup. The first matching rule wins, and
            // each returns one of the bound properties.
            if( context.GetFileVersion() < 42 && StringExtensions.IsSameIgnoreCaseAlt( propertyName, "Owner" ) )
            {
                return this.OwnerType();
            }
            if( context.GetFileVersion() < 78 && StringExtensions.IsSameIgnoreCaseAlt( propertyName, "ReturnValue" ) )
            {
                return this.SearchExpression();
            }
            if( context.GetFileVersion() < 102 && StringExtensions.IsSameIgnoreCaseAlt( propertyName, "PopulationName" ) )
            {
                return this.EntityType();
            }
            if( context.GetFileVersion() < 205 && StringExtensions.IsSameIgnoreCaseAlt( propertyName, "CopyTokenTableRowReferences" ) )
            {
                return this.CopyOverTableRowReferences();
            }
            // Names with no rename rule for this file version are resolved by the base class.
            return base.GetPropertyForLoad( propertyName, context );
        }


        //---------------------------------------------------------------------------------
        // This is called when XML is read, for an element created in an older version.
        // This method is used to restore the old default values for properties whose defaults have changed.
        public override void LoadOldDefaultValuesForLoadFrom( XmlReadContext context )
        {
            // As in DoVersionUpgrade, the thresholds are checked independently. A version 150 file
            // gets the old search-type and conflict-resolution defaults but keeps the current
            // collection-type default, while a version 60 file gets all three.
            if( context.GetFileVersion() < 69 )
            {
                this.CollectionType().RawValue = Dorvetec.DorvetecEnums.SearchCollectionType.TableRows.ToString();
            }
            if( context.GetFileVersion() < 170 )
            {
                this.SearchType().RawValue = Dorvetec.DorvetecEnums.SearchType.SearchForFirstMatchingIndex.ToString();
            }
            if( context.GetFileVersion() < 205 )
            {
                this.SetTableRowConflictResolution().RawValue = Dorvetec.DorvetecEnums.SetTableRowConflictResolution.UseFirstMatch.ToString();
            }
            // The base defaults are applied after this class's own old defaults.
            base.LoadOldDefaultValuesForLoadFrom( context );
        }
    }
}
