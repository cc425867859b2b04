#region

using System.Collections.Generic;
using System.Linq;
using System.Xml;
using Buffers;
using Expressions2;
using PropertyGrid;
using PropertyGrid2;
using EvlaRex.StatusObjects.DataSource;
using Storage;
using Xml;
using ExecutionContext = Calendars.ExecutionContext;

#endregion


namespace Experimentation
{
    #region

    /// <summary>
    /// What a chart-like status object tells the data sources it owns: whether it shows series
    /// and colors, a fixed argument (or null when the argument is an expression), whether a
    /// forced recompile is running, and that a data source changed.
    /// </summary>
    internal interface DataSourceOwner
    {
        bool SupportsSeries { get; }

        bool SupportsColor { get; }

        /// <summary>The argument every point takes, or null when each data source gives one.</summary>
        string FixedArgumentValue { get; }

        bool InForceRecompileExpressions { get; }

        /// <summary>The drawing the chart is in; its model names the expressions.</summary>
        App.Geometry.ChangeTracker Context { get; }

        /// <summary>The object the chart is attached to, or null; its definition names the expressions.</summary>
        IExportContext2 AssociatedObjectInstance { get; }

        void NotifyDataSourceUpdated(bool notify = true);
    }

    /// <summary>
    /// The data sources of a status chart: a list of DataSourceExpressions (series, argument,
    /// value and color expressions, or table references) that the chart evaluates into data
    /// points. The list is written as a DataSources element holding one DataSource element each.
    /// </summary>
    internal class DataSourceLink
    {
        private const string DataSourcesElementName = "DataSources";
        private const string DataSourceElementName = "DataSource";

        private readonly DataSourceOwner owner;
        private readonly string name;
        private readonly List<DataSourceExpressions> expressions = new List<DataSourceExpressions>();

        public DataSourceLink(DataSourceOwner owner, string name)
        {
            this.owner = owner;
            this.name = name;
            expressions.Add(new DataSourceExpressions(owner));
        }

        public DataSourceOwner GetOwner()
        {
            return owner;
        }

        /// <summary>The name of the chart kind the data sources belong to, for grid captions.</summary>
        public string GetName()
        {
            return name;
        }

        /// <summary>The data sources; grid row collections edit this list in place.</summary>
        public List<DataSourceExpressions> Expressions => expressions;

        /// <summary>
        /// The table the data sources read their rows from in table mode, or null; table
        /// reference expressions are checked against its columns.
        /// </summary>
        public Tables.BoundTable Table { get; set; }

        /// <summary>Some data source reads from a table (table mode) rather than from expressions.</summary>
        public bool UsesTable()
        {
            return expressions.Any(expression => expression.useTableMode);
        }

        /// <summary>The first data source (a new empty one when there is none).</summary>
        public DataSourceExpressions GetPrimaryDataSource()
        {
            if (expressions.Count == 0)
            {
                expressions.Add(new DataSourceExpressions(owner));
            }
            return expressions[0];
        }

        /// <summary>
        /// Reads data sources that older files kept as XML text in an attribute of the chart:
        /// either a whole DataSources element or a single DataSource element, which becomes the
        /// first data source. Text that is not XML is ignored.
        /// </summary>
        public void ReadLegacyXml(string text)
        {
            try
            {
                using (XmlReader reader = XmlReader.Create(new System.IO.StringReader(text)))
                {
                    reader.MoveToContent();
                    if (reader.Name == DataSourcesElementName)
                    {
                        ReadXml(reader, null);
                    }
                    else if (reader.Name == DataSourceElementName)
                    {
                        GetPrimaryDataSource().ReadXml(reader);
                    }
                }
            }
            catch (XmlException)
            {
            }
        }

        /// <summary>Adds an empty data source at the end and returns it.</summary>
        public DataSourceExpressions AddDataSource()
        {
            DataSourceExpressions expression = new DataSourceExpressions(owner);
            expressions.Add(expression);
            owner.NotifyDataSourceUpdated(true);
            return expression;
        }

        /// <summary>
        /// The argument expression of the first data source that has one, or null when every
        /// point is stamped with the time it is taken.
        /// </summary>
        public ExpressionProperty2 ArgumentExpression
        {
            get
            {
                foreach (DataSourceExpressions expression in expressions)
                {
                    if (expression.GetArgumentExpression().HasExpression)
                    {
                        return expression.GetArgumentExpression();
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// Points are placed by time: the owner fixes the argument (a plot's current time) or no
        /// data source gives an argument expression.
        /// </summary>
        public bool HasTimeBasedArgument()
        {
            return owner.FixedArgumentValue != null || ArgumentExpression == null;
        }

        /// <summary>The compiled expressions of all data sources.</summary>
        public IEnumerable<IExpressionNode> GetExpressions()
        {
            return expressions.SelectMany(expression => expression.GetEvaluatedExpressions());
        }

        /// <summary>Compiles every data source's expressions again from their texts.</summary>
        public void RecompileExpressions()
        {
            foreach (DataSourceExpressions expression in expressions)
            {
                expression.RefreshExpressions();
            }
        }

        /// <summary>The owner's states changed: expressions that name them compile again.</summary>
        public void OnStateChanged(Bindings.StateVariableDefinition state, PropertyGrid.ChangeScope scope)
        {
            RecompileExpressions();
            owner.NotifyDataSourceUpdated(false);
        }

        /// <summary>A table changed: table references and expressions compile again.</summary>
        public void OnTableChanged(Tables.BoundTable table, PropertyGrid.ChangeScope scope)
        {
            RecompileExpressions();
            owner.NotifyDataSourceUpdated(true);
        }

        /// <summary>Back to a single empty data source.</summary>
        public void Reset()
        {
            expressions.Clear();
            expressions.Add(new DataSourceExpressions(owner));
            owner.NotifyDataSourceUpdated(true);
        }

        /// <summary>Makes the other link's data sources copies of these.</summary>
        public void CopyTo(DataSourceLink other)
        {
            other.expressions.Clear();
            foreach (DataSourceExpressions expression in expressions)
            {
                DataSourceExpressions copy = new DataSourceExpressions(other.owner);
                expression.CopyFrom(copy);
                other.expressions.Add(copy);
            }
        }

        /// <summary>One data point per data source, evaluated for the run space.</summary>
        public IEnumerable<DataPoint> GetDataPoints(ObjectRunSpace runSpace)
        {
            foreach (DataSourceExpressions expression in expressions)
            {
                yield return expression.GetDataPoint((ExecutionContext)runSpace, runSpace);
            }
        }

        /// <summary>Adds the rows of every data source to the grid.</summary>
        public TreeItemList AddGridProperties(TreeItemList items, Bindings.ObjectDefinition definition)
        {
            foreach (DataSourceExpressions expression in expressions)
            {
                expression.GetGridPropertyItemList(items, definition);
            }
            return items;
        }

        public void WriteXml(XmlWriter writer)
        {
            writer.WriteStartElement(DataSourcesElementName);
            foreach (DataSourceExpressions expression in expressions)
            {
                writer.WriteStartElement(DataSourceElementName);
                expression.WriteXml(writer);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>Reads a DataSources element; false when the reader is not on one.</summary>
        public bool ReadXml(XmlReader reader, XmlReadContext context)
        {
            bool first = true;
            return XmlFormatter.ReadSimpleElement(reader, DataSourcesElementName, null, body =>
                XmlFormatter.ReadSimpleElement(body, DataSourceElementName, dataSource =>
                {
                    if (first)
                    {
                        expressions.Clear();
                        first = false;
                    }
                    DataSourceExpressions expression = new DataSourceExpressions(owner);
                    expression.ReadXml(dataSource);
                    expressions.Add(expression);
                }, null));
        }
    }

    #endregion
}
