/*
 * Keeps user-defined log expressions and the per-resource rows they feed.
 * ResourceInfoRecordCreator.Collect builds one ResourceInfoRecord per resource run space: identity
 * strings, a display category, and every expression in a ResourceInfoLogExpressionList evaluated
 * at end of replication. The record is then added to a ResourceInfoLog. That log is a binding list
 * that shows each expression in its owner's source collection as an extra column, and it follows
 * that collection's change and publisher events so columns and cached results stay in step. The
 * log can also write its rows to a binary stream and read them back. ResourceListRequirement
 * resolves a typed list name and resource name against the model and reports unresolved names
 * through IDataErrorInfo.
 */
using System.Collections.Generic;
using System.Linq;
using GalteZa;
using GalteZa.Extensions;
using Dorvetec;
using System.Xml;
using Dorvetec.DorvetecEnums;
using System;
using System.ComponentModel;

namespace AllocationModel
{
    /// <summary>
    /// Typed collection of resource capacity log expressions; it forwards change, insert and remove
    /// notifications to the context's elementPublisherC, and the null-conditional calls mean
    /// nothing is published when there is no context or no publisher.
    /// </summary>
    internal class ResourceCapacityLogExpressionList : PropertyGrid.LogExpressionCollectionBase<Tables.ResourceCapacityLogExpression>
    {
        public ResourceCapacityLogExpressionList(Storage.ObjectDefinition model)
            : base(model)
        {
        }

        protected override string LogExpressionsXmlElement
        {
            get { return "ResourceCapacityLogExpressions"; }
        }

        /// <summary>
        /// Builds each expression read from the persisted list through ReadExpression, handing over
        /// the owning object definition from GetContext.
        /// </summary>
        protected override Tables.ResourceCapacityLogExpression CreateFromXml(XmlReader reader, Xml.XmlReadContext modelLoader)
        {
            return Tables.ResourceCapacityLogExpression.ReadExpression(reader, modelLoader, GetContext());
        }

        protected override Tables.ResourceCapacityLogExpression CreateLogExpression(Storage.ObjectDefinition WvParent)
        {
            return new Tables.ResourceCapacityLogExpression(WvParent);
        }

        /// <summary>
        /// Forwards a change as a RemoveItem call with the expression's index on the publisher.
        /// </summary>
        protected override void NotifyLogExpressionChanged(Tables.ResourceCapacityLogExpression LogExpression, int index)
        {
            var col = GetContext()?.elementPublisherC;
            col?.RemoveItem(LogExpression, index);
        }

        protected override void NotifyLogExpressionInserted(Tables.ResourceCapacityLogExpression LogExpression, int index, object recordObj)
        {
            var col = GetContext()?.elementPublisherC;
            col?.InsertItem(LogExpression, index, recordObj);
        }

        /// <summary>
        /// Returns whatever RemoveAndCollectValue gathers for the removed expression, or null when
        /// there is no context or publisher.
        /// </summary>
        protected override object NotifyLogExpressionRemoved(Tables.ResourceCapacityLogExpression LogExpression)
        {
            var col = GetContext()?.elementPublisherC;
            return col?.RemoveAndCollectValue(LogExpression);
        }
    }

    /// <summary>
    /// One row per resource; the three identity strings are fixed at construction, and expression
    /// results are kept in logExpressionResults keyed by expression.
    /// </summary>
    internal class ResourceInfoRecord : IResourceInfoRecord, IRuntimeLogRecord, PropertyGrid.IExpressionEvaluator<DataTable2.ResourceInfoLogExpression>
    {
        private readonly string resourceId;
        private readonly string resourceName;
        private readonly string displayCategory;
        /// <summary>
        /// Set by ResourceInfoLog.InsertItem; both name-based lookups below dereference it, so
        /// calling them on a record not yet in a log throws NullReferenceException.
        /// </summary>
        private ResourceInfoLog log;

        private readonly PropertyGrid.LogExpressionResultStore<DataTable2.ResourceInfoLogExpression, ResourceInfoLogExpressionList> logExpressionResults = new PropertyGrid.LogExpressionResultStore<DataTable2.ResourceInfoLogExpression, ResourceInfoLogExpressionList>();

        public ResourceInfoRecord(string resourceId, string resourceName, string displayCategory)
        {
            this.resourceId = resourceId;
            this.resourceName = resourceName;
            this.displayCategory = displayCategory;
        }

        internal void SetLog(ResourceInfoLog resourceInfoLog)
        {
            log = resourceInfoLog;
        }

        [System.ComponentModel.DisplayName("Resource Id")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string ResourceId => resourceId;

        [System.ComponentModel.DisplayName("Resource Name")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string ResourceName => resourceName;

        [System.ComponentModel.DisplayName("Display Category")]
        [System.Reflection.Obfuscation(Exclude = true)]
        public string DisplayCategory => displayCategory;

        [System.ComponentModel.Browsable(false)]
        public PropertyGrid.LogExpressionResultStore<DataTable2.ResourceInfoLogExpression, ResourceInfoLogExpressionList> LogExpressions => logExpressionResults;

        /// <summary>
        /// Reads the stored result for an expression, passing the caller's statistics settings
        /// through to the store.
        /// </summary>
        public object GetExpressionValue(DataTable2.ResourceInfoLogExpression LogExpression, Descriptors.IStatisticsSettings model)
        {
            return logExpressionResults.GetResultValue(LogExpression, model, true);
        }

        /// <summary>
        /// Resolves a column name to an expression in the owning log's source collection and
        /// returns its stored result; a null name throws ArgumentNullException and an unknown name
        /// throws ArgumentException.
        /// </summary>
        public object GetCustomColumnValue(string columnName)
        {
            if (columnName == null)
            {
                throw new ArgumentNullException(nameof(columnName));
            }

            // string.Compare with ignoreCase true makes the match case-insensitive, so
            // "Utilization" finds an expression named "utilization"; Find returns the first match
            // when names collide.
            var logExpr = log.Owner().GetObjectDefinition().getSourceCollection().Find(lexpr => { return string.Compare(lexpr.GetExpressionName(), columnName, true) == 0; });
            if (logExpr == null)
            {
                throw new ArgumentException("Custom column not found", nameof(columnName));
            }

            return logExpressionResults.GetResultValue(logExpr, null, true);
        }

        /// <summary>
        /// Same lookup as GetCustomColumnValue, but an unknown name yields null instead of
        /// throwing.
        /// </summary>
        object IRuntimeLogRecord.GetLogExpressionValue(string columnName)
        {
            if (columnName == null)
            {
                throw new ArgumentNullException(nameof(columnName));
            }

            var logExpr = log.Owner().GetObjectDefinition().getSourceCollection().Find(lexpr => { return string.Compare(lexpr.GetExpressionName(), columnName, true) == 0; });
            return logExpr == null
                ? null
                : logExpressionResults.GetResultValue(logExpr, null, true);
        }

        /// <summary>
        /// Binary layout of one record: the int 257, then id, name and category with null written
        /// as an empty string (so they read back as "" rather than null), then the results in the
        /// order of the given expression list.
        /// </summary>
        internal void WriteBinary(System.IO.BinaryWriter ResourceInfoLog, ResourceInfoLogExpressionList LogExpressionColumnInfoCache)
        {
            ResourceInfoLog.Write(257);
            ResourceInfoLog.Write(resourceId ?? string.Empty);
            ResourceInfoLog.Write(resourceName ?? string.Empty);
            ResourceInfoLog.Write(displayCategory ?? string.Empty);
            logExpressionResults.WriteResults(ResourceInfoLog, LogExpressionColumnInfoCache);
        }
    }
}

namespace Bindings
{
    /// <summary>
    /// Builds result rows when called per resource; its end-of-simulation notification does no
    /// work.
    /// </summary>
    internal class ResourceInfoRecordCreator : PropertyGrid.ISimulationEndListener
    {
        private readonly AllocationModel.ResourceInfoLog records;
        private readonly AllocationModel.ResourceInfoLogExpressionList expressionList;
        private readonly Descriptors.IStatisticsSettings settings;

        public ResourceInfoRecordCreator(AllocationModel.ResourceInfoLog recordsCol, AllocationModel.ResourceInfoLogExpressionList cache, Descriptors.IStatisticsSettings model)
        {
            records = recordsCol;
            expressionList = cache;
            settings = model;
        }

        /// <summary>
        /// Creates one record for the given resource, evaluates every expression in expressionList
        /// for it and appends the record to records.
        /// </summary>
        public void Collect(Storage.ObjectRunSpace resource)
        {
            string displayCategory = string.Empty;
            // The display category is evaluated inside the scope returned by GetAllRunSpaces,
            // which the using block disposes before the record is built.
            using (((LogExpressions.ElementRunSpace)resource).GetRunContext().GetAllRunSpaces())
            {
                // Only a string-typed result is used as the category; any other result type, or a
                // DorvetecRuntimeException or ReportFailedException during evaluation, leaves it
                // empty.
                try
                {
                    Expressions2.ExpressionValue dfResult = (resource.ElementDefinition as Storage.IExportContext2).GetDisplayCategoryProperty().Evaluate(resource, resource.ParentRunSpace);
                    if (dfResult.ResultType == Dorvetec.ExpressionResultType.String)
                    {
                        displayCategory = dfResult.GetString();
                    }
                }
                catch (DorvetecRuntimeException)
                {
                    // do nothing
                }
                catch (Expressions2.ReportFailedException)
                {
                    // do nothing
                }
            }

            // The record id is the hierarchical name and the record name is the run space's
            // display path.
            AllocationModel.ResourceInfoRecord record = new AllocationModel.ResourceInfoRecord(resource.HierarchicalName, ((LogExpressions.ElementRunSpace)resource).GetDisplayPath(), displayCategory);
            // Evaluates all expressions with the EndOfReplication evaluation type, using the site
            // objects run space from the resource's run context together with the resource itself.
            record.LogExpressions.EvaluateAll(LogExpressionEvaluationType.EndOfReplication, expressionList, ((LogExpressions.ElementRunSpace)resource).GetRunContext().SiteObjectsRunSpace(), resource, null, null, null);
            // Add goes through ResourceInfoLog.InsertItem, which gives the record its
            // back-reference to the log.
            records.Add(record);
        }

        /// <summary>
        /// Returns false and takes no action at simulation end.
        /// </summary>
        public bool NotifySimulationEnded(DateTime time, ComponentExtensions.ConversionContext logger)
        {
            return false;
        }
    }
}

namespace AllocationModel
{
    /// <summary>
    /// Binding list of resource records that implements ITypedList, so a bound grid sees the
    /// record's own properties plus one column per expression in the owner's source collection.
    /// </summary>
    internal class ResourceInfoLog : System.ComponentModel.BindingList<ResourceInfoRecord>, IResourceInfoLog, ITypedList
    {
        /// <summary>
        /// Computed once from the record type and shared by every instance.
        /// </summary>
        private static readonly PropertyDescriptorCollection itemProperties = TypeDescriptor.GetProperties(typeof(ResourceInfoRecord));

        private readonly App.Experiments.ModelSession model;

        /// <summary>
        /// With a null model no events are hooked up and GetItemProperties returns only the
        /// record's own properties; members that dereference model cannot be used on such an
        /// instance.
        /// </summary>
        [Obsolete("Just for DevExpress databinding, SHOULD NOT BE CALLED DIRECTLY")]
        public ResourceInfoLog() 
            : this(null)
        {
        }

        /// <summary>
        /// Subscribes to the source collection's ListChanged and to the insert and change handlers
        /// of elementPublisherF, but only when hooking is not suppressed and both the model and its
        /// object definition exist.
        /// </summary>
        public ResourceInfoLog(App.Experiments.ModelSession model, bool dontHookUpStateDef = false) 
        {
            this.model = model;

            if (!dontHookUpStateDef && this.model != null && this.model.GetObjectDefinition() != null)
            {
                this.model.GetObjectDefinition().getSourceCollection().ListChanged += Col_ListChanged;
                this.model.GetObjectDefinition().elementPublisherF.AddInsertedHandler(LogExpressionCollection_LogExpressionInserted);
                this.model.GetObjectDefinition().elementPublisherF.AddChangedHandler(LogExpressionCollection_LogExpressionRemoved);
            }
        }

        public App.Experiments.ModelSession Owner()
        {
            return model;
        }

        /// <summary>
        /// On an item change, each row may drop its cached result for that expression
        /// (RemoveResultIfReset gets the changed property's name, or null), then
        /// PropertyDescriptorChanged is raised so bound views refresh that column.
        /// </summary>
        private void Col_ListChanged(object sender, System.ComponentModel.ListChangedEventArgs e)
        {
            if (e.ListChangedType == ListChangedType.ItemChanged)
            {
                var logExpr = model.GetObjectDefinition().getSourceCollection()[e.OldIndex];
                foreach (var row in this)
                {
                    row.LogExpressions.RemoveResultIfReset(logExpr, e.PropertyDescriptor != null ? e.PropertyDescriptor.Name : null);
                }

                OnListChanged(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorChanged, new Properties2.ExpressionPropertyDescriptor<DataTable2.ResourceInfoLogExpression, ResourceInfoRecord>(logExpr, model)));
            }
        }

        /// <summary>
        /// Restores values carried in the event's second value onto the rows for the inserted
        /// expression, then raises PropertyDescriptorAdded so the new column appears.
        /// </summary>
        private void LogExpressionCollection_LogExpressionInserted(object sender, PropertyGrid.LogExpressionEventSource<DataTable2.ResourceInfoLogExpression>.ItemEventArgs e)
        {
            Properties2.LogExpressionBase.ApplyStoredValues<ResourceInfoRecord>(e.GetSecondValue(), this, (row, value) => row.LogExpressions.StoreResultUntyped(e.GetItem(), value));

            OnListChanged(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorAdded, new Properties2.ExpressionPropertyDescriptor<DataTable2.ResourceInfoLogExpression, ResourceInfoRecord>(e.GetItem(), model)));
        }

        /// <summary>
        /// Collects each row's current result into the event's second value before removing it; the
        /// order matters, because after RemoveResult runs there is nothing left to collect. The
        /// collected values are what the insert handler later spreads back onto rows.
        /// </summary>
        private void LogExpressionCollection_LogExpressionRemoved(object sender, PropertyGrid.LogExpressionEventSource<DataTable2.ResourceInfoLogExpression>.ItemEventArgs e)
        {
            e.SetSecondValue(Properties2.LogExpressionBase.CollectValues<ResourceInfoRecord>(this, row =>
            {
                Properties2.LogExpressionBase.IExpressionValue value;
                bool found = row.LogExpressions.TryGetResult(e.GetItem(), out value);
                return Tuple.Create(found, value);
            }, e.GetSecondValue()));

            foreach (var row in this)
            {
                row.LogExpressions.RemoveResult(e.GetItem());
            }

            OnListChanged(new System.ComponentModel.ListChangedEventArgs(System.ComponentModel.ListChangedType.PropertyDescriptorDeleted, new Properties2.ExpressionPropertyDescriptor<DataTable2.ResourceInfoLogExpression, ResourceInfoRecord>(e.GetItem(), model)));
        }

        /// <summary>
        /// Sets the back-reference before the base insert; BindingList routes Add and Insert
        /// through InsertItem, so every record added either way gets its log set.
        /// </summary>
        protected override void InsertItem(int index, ResourceInfoRecord item)
        {
            item.SetLog(this);
            base.InsertItem(index, item);
        }

        /// <summary>
        /// Raises a Reset notification so bound controls reload the whole list.
        /// </summary>
        internal void RefreshBindings()
        {
            ResetBindings();
        }

        /// <summary>
        /// Returns no properties when the last accessor is Color-typed; otherwise it returns the
        /// record's own properties followed by one descriptor per expression, in source-collection
        /// order.
        /// </summary>
        public PropertyDescriptorCollection GetItemProperties(PropertyDescriptor[] listAccessors)
        {
            if (listAccessors != null && listAccessors.Length > 0 && listAccessors[listAccessors.Length - 1].PropertyType.Equals(typeof(System.Drawing.Color)))
            {
                return PropertyDescriptorCollection.Empty;
            }

            var descriptors = new List<PropertyDescriptor>();

            foreach (PropertyDescriptor pd in itemProperties)
            {
                descriptors.Add(pd);
            }

            if (model != null)
            {
                foreach (var logExpr in model.GetObjectDefinition().getSourceCollection())
                {
                    descriptors.Add(new Properties2.ExpressionPropertyDescriptor<DataTable2.ResourceInfoLogExpression, ResourceInfoRecord>(logExpr, model));
                }
            }

            return new PropertyDescriptorCollection(descriptors.ToArray());
        }

        public string GetListName(PropertyDescriptor[] listAccessors)
        {
            return null; // this must return null
        }

        /// <summary>
        /// Both explicit interface members expose the underlying Items, the enumerator casting each
        /// record to IResourceInfoRecord.
        /// </summary>
        IResourceInfoRecord IDorvetecCollection<IResourceInfoRecord>.this[int index] => Items[index];

        IEnumerator<IResourceInfoRecord> IEnumerable<IResourceInfoRecord>.GetEnumerator()
        {
            return new Expressions2.CastingEnumerator<ResourceInfoRecord, IResourceInfoRecord>(Items);
        }

        /// <summary>
        /// Returns the expression collection only when the license built from the model's app
        /// context allows runtime log expressions, otherwise null.
        /// </summary>
        public ILogExpressions RuntimeLogExpressions 
        {
            get 
            {
                if (Schedules.LicenseManager.Create(model.GetAppContext()).AllowsRuntimeLogExpressions())
                {
                    return model.GetObjectDefinition().getSourceCollection();
                }

                return null;
            }
        }

        /// <summary>
        /// Returns the queue table as export bindings only when the license allows export,
        /// otherwise null.
        /// </summary>
        public IDataExportBindings ExportBindings 
        {
            get
            {
                if (Schedules.LicenseManager.Create(model.GetAppContext()).AllowsExport())
                {
                    return model.GetObjectDefinition().GetQueueTable();
                }

                return null;
            }
        }

        /// <summary>
        /// Both export methods call Export on the queue table with a reason and null for the two
        /// other arguments.
        /// </summary>
        public IDataExportResult ExportForInteractive()
        {
            return model.GetObjectDefinition().GetQueueTable().Export(TableExportReason.Interactive, null, null);
        }

        public IDataExportResult ExportForPlan()
        {
            return model.GetObjectDefinition().GetQueueTable().Export(TableExportReason.Plan, null, null);
        }

        /// <summary>
        /// Stream layout: int 257, Int16 column count, each column name, int record count, then
        /// each record's block. With two expressions and three records that is 257, 2, two names,
        /// 3, and three record blocks. Convert.ToInt16 throws OverflowException above 32767
        /// expressions.
        /// </summary>
        public void WriteTo(System.IO.BinaryWriter w, ResourceInfoLogExpressionList cache)
        {
            w.Write(257);

            w.Write(Convert.ToInt16(cache.Count));
            foreach (var col in cache)
            {
                w.Write(col.GetExpressionName());
            }

            w.Write(this.Count);
            foreach (var record in this.Items)
            {
                record.WriteBinary(w, cache);
            }
        }

        /// <summary>
        /// Reads records through TableReader, giving each value read to ExpressionValueAssigner,
        /// and appends every record so InsertItem sets its back-reference.
        /// </summary>
        internal void ReadFrom(System.IO.BinaryReader ResourceInfoLog, Descriptors.IStatisticsSettings Model, ResourceInfoLogExpressionList cache, bool createMissing = false)
        {
            var assigner = new ExpressionValueAssigner { expressionList = cache, createMissing = createMissing };
            new ComponentExtensions.ConversionContext();
            // The link factory is created on the first read and kept in a static field, so every
            // later read by any log reuses it.
            var factory = ResourceInfoRecordFactory.cachedFactory ?? (ResourceInfoRecordFactory.cachedFactory = new Scheduling.TableReader.LinkFactory<ResourceInfoRecord>(ResourceInfoRecordFactory.instance.Create));
            foreach (var item in Scheduling.TableReader.ReadLinkRecords<ResourceInfoRecord>(ResourceInfoLog, factory, new Scheduling.TableReader.ExpressionValueHandler<ResourceInfoRecord>(assigner.AssignValue), null, null))
            {
                this.Add(item);
            }
        }

        /// <summary>
        /// Factory resource info record instance used when iterating over ResourceInfoLog.
        /// </summary>
        [Serializable]
        private sealed class ResourceInfoRecordFactory
        {
            internal static readonly ResourceInfoRecordFactory instance = new ResourceInfoRecordFactory();
            public static Scheduling.TableReader.LinkFactory<ResourceInfoRecord> cachedFactory;

            internal ResourceInfoRecord Create(string resourceId, string resourceName, string displayCategory)
            {
                return new ResourceInfoRecord(resourceId, resourceName, displayCategory);
            }
        }

        /// <summary>
        /// Attaches one value read from the stream to a record; the expression is found by column
        /// name, and with createMissing a missing expression is created from the stored name and
        /// data format. Otherwise the value is dropped, as are all values when expressionList is
        /// null.
        /// </summary>
        private sealed class ExpressionValueAssigner
        {
            public ResourceInfoLogExpressionList expressionList;
            public bool createMissing;

            internal void AssignValue(ResourceInfoRecord res, string logExpressionName, ExpressionDataFormat dataFormat, double number, long integer, string text)
            {
                // The matcher holds the name so Find can take its Matches method as the predicate.
                var bindCtx = new ColumnNameMatcher { columnName = logExpressionName };
                if (expressionList != null)
                {
                    var logExpr = expressionList.Find(bindCtx.Matches);
                    if (logExpr == null && createMissing)
                    {
                        // The new expression is created with a null parent and appended to the
                        // list, so later values with the same name find it instead of creating
                        // another.
                        logExpr = new DataTable2.ResourceInfoLogExpression(null);
                        logExpr.SetExpressionName(bindCtx.columnName);
                        logExpr.DataFormat = dataFormat;
                        expressionList.Add(logExpr);
                    }

                    if (logExpr != null)
                    {
                        // Builds the value from the data format and the three value slots read
                        // from the stream, then stores it on the record.
                        var value = Properties2.LogExpressionBase.CreateValue(dataFormat, number, integer, text);
                        res.LogExpressions.StoreResult(logExpr, value);
                    }
                }
            }
        }

        private sealed class ColumnNameMatcher
        {
            public string columnName;

            internal bool Matches(DataTable2.ResourceInfoLogExpression lexpr)
            {
                return ComponentExtensions.StringExtensions.IsSameIgnoreCaseAlt(lexpr.GetExpressionName(), columnName);
            }
        }
    }
}

namespace DataTable2
{
    /// <summary>
    /// Log expression for resource info rows; SupportsEvaluationType is false and warnings use the
    /// ResourceInfoLogExpression_ prefix and localized strings.
    /// </summary>
    internal class ResourceInfoLogExpression : Properties2.LogExpressionBase
    {
        private const string XmlElementName = "ResourceInfoLogExpression";

        public ResourceInfoLogExpression(Storage.ObjectDefinition lexpr)
            : base(lexpr)
        {
        }

        protected override int GetLogExpressionCount(Storage.ObjectDefinition Src)
        {
            return Src.getSourceCollection().Count;
        }

        /// <summary>
        /// Uses ==, so this name check is case-sensitive and ordinal.
        /// </summary>
        protected override bool HasNamedExpression(Storage.ObjectDefinition Src, string Name)
        {
            return Src.getSourceCollection().Find(lexpr => lexpr.GetExpressionName() == Name) != null;
        }

        protected override bool SupportsEvaluationType => false;
        protected override string WarningNomenPrefix => "ResourceInfoLogExpression_";
        protected override string WarningHeading => global::Localization.ResourceStrings.ResourceInfoLogExpressionWarningHeading;
        /// <summary>
        /// Inserts the expression's own name into the localized warning text.
        /// </summary>
        protected override string WarningContent => string.Format(global::Localization.ResourceStrings.ResourceInfoLogExpressionWarningContent, GetExpressionName());
        protected override string ExpressionPropertyDescription => global::Localization.ResourceStrings.ResourceInfoLogExpression_PropertyDescription_Expression;
        protected override string LogExpressionXmlElement => XmlElementName;
        /// <summary>
        /// Reads an expression only when the reader sits on a ResourceInfoLogExpression element;
        /// the instance comes from AddQueue on the given definition and then reads its own XML. Any
        /// other element gives null and nothing is read.
        /// </summary>
        internal static ResourceInfoLogExpression FromXml(System.Xml.XmlReader xr, Xml.XmlReadContext vis, Storage.ObjectDefinition lo)
        {
            if (xr.Name == XmlElementName)
            {
                var le = lo.AddQueue();
                le.ReadXml(xr, vis);
                return le;
            }

            return null;
        }
    }
}

namespace AllocationModel
{
    /// <summary>
    /// Same pattern as the capacity list, but it publishes through elementPublisherF, the publisher
    /// whose insert and change handlers ResourceInfoLog registers.
    /// </summary>
    internal class ResourceInfoLogExpressionList : PropertyGrid.LogExpressionCollectionBase<DataTable2.ResourceInfoLogExpression> 
    {
    public ResourceInfoLogExpressionList(Storage.ObjectDefinition Src) : base(Src) 
    {        
    }

    protected override string LogExpressionsXmlElement
    {
        get { return "ResourceInfoLogExpressions"; }
    }

    protected override DataTable2.ResourceInfoLogExpression CreateFromXml(XmlReader reader, Xml.XmlReadContext modelLoader)
    {
        // Creates each persisted expression through ResourceInfoLogExpression.FromXml with the
        // owning definition from GetContext.
        return DataTable2.ResourceInfoLogExpression.FromXml(reader, modelLoader, this.GetContext());
    }

    protected override DataTable2.ResourceInfoLogExpression CreateLogExpression(Storage.ObjectDefinition WvParent)
    {
        return new DataTable2.ResourceInfoLogExpression(WvParent);
    }

    protected override void NotifyLogExpressionChanged(DataTable2.ResourceInfoLogExpression LogExpression, int index)
    {
            var col = this.GetContext()?.elementPublisherF;
            col?.RemoveItem(LogExpression, index);
    }

    protected override void NotifyLogExpressionInserted(DataTable2.ResourceInfoLogExpression LogExpression, int index, object recordObj)
    {
            var col = this.GetContext()?.elementPublisherF;
            col?.InsertItem(LogExpression, index, recordObj);
    }

    protected override object NotifyLogExpressionRemoved(DataTable2.ResourceInfoLogExpression LogExpression)
    {
            var col = this.GetContext()?.elementPublisherF;
            return col?.RemoveAndCollectValue(LogExpression);
    }
}
}

namespace AllocationModel
{
    /// <summary>
    /// A resource requirement: a named object list, a required resource that must belong to it,
    /// plus free-text candidate entity and seize location. Typed names are kept even when they do
    /// not resolve, so the getters can show them and the indexer can report them as errors.
    /// </summary>
    internal class ResourceListRequirement : IDataErrorInfo, System.ComponentModel.INotifyPropertyChanged
    {
        #region Fields

        private readonly Storage.ObjectDefinition objectDefinition;

        /// <summary>
        /// The notifier calls these delegates when list collections change and when a list
        /// definition is refreshed.
        /// </summary>
        private readonly System.Action<PropertyGrid.ChangeScope> collectionChangedHandler;
        private readonly System.Action<PropertyGrid.RefreshReason> listDefinitionChangedHandler;
        private readonly Properties2.ListReferenceNotifier listReference;

        private string candidateEntity;
        private string resourceListName;
        private Storage.IExportContext2 requiredResource;
        private string requiredResourceName;
        private string seizeLocation;
        #endregion Fields

        private PropertyChangedEventHandler propertyChanged;

        public ResourceListRequirement(Storage.ObjectDefinition x)
        {
            objectDefinition = x;

            collectionChangedHandler = OnListCollectionChanged;
            listDefinitionChangedHandler = OnListDefinitionChanged;
            listReference = new Properties2.ListReferenceNotifier(collectionChangedHandler, listDefinitionChangedHandler);
        }

        internal ModelElements.ObjectList GetResourceList()
        {
            return listReference.GetList();
        }

        /// <summary>
        /// Run lists used, requires updates to change notifications.
        /// </summary>
        [System.ComponentModel.Browsable(false)]
        public Properties2.ListReferenceNotifier Requirement
        {
            get { return listReference; }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public string CandidateEntity 
        {
            get
            {
                return candidateEntity;
            }

            set
            {
                candidateEntity = value;
                OnPropertyChanged(Scheduling.PropertyNames<ResourceListRequirement>.GetPropertyName(r => r.CandidateEntity));
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        [Dorvetec.Containers.SpecialEditor(FactoryCode.Code0)]
        public string ResourceListName 
        {
            get
            {
                // Prefers the resolved selection's name and falls back to the typed text, so an
                // unresolved name still shows.
                return listReference.GetSelectionName() ?? resourceListName;
            }

            set
            {
                // Stores, resolves, then notifies, so listeners see the resolution result;
                // RequiredResource is not resolved again here.
                resourceListName = value;
                ResolveResourceList();
                OnPropertyChanged(Scheduling.PropertyNames<ResourceListRequirement>.GetPropertyName(r => r.ResourceListName));
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        [Dorvetec.Containers.SpecialEditor(FactoryCode.Code0)]
        public string RequiredResource 
        {
            get
            {
                // Shows the resolved object's Name when resolution succeeded, otherwise the typed
                // text.
                return requiredResource != null ? requiredResource.Name : requiredResourceName;
            }

            set
            {
                // Resolution checks membership in the current list, so this should be set after
                // ResourceListName; set first, it stays unresolved until Revalidate.
                requiredResourceName = value;
                ResolveRequiredResource();
                OnPropertyChanged(Scheduling.PropertyNames<ResourceListRequirement>.GetPropertyName(r => r.RequiredResource));
            }
        }

        [System.Reflection.Obfuscation(Exclude = true)]
        public string SeizeLocation
        {
            get
            {
                return seizeLocation;
            }

            set
            {
                seizeLocation = value;
                OnPropertyChanged(nameof(SeizeLocation));
            }
        }

        /// <summary>
        /// Clears the selection, then resolves by name; true only when Resolve returns null and its
        /// out flag is false.
        /// </summary>
        private bool ResolveResourceList()
        {
            listReference.Clear();
            return listReference.Resolve(resourceListName, objectDefinition, ListType.Object, out var lt) == null && !lt;
        }

        /// <summary>
        /// Reports an error only when no list is selected and the name is not blank; an empty or
        /// whitespace name is not an error.
        /// </summary>
        private string GetResourceListError()
        {
            if (listReference.HasSelection())
            {
                return null;
            }
            if (string.IsNullOrWhiteSpace(resourceListName))
            {
                return null;
            }
            return string.Format("Cannot find the list with the name '{0}'.", resourceListName);
        }

        /// <summary>
        /// Succeeds only when the list contains the name and the model has an object with it; any
        /// failure leaves requiredResource null.
        /// </summary>
        private bool ResolveRequiredResource()
        {
            requiredResource = null;

            if (listReference.ContainsValue(requiredResourceName))
            {
                requiredResource = objectDefinition.FindFirstModelObject(requiredResourceName);
                if (requiredResource != null)
                {
                    return true;
                }
            }

            return false;
        }

        private string GetRequiredResourceError()
        {
            // A blank name with no resolved resource is not an error.
            if (requiredResource == null && !string.IsNullOrWhiteSpace(requiredResourceName))
            {
                return string.Format("Cannot find the resource with the name '{0}'.", requiredResourceName);
            }

            return null;
        }

        /// <summary>
        /// Resolves the list before the resource because resource resolution consults the list; no
        /// notifications are raised.
        /// </summary>
        public void Revalidate()
        {
            ResolveResourceList();
            ResolveRequiredResource();
        }

        /// <summary>
        /// Retries only when currently in error and notifies only if the retry succeeds.
        /// </summary>
        public void RevalidateRequiredResource()
        {
            if (this.GetRequiredResourceError() != null && ResolveRequiredResource())
            {
                OnPropertyChanged(Scheduling.PropertyNames<ResourceListRequirement>.GetPropertyName(r => r.RequiredResource));
            }
        }

        /// <summary>
        /// Acts only when the removed object is the resolved one; it re-resolves by name and
        /// notifies when no object with that name resolves any more.
        /// </summary>
        public void OnResourceRemoved(Storage.IExportContext2 res)
        {
            if (requiredResource != null && requiredResource == res && !ResolveRequiredResource())
            {
                OnPropertyChanged(Scheduling.PropertyNames<ResourceListRequirement>.GetPropertyName(r => r.RequiredResource));
            }
        }

        /// <summary>
        /// Keeps the typed name equal to the renamed object's InstanceName so a later re-resolve
        /// finds it.
        /// </summary>
        public void OnResourceRenamed(Storage.IExportContext2 res)
        {
            if (requiredResource == res)
            {
                requiredResourceName = requiredResource.InstanceName;
                OnPropertyChanged(Scheduling.PropertyNames<ResourceListRequirement>.GetPropertyName(r => r.RequiredResource));
            }
        }

        /// <summary>
        /// Mirrors RevalidateRequiredResource for the list: retries only from an error state and
        /// notifies only when the retry succeeds.
        /// </summary>
        public void RevalidateResourceList()
        {
            if (this.GetResourceListError() != null && ResolveResourceList())
            {
                OnPropertyChanged(Scheduling.PropertyNames<ResourceListRequirement>.GetPropertyName(r => r.ResourceListName));
            }
        }

        /// <summary>
        /// Acts only for the referenced list. A valid requirement notifies when it stops resolving,
        /// for example when the resource leaves the list; one in error notifies when it starts
        /// resolving.
        /// </summary>
        public void OnResourceListChanged(ModelElements.ObjectList rl)
        {
            if (listReference.GetList() == rl)
            {
                if (this.GetRequiredResourceError() == null)
                {
                    if (!ResolveRequiredResource())
                    {
                        OnPropertyChanged(Scheduling.PropertyNames<ResourceListRequirement>.GetPropertyName(r => r.RequiredResource));
                    }
                }
                else if (ResolveRequiredResource())
                {
                    OnPropertyChanged(Scheduling.PropertyNames<ResourceListRequirement>.GetPropertyName(r => r.RequiredResource));
                }
            }
        }

        #region IDataErrorInfo
        [System.ComponentModel.Browsable(false)]
        public string Error
        {
            // Always null; per-property errors come from the indexer.
            get { return null; }
        }

        public string this[string columnName]
        {
            get
            {
                // Only ResourceListName and RequiredResource can report errors; any other column
                // returns null.
                if (columnName == Scheduling.PropertyNames<ResourceListRequirement>.GetPropertyName(r => r.ResourceListName))
                {
                    return this.GetResourceListError();
                }

                if (columnName == Scheduling.PropertyNames<ResourceListRequirement>.GetPropertyName(r => r.RequiredResource))
                {
                    return this.GetRequiredResourceError();
                }

                return null;
            }
        }
        #endregion IDataErrorInfo

        #region INotifyPropertyChanged
        /// <summary>
        /// Explicit accessors over the private delegate that OnPropertyChanged invokes.
        /// </summary>
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
        {
            add { propertyChanged += value; }
            remove { propertyChanged -= value; }
        }

        /// <summary>
        /// Fire the property change notification event.
        /// </summary>
        /// <param name="propertyName">property name</param>
        private void OnPropertyChanged(string propertyName)
        {
            if (propertyChanged != null)
            {
                propertyChanged(this, new PropertyChangedEventArgs(propertyName));
            }
        }

        #endregion INotifyPropertyChanged

        #region Datasets

        private const string XmlElementName = "ResourceListRequirement";

        public void WriteXml(System.Xml.XmlWriter writer, Xml.ItemsDocumentWriter visitor)
        {
            // Create the node to be written
            writer.WriteStartElement(XmlElementName);

            // Writes the getter values, so resolved names are saved where available;
            // CandidateEntity is stored under the attribute CandidateEntityName.
            global::Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "ResourceListName", ResourceListName);
            global::Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "CandidateEntityName", CandidateEntity);
            global::Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "RequiredResourceName", RequiredResource);
            global::Xml.XmlFormatter.WriteAttributeIfNotEmpty(writer, "SeizeLocation", SeizeLocation);

            // Close this node
            writer.WriteEndElement();
        }

        public bool ReadXml(System.Xml.XmlReader xr, Xml.XmlReadContext vis)
        {
            // Assigns through the property setters in this order, so the list resolves before
            // RequiredResource checks membership in it.
            return global::Xml.XmlFormatter.ReadSimpleElement(xr, XmlElementName, eru =>
            {
                global::Xml.XmlFormatter.ReadBoolAttribute(xr, "ResourceListName", value => ResourceListName = value);
                global::Xml.XmlFormatter.ReadBoolAttribute(xr, "CandidateEntityName", value => CandidateEntity = value);
                global::Xml.XmlFormatter.ReadBoolAttribute(xr, "RequiredResourceName", value => RequiredResource = value);
                global::Xml.XmlFormatter.ReadBoolAttribute(xr, "SeizeLocation", value => SeizeLocation = value);
            }, null);
        }

        /// <summary>
        /// Returns a new requirement when the reader sits on its element, otherwise null without
        /// reading.
        /// </summary>
        internal static ResourceListRequirement FromXml(System.Xml.XmlReader xr, Xml.XmlReadContext V, Storage.ObjectDefinition AM)
        {
            if (xr.Name == XmlElementName)
            {
                var lu_row = new ResourceListRequirement(AM);
                lu_row.ReadXml(xr, V);

                return lu_row;
            }

            return null;
        }

        #endregion Datasets

        #region Backing Event Handlers

        private void OnListCollectionChanged(PropertyGrid.ChangeScope kind)
        {
            switch (kind)
            {
                // A collection change in scope 0 or 2 re-resolves by name and notifies only when
                // resolution fails.
                case PropertyGrid.ChangeScope.Scope0:
                case PropertyGrid.ChangeScope.Scope2:
                    if (!ResolveResourceList())
                    {
                        OnPropertyChanged(Scheduling.PropertyNames<ResourceListRequirement>.GetPropertyName(r => r.ResourceListName));
                    }

                    break;

                // In scope 1 the stored name is replaced by the current selection name before
                // notifying; other scopes are ignored.
                case PropertyGrid.ChangeScope.Scope1:
                    resourceListName = listReference.GetSelectionName();
                    OnPropertyChanged(Scheduling.PropertyNames<ResourceListRequirement>.GetPropertyName(r => r.ResourceListName));
                    break;
            }
        }

        /// <summary>
        /// Any definition refresh re-resolves the list and always notifies, whatever the outcome.
        /// </summary>
        private void OnListDefinitionChanged(PropertyGrid.RefreshReason info)
        {
            ResolveResourceList();
            OnPropertyChanged(Scheduling.PropertyNames<ResourceListRequirement>.GetPropertyName(r => r.ResourceListName));
        }
        #endregion Backing Event Handlers
    }
}
