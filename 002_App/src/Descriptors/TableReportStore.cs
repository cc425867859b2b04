/*
 * Holds named table reports as ResourceData (bytes plus a text data source name), together with
 * per-report trait lists, a presentation order and a selected report. WriteReports saves them into
 * an XML element and writes each report's bytes to a separate archive entry. ReadReports restores
 * them from that XML and records each archive path for GetDataPath. The constructor subscribes to
 * the model's table list and allocation callback. A rename rewrites data source names of the form
 * "Table.<name>", and any list change drops the cached join-view factories, which are rebuilt
 * lazily from the current tables on the next lookup.
 */
namespace Descriptors
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.IO;
    using System.Linq;
    using System.Xml;
    using App.Experiments;
    using Tables;
    using Xml;

    internal class TableReportStore
    {
        private readonly ModelSession model; // Model
        /// <summary>
        /// The text part of each value is its data source name; for tables this has the form
        /// "Table.&lt;name&gt;".
        /// </summary>
        private readonly Dictionary<string, ResourceData> reports = new Dictionary<string, ResourceData>();
        /// <summary>
        /// Archive path each report was read from; only ReadReports fills this.
        /// </summary>
        private readonly Dictionary<string, string> dataPaths = new Dictionary<string, string>();
        /// <summary>
        /// Stored as copies, and an entry is kept only while it has at least one trait.
        /// </summary>
        private readonly Dictionary<string, string[]> traits = new Dictionary<string, string[]>();
        private List<string> presentationOrder = new List<string>();
        private string selectedTableReport;
        private const string TableReportsElement = "TableReports";
        private const string TableReportElement = "TableReport";
        /// <summary>
        /// Lazily built map from "Table.&lt;name&gt;" to a pair of factories for Format0 and
        /// Format1 join views. Null means it must be rebuilt.
        /// </summary>
        private Dictionary<string, Tuple<Func<object>, Func<object>>> joinViewFactories;

        public event EventHandler ReportsChanged;

        public TableReportStore(ModelSession session)
        {
            this.model = session;
            // The list subscription invalidates the join-view cache, and the rename callback
            // retargets report data sources.
            this.model.GetObjectDefinition().GetScheduleHelper().ListChanged += new ListChangedEventHandler(this.OnTablesListChanged);
            this.model.GetObjectDefinition().AddAllocationChanged(new Action<BoundTable, string>(this.OnTableRenamed));
        }

        private void OnTableRenamed(BoundTable table, string oldName)
        {
            // Iterates a snapshot because the loop replaces dictionary values. For example, when
            // table Orders is renamed to Sales, a report bound to "Table.Orders" is rebuilt with
            // the same bytes and "Table.Sales".
            foreach (KeyValuePair<string, ResourceData> entry in (this.reports.ToList()))
            {
                if (entry.Value.GetText() == "Table." + oldName)
                {
                    this.reports[entry.Key] = new ResourceData(entry.Value.GetBytes(), "Table." + table.Name);
                }
            }
        }


        private void OnTablesListChanged(object sender, ListChangedEventArgs e)
        {
            this.joinViewFactories = null;
        }

        /// <summary>
        /// Adds or replaces a report. Returns true with the replaced value in previous when the
        /// name already existed; otherwise returns false with previous at its default.
        /// </summary>
        public bool SetReport(string name, ResourceData report, out ResourceData previous)
        {
            previous = default(ResourceData);
            bool existed = this.reports.TryGetValue(name, out previous);
            this.reports[name] = report;
            return existed;
        }

        /// <summary>
        /// Returns whether the name was present; removing a missing name changes nothing.
        /// </summary>
        public bool RemoveReport(string name, out ResourceData report)
        {
            report = default(ResourceData);
            bool existed = this.reports.TryGetValue(name, out report);
            this.reports.Remove(name);
            return existed;
        }

        public bool TryGetReport(string name, out ResourceData report)
        {
            report = default(ResourceData);
            // The null check is needed because Dictionary.TryGetValue throws on a null key.
            if ((name != null) && this.reports.TryGetValue(name, out report))
            {
                return true;
            }
            return false;
        }


        private List<string> PresentationOrder
        {
            get
            {
                return this.presentationOrder;
            }
            set
            {
                this.presentationOrder = value;
            }
        }


        public void SetPresentationOrder(List<string> order)
        {
            // A null order is stored as an empty list, so GetOrderedReportNames and WriteReports
            // never see null.
            this.PresentationOrder = order ?? new List<string>();
        }


        public IEnumerable<string> GetOrderedReportNames()
        {
            // Names in PresentationOrder come first in that order, keeping only those that still
            // exist, followed by the remaining reports in dictionary order. For example, order [B,
            // X, A] with reports A, B and C gives B, A, C.
            IEnumerable<string> names = this.reports.Select(pair => pair.Key);
            List<string> ordered = this.PresentationOrder.Intersect(names).ToList();
            return ordered.Concat(names.Except(ordered));
        }

        public string[] GetTraits(string name)
        {
            if (!string.IsNullOrWhiteSpace(name))
            {
                string[] values = null;
                if (this.traits.TryGetValue(name, out values))
                {
                    // Returns a copy so callers cannot change the stored array. Blank or unknown
                    // names give an empty array, never null.
                    return (string[])values.Clone();
                }
            }
            return new string[0];
        }

        public void SetTraits(string name, string[] values)
        {
            if (string.IsNullOrWhiteSpace(name))
            {
                return;
            }
            // A null or empty array clears the entry, which keeps every stored trait array
            // non-empty.
            if ((values == null) || (values.Length == 0))
            {
                this.traits.Remove(name);
                return;
            }
            this.traits[name] = (string[])values.Clone();
        }


        /// <summary>
        /// With no explicit selection, the getter falls back to the first ordered name, or null
        /// when there are no reports. The setter marks the model for refresh, flags the project as
        /// modified when one exists, and raises ReportsChanged.
        /// </summary>
        public string SelectedTableReport
        {
            get
            {
                if (this.selectedTableReport == null)
                {
                    return this.GetOrderedReportNames().FirstOrDefault();
                }
                return this.selectedTableReport;
            }
            set
            {
                this.selectedTableReport = value;
                if (this.model != null)
                {
                    this.model.MarkRefreshPending();
                    if (this.model.Project != null)
                    {
                        this.model.Project.RaiseModified();
                    }
                }
                this.RaiseReportsChanged();
            }
        }

        private void RaiseReportsChanged()
        {
            if (this.ReportsChanged != null)
            {
                this.ReportsChanged(this, EventArgs.Empty);
            }
        }

        public string GetDataPath(string name)
        {
            string path = null;
            // Returns null for names not loaded by ReadReports.
            if (this.dataPaths.TryGetValue(name, out path))
            {
                return path;
            }
            return null;
        }


        public void WriteReports(XmlWriter writer, ItemsDocumentWriter documentWriter)
        {
            // When there are no reports, nothing is written, not even the wrapper element.
            if (this.reports.Count > 0)
            {
                writer.WriteStartElement(TableReportsElement);
                // Writes the raw field, so a selection that comes only from the getter's fallback
                // is not saved.
                XmlFormatter.WriteAttributeIfNotEmpty(writer, "SelectedTableReport", this.selectedTableReport);
                XmlFormatter.WriteAttributeIfNotEmpty(writer, "PresentationOrder", string.Join(",", this.PresentationOrder));
                foreach (KeyValuePair<string, ResourceData> entry in this.reports)
                {
                    writer.WriteStartElement(TableReportElement);
                    XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", entry.Key);
                    XmlFormatter.WriteAttributeIfNotEmpty(writer, "DataSourceName", entry.Value.GetText());
                    // Joins the model name and report name with an underscore, then drops every
                    // character that is not a letter, digit or underscore. For example, model "My
                    // Model" and report "Sales-1" give "MyModel_Sales1".
                    string fileName = new string(string.Format("{0}_{1}", this.model.Name, entry.Key).Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
                    IArchiveEntry archiveEntry = documentWriter.Archive.CreateEntry("Data\\TableReports\\" + fileName + ".xml");
                    using (var stream = archiveEntry.OpenWriteStream())
                    {
                        stream.Write(entry.Value.GetBytes(), 0, entry.Value.GetBytes().Length);
                    }
                    // The entry's Name goes into the Data attribute so that ReadReports can open
                    // the bytes again.
                    XmlFormatter.WriteAttributeIfNotEmpty(writer, "Data", archiveEntry.Name);
                    var reportTraits = this.GetTraits(entry.Key);
                    if ((reportTraits != null) && (reportTraits.Length > 0))
                    {
                        XmlFormatter.WriteAttributeIfNotEmpty(writer, "Traits", string.Join(",", reportTraits));
                    }
                    writer.WriteEndElement();
                }
                writer.WriteEndElement();
            }
        }


        public bool ReadReports(XmlReader reader, XmlReadContext context)
        {
            // The header callback restores the selection and the comma-separated presentation
            // order. The body callback reads each TableReport element in turn: its name, data
            // source and archive path, then its bytes, then its traits.
            return XmlFormatter.ReadSimpleElement(reader, TableReportsElement, header =>
            {
                XmlFormatter.ReadBoolAttribute(reader, "SelectedTableReport", value =>
                {
                    this.selectedTableReport = value;
                });
                XmlFormatter.ReadBoolAttribute(reader, "PresentationOrder", value =>
                {
                    this.SetPresentationOrder(value.Split(',').ToList());
                });
            }, body => XmlFormatter.ReadSimpleElement(body, TableReportElement, entryReader =>
            {
                string name = null;
                string dataSourceName = null;
                string dataPath = null;
                XmlFormatter.ReadBoolAttribute(reader, "Name", value =>
                {
                    name = value;
                });
                XmlFormatter.ReadBoolAttribute(reader, "DataSourceName", value =>
                {
                    dataSourceName = value;
                });
                XmlFormatter.ReadBoolAttribute(reader, "Data", value =>
                {
                    dataPath = value;
                });
                // The path is recorded even when no stream comes back; the report itself is added
                // only when one does.
                this.dataPaths[name] = dataPath;
                using (Stream stream = context.Archive().OpenReadStream(dataPath))
                {
                    if (stream != null)
                    {
                        // Copies the whole entry into memory, so the report owns its bytes after
                        // the archive stream is closed.
                        MemoryStream buffer = new MemoryStream();
                        stream.CopyTo(buffer);
                        this.reports[name] = new ResourceData(buffer.ToArray(), dataSourceName);
                    }
                }
                XmlFormatter.ReadBoolAttribute(reader, "Traits", value =>
                {
                    this.SetTraits(name, value.Split(','));
                });
            }, null));
        }

        private Dictionary<string, Tuple<Func<object>, Func<object>>> JoinViewFactories
        {
            get
            {
                // Built on first use from the tables the schedule helper currently holds, and
                // reused until OnTablesListChanged clears it. Each lambda captures its own loop
                // variable, so each key creates views of its own table.
                if (this.joinViewFactories == null)
                {
                    this.joinViewFactories = new Dictionary<string, Tuple<Func<object>, Func<object>>>();
                    foreach (var table in this.model.GetObjectDefinition().GetScheduleHelper())
                    {
                        this.joinViewFactories["Table." + table.Name] = Tuple.Create<Func<object>, Func<object>>(() => new Dorvetec.Containers.TableInnerJoinView(table, StatisticsFormat.Format0), () => new Dorvetec.Containers.TableInnerJoinView(table, StatisticsFormat.Format1));
                    }
                }
                return this.joinViewFactories;
            }
        }

        /// <summary>
        /// Creates a new Format0 view for a key such as "Table.Orders", or returns null when no
        /// current table has that key.
        /// </summary>
        public object CreateStandardJoinView(string key)
        {
            Tuple<Func<object>, Func<object>> factories = null;
            if (this.JoinViewFactories.TryGetValue(key, out factories))
            {
                return factories.Item1();
            }
            return null;
        }

        /// <summary>
        /// Uses the same lookup as CreateStandardJoinView but builds the Format1 view.
        /// </summary>
        public object CreateAlternateJoinView(string key)
        {
            Tuple<Func<object>, Func<object>> factories = null;
            if (this.JoinViewFactories.TryGetValue(key, out factories))
            {
                return factories.Item2();
            }
            return null;
        }
    }
}
