/*
 * Keeps dashboard payloads (raw bytes), trait lists and chart-item settings in three dictionaries
 * keyed by dashboard name, along with a selected dashboard, a presentation order and a list of
 * additional data source names. Subclasses supply the top-level XML element name and fill a lazily
 * built map from data source key to ICacheProvider. Value and cache-info lookups go through that
 * map under syncRoot. Table and column renames reported by the session's object definition re-key
 * map entries and are raised again as events. WriteXml stores each payload as its own archive
 * entry and names it in an attribute, and ReadXml reopens those entries to rebuild the
 * dictionaries.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Xml;
using App.Experiments;
using Constraints;
using Recording;
using Schedules;
using Dorvetec.Containers;
using Tables;
using Xml;

namespace App.Collections
{
	/// <summary>
	/// Derived classes must provide XmlTopLevelElement and FillNameToDatasourceMap. Everything else
	/// about storage and serialization is handled here.
	/// </summary>
	internal abstract class DashboardStoreBase
	{
		/// <summary>
		/// Snapshot of the three per-name values. Any field may be null, meaning no entry;
		/// ReplaceData treats a null field as a request to remove that entry.
		/// </summary>
		public struct DashboardData
		{
			public readonly byte[] Data;
			public readonly string[] Traits;
			public readonly Dictionary<string, DashboardChartItem> ChartItems;

			public DashboardData(byte[] data, string[] traits, Dictionary<string, DashboardChartItem> chartItemsSettings = null)
			{
				Data = data;
				Traits = traits;
				ChartItems = chartItemsSettings;
			}
		}

		public class TableRenamedEventArgs : EventArgs
		{
			public readonly string OldName;

			public readonly string NewName;

			public TableRenamedEventArgs(string oldName, string newName)
			{
				OldName = oldName;
				NewName = newName;
			}
		}

		public class ValueChangedEventArgs : EventArgs
		{
			public readonly string TableName;

			public readonly string OldValue;

			public readonly string NewValue;

			public ValueChangedEventArgs(string tableName, string oldValue, string newValue)
			{
				TableName = tableName;
				OldValue = oldValue;
				NewValue = newValue;
			}
		}

		/// <summary>
		/// Wraps two optional getters. A getter passed as null makes the matching Get method return
		/// null instead of throwing. The cache-info strings are only stored and returned, never
		/// interpreted here.
		/// </summary>
		protected class GetterCacheEntry<T> : ICacheProvider where T : class
		{
			private readonly Func<object, T> interactiveGetter;

			private readonly Func<object, T> planningGetter;

			private string interactiveCacheInfo;

			private string planningCacheInfo;

			public string InteractiveCacheInfo
			{
				get
				{
					return interactiveCacheInfo;
				}
				set
				{
					interactiveCacheInfo = value;
				}
			}

			public string PlanningCacheInfo
			{
				get
				{
					return planningCacheInfo;
				}
				set
				{
					planningCacheInfo = value;
				}
			}

			public object GetInteractive(object args)
			{
				Func<object, T> getter = interactiveGetter;
				T result;
				if (getter == null)
				{
					T empty;
					empty = null;
					result = empty;
				}
				else
				{
					result = getter(args);
				}
				return result;
			}

			public object GetPlanning(object args)
			{
				Func<object, T> getter = planningGetter;
				T result;
				if (getter == null)
				{
					T empty;
					empty = null;
					result = empty;
				}
				else
				{
					result = getter(args);
				}
				return result;
			}

			public Type ValueType
			{
				get
				{
					return typeof(T);
				}
			}

			/// <summary>
			/// Explicit interface member exposing ValueType; VerifyDashboardDataSources checks this
			/// type for a parameterless constructor.
			/// </summary>
			Type ICacheProvider.CacheValueType
			{
				get
				{
					return ValueType;
				}
			}

			public GetterCacheEntry(Func<object, T> interactiveGetter, Func<object, T> planningGetter)
			{
				this.interactiveGetter = interactiveGetter;
				this.planningGetter = planningGetter;
			}
		}

		private readonly ModelSession session;

		private string selectedDashboard;

		/// <summary>
		/// Its keys decide which dashboards exist: GetDataNames, GetDataCount and WriteXml all
		/// enumerate this dictionary, not the traits or chart-item dictionaries.
		/// </summary>
		private readonly Dictionary<string, byte[]> dashboardData = new Dictionary<string, byte[]>();

		private readonly Dictionary<string, string[]> dashboardTraits = new Dictionary<string, string[]>();

		private readonly Dictionary<string, Dictionary<string, DashboardChartItem>> dashboardChartItems = new Dictionary<string, Dictionary<string, DashboardChartItem>>();

		/// <summary>
		/// May hold names that no longer have data; GetDataNames filters them out when ordering.
		/// </summary>
		private List<string> presentationOrder = new List<string>();

		/// <summary>
		/// Filled only by ReadXml; maps a dashboard name to the archive entry it was loaded from.
		/// </summary>
		private readonly Dictionary<string, string> dataFileNames = new Dictionary<string, string>();

		private const string DashboardReportElement = "DashboardReport";

		private const string ChartItemElement = "DashboardChartItem";

		private readonly object syncRoot = new object();

		private readonly List<string> additionalDataSources = new List<string>();

		/// <summary>
		/// Null until first read through NameToDatasourceMap; ResetDatasourceMap sets it back to
		/// null so the next access rebuilds it.
		/// </summary>
		private Dictionary<string, ICacheProvider> nameToDatasourceMap;

		/// <summary>
		/// The two AddAllocationChanged overloads are chosen by delegate shape: two arguments for a
		/// table rename, three for a column rename.
		/// </summary>
		public DashboardStoreBase(ModelSession session)
		{
			this.session = session;
			this.session.GetObjectDefinition().AddAllocationChanged(new Action<BoundTable, string>(Table_NameChanged));
			this.session.GetObjectDefinition().AddAllocationChanged(new Action<BoundTable, string, string>(Column_NameChanged));
		}

		protected ModelSession Host
		{
			get
			{
				return session;
			}
		}

		protected abstract string XmlTopLevelElement { get; }

		/// <summary>
		/// Interactive keys are copied to a list inside the lock so the map is not enumerated after
		/// the lock is released. Additional data sources count only if they are also planning keys.
		/// Example: interactive "Table.A", planning "Plan.B", additional ["Plan.B", "X"] gives
		/// "Plan.B", "Table.A", sorted with the default string comparer.
		/// </summary>
		public IEnumerable<string> GetAllNames()
		{
			IEnumerable<string> interactiveNames;
			lock (syncRoot)
			{
				interactiveNames = (from x in NameToDatasourceMap
					where !IsPlanning(x)
					select x.Key).ToList();
			}
			IEnumerable<string> sourceNames = Enumerable.Empty<string>();
			if (GetAdditionalDataSources().Count > 0)
			{
				sourceNames = GetAdditionalDataSources().Intersect(GetPlanningNames());
			}
			return Enumerable.OrderBy(interactiveNames.Concat(sourceNames), (string x) => x);
		}

		public IEnumerable<string> GetPlanningNames()
		{
			IEnumerable<string> planningNames;
			lock (syncRoot)
			{
				planningNames = (from x in NameToDatasourceMap
					where IsPlanning(x)
					select x.Key).ToList();
			}
			return Enumerable.OrderBy(planningNames, (string x) => x);
		}

		/// <summary>
		/// Compares the provider's generic type definition with TimeBucketConstraintSet&lt;,&gt;.
		/// GetGenericTypeDefinition throws for a non-generic type, so every provider in the map
		/// must be generic; a GetterCacheEntry&lt;T&gt; counts as interactive.
		/// </summary>
		private static bool IsPlanning(KeyValuePair<string, ICacheProvider> entry)
		{
			return entry.Value.GetType().GetGenericTypeDefinition() == typeof(TimeBucketConstraintSet<,>);
		}

		public int GetDataCount()
		{
			return dashboardData.Count;
		}

		/// <summary>
		/// With nothing selected, falls back to the first name in presentation order, or null when
		/// no dashboards exist. A stored name is returned as is, even if its data has since been
		/// removed.
		/// </summary>
		public string GetSelectedDashboard()
		{
			if (selectedDashboard == null)
			{
				return Enumerable.FirstOrDefault<string>(GetDataNames());
			}
			return selectedDashboard;
		}

		/// <summary>
		/// Marks a refresh as pending and the project as modified before raising the change event;
		/// all of this happens even when the name is unchanged.
		/// </summary>
		public void SetSelectedDashboard(string name)
		{
			selectedDashboard = name;
			if (session != null)
			{
				session.MarkRefreshPending();
				if (session.Project != null)
				{
					session.Project.RaiseModified();
				}
			}
			RaiseDashboardChanged();
		}

		private event EventHandler SelectedDashboardChanged;

		public void AddSelectedDashboardChanged(EventHandler handler)
		{
			SelectedDashboardChanged += handler;
		}

		public void RemoveSelectedDashboardChanged(EventHandler handler)
		{
			SelectedDashboardChanged -= handler;
		}

		public event EventHandler<TableRenamedEventArgs> DatasourceRenamed;

		public event EventHandler<ValueChangedEventArgs> ElementRenamed;

		/// <summary>
		/// Keys are the table name prefixed with "Table.". Example: renaming Orders to Sales moves
		/// "Table.Orders" to "Table.Sales". The event is raised even when the map is not built yet
		/// or holds no such key; it is skipped only when the name is unchanged.
		/// </summary>
		private void Table_NameChanged(BoundTable table, string oldName)
		{
			if (!(oldName == table.Name))
			{
				string oldKey = "Table." + oldName;
				string newKey = "Table." + table.Name;
				lock (syncRoot)
				{
					if (nameToDatasourceMap != null && nameToDatasourceMap.TryGetValue(oldKey, out ICacheProvider entry))
					{
						nameToDatasourceMap.Remove(oldKey);
						nameToDatasourceMap[newKey] = entry;
					}
				}
				OnDatasourceRenamed(oldKey, newKey);
			}
		}

		/// <summary>
		/// Ignores empty names and same-name renames (ordinal comparison), then reports the column
		/// change under the table's current key.
		/// </summary>
		private void Column_NameChanged(BoundTable table, string oldName, string newName)
		{
			if (string.IsNullOrEmpty(oldName) || string.IsNullOrEmpty(newName))
			{
				return;
			}
			if (string.Equals(oldName, newName, StringComparison.Ordinal))
			{
				return;
			}
			string tableKey = "Table." + table.Name;
			OnElementRenamed(tableKey, oldName, newName);
		}

		private void OnDatasourceRenamed(string oldName, string newName)
		{
			DatasourceRenamed?.Invoke(this, new TableRenamedEventArgs(oldName, newName));
		}

		private void OnElementRenamed(string tableName, string oldValue, string newValue)
		{
			ElementRenamed?.Invoke(this, new ValueChangedEventArgs(tableName, oldValue, newValue));
		}

		/// <summary>
		/// Returns the values that were there before, so passing the result back restores the
		/// earlier state exactly. A null field in newData removes that entry. Selection and
		/// presentation order are left alone, and the object definition is told to apply changes
		/// afterwards.
		/// </summary>
		public DashboardData ReplaceData(string name, DashboardData newData)
		{
			dashboardData.TryGetValue(name, out var data);
			dashboardTraits.TryGetValue(name, out var traits);
			dashboardChartItems.TryGetValue(name, out var chartItems);
			DashboardData previous = new DashboardData(data, traits, chartItems);
			if (newData.Data != null)
			{
				dashboardData[name] = newData.Data;
			}
			else
			{
				dashboardData.Remove(name);
			}
			if (newData.Traits != null)
			{
				dashboardTraits[name] = newData.Traits;
			}
			else
			{
				dashboardTraits.Remove(name);
			}
			if (newData.ChartItems != null)
			{
				dashboardChartItems[name] = newData.ChartItems;
			}
			else
			{
				dashboardChartItems?.Remove(name);
			}
			session.GetObjectDefinition().ApplyChanges();
			return previous;
		}

		/// <summary>
		/// Returns whatever was stored, with null fields where nothing was.
		/// </summary>
		public DashboardData RemoveData(string name)
		{
			dashboardData.TryGetValue(name, out var data);
			dashboardData.Remove(name);
			dashboardTraits.TryGetValue(name, out var traits);
			dashboardTraits.Remove(name);
			dashboardChartItems.TryGetValue(name, out var chartItems);
			dashboardChartItems.Remove(name);
			session.GetObjectDefinition().ApplyChanges();
			return new DashboardData(data, traits, chartItems);
		}

		/// <summary>
		/// MemoryStream(byte[]) wraps the stored array without copying it.
		/// </summary>
		public Stream OpenDataStream(string name)
		{
			if (name != null && dashboardData.TryGetValue(name, out var value))
			{
				return new MemoryStream(value);
			}
			return null;
		}

		/// <summary>
		/// Returns an empty dictionary when the name is null or nothing is stored. When entries
		/// exist but none matches the name, TryGetValue sets the result to null. A match returns
		/// the stored dictionary itself, not a copy.
		/// </summary>
		public Dictionary<string, DashboardChartItem> GetChartItems(string name)
		{
			Dictionary<string, DashboardChartItem> dictionary = new Dictionary<string, DashboardChartItem>();
			if (name != null && dashboardChartItems != null && dashboardChartItems.Count > 0)
			{
				dashboardChartItems.TryGetValue(name, out dictionary);
				return dictionary;
			}
			return dictionary;
		}

		/// <summary>
		/// Copies the byte array and trait array. The chart-item dictionary is new, but its
		/// DashboardChartItem values are shared with the store. Without data for the key, all
		/// fields are null, even if traits exist.
		/// </summary>
		public DashboardData CloneData(string searchKey)
		{
			if (searchKey != null && dashboardData.TryGetValue(searchKey, out var value))
			{
				Dictionary<string, DashboardChartItem> dictionary = null;
				dashboardTraits.TryGetValue(searchKey, out var value2);
				dashboardChartItems?.TryGetValue(searchKey, out dictionary);
				return new DashboardData((byte[])value.Clone(), value2?.Clone() as string[], dictionary?.ToDictionary((KeyValuePair<string, DashboardChartItem> x) => x.Key, (KeyValuePair<string, DashboardChartItem> x) => x.Value));
			}
			return new DashboardData(null, null, null);
		}

		private List<string> DashboardPresentationOrder
		{
			get
			{
				return presentationOrder;
			}
			set
			{
				presentationOrder = value;
			}
		}

		/// <summary>
		/// Null becomes an empty list; the list itself is kept by reference.
		/// </summary>
		public void UpdatePresentationOrder(List<string> order)
		{
			DashboardPresentationOrder = order ?? new List<string>();
		}

		/// <summary>
		/// Names in presentation order come first, then the rest in dictionary order. Example:
		/// order ["B", "Z", "A"] with data A, B, C yields B, A, C. Intersect also drops duplicates
		/// in the order list.
		/// </summary>
		public IEnumerable<string> GetDataNames()
		{
			IEnumerable<string> source = dashboardData.Select((KeyValuePair<string, byte[]> x) => x.Key);
			List<string> list = DashboardPresentationOrder.Intersect(source).ToList();
			return list.Concat(source.Except(list));
		}

		/// <summary>
		/// Returns a copy, so callers cannot change stored traits. Blank or unknown names give an
		/// empty array.
		/// </summary>
		public string[] GetTraits(string dashboardName)
		{
			if (!string.IsNullOrWhiteSpace(dashboardName))
			{
				if (dashboardTraits.TryGetValue(dashboardName, out var value))
				{
					return (string[])value.Clone();
				}
				return new string[0];
			}
			return new string[0];
		}

		/// <summary>
		/// Stores a copy. A null or empty array removes the entry rather than storing an empty one.
		/// </summary>
		public void SetTraits(string dashboardName, string[] traitValues)
		{
			if (string.IsNullOrWhiteSpace(dashboardName))
			{
				return;
			}
			if (traitValues == null || traitValues.Length == 0)
			{
				dashboardTraits.Remove(dashboardName);
			}
			else
			{
				dashboardTraits[dashboardName] = (string[])traitValues.Clone();
			}
		}

		private void RaiseDashboardChanged()
		{
			if (this.SelectedDashboardChanged != null)
			{
				this.SelectedDashboardChanged(this, EventArgs.Empty);
			}
		}

		/// <summary>
		/// Dictionary lookup throws on a null name. Returns null for dashboards not loaded from an
		/// archive.
		/// </summary>
		public string GetDataFileName(string name)
		{
			if (dataFileNames.TryGetValue(name, out var fileName))
			{
				return fileName;
			}
			return null;
		}

		internal abstract void FillNameToDatasourceMap(Dictionary<string, ICacheProvider> map);

		/// <summary>
		/// Writes nothing at all when there are no dashboards and no additional sources.
		/// </summary>
		public void WriteXml(XmlWriter writer, ItemsDocumentWriter document)
		{
			if (dashboardData.Count <= 0 && GetAdditionalDataSources().Count <= 0)
			{
				return;
			}
			writer.WriteStartElement(XmlTopLevelElement);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "SelectedDashboard", selectedDashboard);
			// ReadXml splits this value back with Split(',').
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "PresentationOrder", string.Join(",", DashboardPresentationOrder));
			foreach (KeyValuePair<string, byte[]> dashboard in dashboardData)
			{
				writer.WriteStartElement(DashboardReportElement);
				XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", dashboard.Key);
				// Keeps only letters, digits and underscores from "session_dashboard". Example:
				// session "Plant 1" and dashboard "Q-3 view" give "Plant1_Q3view", stored as
				// Data\Dashboards\Plant1_Q3view.xml.
				string fileName = new string(Enumerable.ToArray<char>(Enumerable.Where<char>(string.Format("{0}_{1}", session.Name, dashboard.Key), (char x) => char.IsLetterOrDigit(x) || x == '_')));
				IArchiveEntry entry = document.Archive.CreateEntry("Data\\Dashboards\\" + fileName + ".xml");
				using (Stream stream = entry.OpenWriteStream())
				{
					stream.Write(dashboard.Value, 0, dashboard.Value.Length);
				}
				// The entry name recorded here is what ReadXml passes to OpenReadStream.
				XmlFormatter.WriteAttributeIfNotEmpty(writer, "Data", entry.Name);
				string[] array = GetTraits(dashboard.Key);
				if (array != null && array.Length != 0)
				{
					XmlFormatter.WriteAttributeIfNotEmpty(writer, "Traits", string.Join(",", array));
				}
				Dictionary<string, DashboardChartItem> chartItems = GetChartItems(dashboard.Key);
				if (chartItems != null && chartItems.Count > 0)
				{
					foreach (KeyValuePair<string, DashboardChartItem> item in chartItems)
					{
						item.Value.WriteToXML(writer, item.Key);
					}
				}
				writer.WriteEndElement();
			}
			if (GetAdditionalDataSources().Count > 0)
			{
				writer.WriteStartElement("AdditionalDataSources");
				foreach (string item2 in GetAdditionalDataSources())
				{
					writer.WriteStartElement("AdditionalDataSource");
					XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", item2);
					// Only enabled sources are kept in the list, so every one is written as
					// enabled; ReadXml drops any that are not.
					XmlFormatter.WriteBoolAttributeIfTrue(writer, "Enabled", true);
					writer.WriteEndElement();
				}
				writer.WriteEndElement();
			}
			writer.WriteEndElement();
		}

		/// <summary>
		/// The first callback reads the top element's attributes, and the second is called for each
		/// child, returning true when it recognises the element. DashboardReport children restore
		/// data, traits and chart items; AdditionalDataSources children append to the existing list
		/// without clearing it.
		/// </summary>
		public bool ReadXml(XmlReader reader, XmlReadContext context)
		{
			return XmlFormatter.ReadSimpleElement(reader, XmlTopLevelElement, (XmlReader topElement) =>
			{
				XmlFormatter.ReadBoolAttribute(reader, "SelectedDashboard", (string x) =>
				{
					selectedDashboard = x;
				});
				XmlFormatter.ReadBoolAttribute(reader, "PresentationOrder", (string x) =>
				{
					UpdatePresentationOrder(x.Split(',').ToList());
				});
			}, (XmlReader element) =>
			{
				string dashboardName = null;
				Dictionary<string, DashboardChartItem> dictionary = null;
				// The attribute callback sets the captured dictionary for this dashboard, creating
				// and storing one if needed. Chart elements read while it is still null return
				// false and are not stored.
				if (XmlFormatter.ReadSimpleElement(element, DashboardReportElement, (XmlReader dashboardElement) =>
				{
					string dataFileName = null;
					XmlFormatter.ReadBoolAttribute(reader, "Name", (string x) =>
					{
						dashboardName = x;
					});
					XmlFormatter.ReadBoolAttribute(reader, "Data", (string x) =>
					{
						dataFileName = x;
					});
					if (dashboardName != null && dataFileName != null)
					{
						dataFileNames[dashboardName] = dataFileName;
						// OpenReadStream may yield null; the file name is still recorded, but no
						// data is added for the dashboard.
						using (Stream stream = context.Archive().OpenReadStream(dataFileName))
						{
							if (stream != null)
							{
								// Copying into a MemoryStream gives the store its own byte array
								// that is independent of the archive stream.
								MemoryStream memoryStream = new MemoryStream();
								stream.CopyTo(memoryStream);
								dashboardData[dashboardName] = memoryStream.ToArray();
							}
						}
					}
					if (dashboardName != null)
					{
						XmlFormatter.ReadBoolAttribute(reader, "Traits", (string x) =>
						{
							this.SetTraits(dashboardName, x.Split(','));
						});
						if (!dashboardChartItems.TryGetValue(dashboardName, out dictionary))
						{
							dictionary = new Dictionary<string, DashboardChartItem>();
							dashboardChartItems[dashboardName] = dictionary;
						}
					}
				}, (XmlReader chartElement) =>
				{
					DashboardChartItem dashboardChartItem = new DashboardChartItem();
					if (dashboardChartItem.ReadFromXML(chartElement, out var key) && dictionary != null)
					{
						dictionary[key] = dashboardChartItem;
						return true;
					}
					return false;
				}))
				{
					return true;
				}
				if (XmlFormatter.ReadSimpleElement(element, "AdditionalDataSources", null, (XmlReader sourcesElement) =>
				{
					return XmlFormatter.ReadSimpleElement(sourcesElement, "AdditionalDataSource", (XmlReader sourceElement) =>
					{
						string text = string.Empty;
						bool enabled = false;
						XmlFormatter.ReadBoolAttribute(sourceElement, "Name", (string x) =>
						{
							text = x;
						});
						XmlFormatter.ReadBoolAttribute(sourceElement, "Enabled", (bool x) =>
						{
							enabled = x;
						});
						// Sources that are disabled or have blank names are skipped, which matches
						// WriteXml writing only enabled ones.
						if (enabled && !string.IsNullOrWhiteSpace(text))
						{
							GetAdditionalDataSources().Add(text);
						}
					}, null);
				}))
				{
					return true;
				}
				return false;
			});
		}

		/// <summary>
		/// Creates a new instance on every call from the session's app context.
		/// </summary>
		protected LicenseManager GetDataSerializer()
		{
			return LicenseManager.Create(session.GetAppContext());
		}

		/// <summary>
		/// Double-checked lazy initialisation. The field is assigned first, and the subclass then
		/// fills the map while syncRoot is held.
		/// </summary>
		private Dictionary<string, ICacheProvider> NameToDatasourceMap
		{
			get
			{
				if (nameToDatasourceMap == null)
				{
					lock (syncRoot)
					{
						if (nameToDatasourceMap == null)
						{
							nameToDatasourceMap = new Dictionary<string, ICacheProvider>();
							FillNameToDatasourceMap(nameToDatasourceMap);
						}
					}
				}
				return nameToDatasourceMap;
			}
		}

		/// <summary>
		/// Subclasses call this when their data sources change, so the next lookup rebuilds the map
		/// through FillNameToDatasourceMap.
		/// </summary>
		protected void ResetDatasourceMap()
		{
			lock (syncRoot)
			{
				nameToDatasourceMap = null;
			}
		}

		/// <summary>
		/// The Conditional attribute removes calls to this method outside DEBUG builds. It collects
		/// every provider value type that has no public parameterless constructor and throws one
		/// exception listing them all.
		/// </summary>
		[Conditional("DEBUG")]
		private void VerifyDashboardDataSources(Dictionary<string, ICacheProvider> map)
		{
			string[] array = Enumerable.ToArray<string>(Enumerable.Select<Type, string>(Enumerable.Where<Type>(Enumerable.Select<ICacheProvider, Type>(map.Values, (ICacheProvider x) => x.CacheValueType), (Type x) => !Enumerable.Any(x.GetConstructors(), (c) => c.GetParameters().Length == 0)), (Type x) => "Type '" + x.Name + "' does not have a default constructor and should."));
			if (array.Length != 0)
			{
				throw new ApplicationException(string.Join(Environment.NewLine, array));
			}
		}

		/// <summary>
		/// Null means either an unknown key or a getter that returned null. The getter runs while
		/// syncRoot is held.
		/// </summary>
		public object GetInteractiveValue(string searchKey, object args)
		{
			lock (syncRoot)
			{
				if (NameToDatasourceMap.TryGetValue(searchKey, out var value))
				{
					return value.GetInteractive(args);
				}
			}
			return null;
		}

		public object GetPlanningValue(string searchKey, object args)
		{
			lock (syncRoot)
			{
				if (NameToDatasourceMap.TryGetValue(searchKey, out var value))
				{
					return value.GetPlanning(args);
				}
			}
			return null;
		}

		public string GetInteractiveCacheInfo(string searchKey)
		{
			lock (syncRoot)
			{
				if (NameToDatasourceMap.TryGetValue(searchKey, out var value))
				{
					return value.InteractiveCacheInfo;
				}
			}
			return null;
		}

		/// <summary>
		/// An unknown key is silently ignored; no entry is created.
		/// </summary>
		public void SetInteractiveCacheInfo(string searchKey, string cacheInfo)
		{
			lock (syncRoot)
			{
				if (NameToDatasourceMap.TryGetValue(searchKey, out var value))
				{
					value.InteractiveCacheInfo = cacheInfo;
				}
			}
		}

		public string GetPlanningCacheInfo(string searchKey)
		{
			lock (syncRoot)
			{
				if (NameToDatasourceMap.TryGetValue(searchKey, out var value))
				{
					return value.PlanningCacheInfo;
				}
			}
			return null;
		}

		public void SetPlanningCacheInfo(string searchKey, string cacheInfo)
		{
			lock (syncRoot)
			{
				if (NameToDatasourceMap.TryGetValue(searchKey, out var value))
				{
					value.PlanningCacheInfo = cacheInfo;
				}
			}
		}

		/// <summary>
		/// Returns the live list, so callers such as ReadXml add to it directly.
		/// </summary>
		public List<string> GetAdditionalDataSources()
		{
			return additionalDataSources;
		}
	}
}
