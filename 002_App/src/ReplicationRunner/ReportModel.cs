/*
 * Collects fifteen statistic log blocks and a TableStore into one report that round-trips through
 * a binary stream. Save writes the blocks in a fixed order, handing each one a collection taken
 * from its owner's object definition, with the table data sixth. Load reads the same order back,
 * building every block with a null session and giving it a freshly created expression list in
 * place of that collection. The stream carries no header or block count, so any change to the
 * order or set of blocks in one method must be mirrored in the other.
 */
using System.IO;
using System.Linq;
using System.Threading;

namespace ReplicationRunner
{
    /// <summary>
    /// Blocks are assigned by the caller before Save, while the expression lists exposed by the
    /// read-only properties are only created by Load and stay null on a model that has only been
    /// saved.
    /// </summary>
    class ReportModel
    {
        /// <summary>
        /// Save dereferences each of these fifteen fields without a null check, so all must be
        /// assigned before Save runs or it throws NullReferenceException.
        /// </summary>
        private Properties.ResourceUsageLog summaryBlock;
        private Allocation.ConstraintLog detailBlock;
        private AllocationModel.ResourceStateLog chartBlock;
        private AllocationModel.ResourceCapacityLog legendBlock;
        private ModelHelpers.UsageLog valueBlock;
        private PeriodicStatistics.ObservationLog gridLayoutBlock;
        private PeriodicStatistics.TallyObservationLog gridPanelBlock;
        private PeriodicStatistics.MaterialUsageLog gridCellBlock;
        private Allocation.InventoryReviewLog footerBlock;
        private PeriodicStatistics.TaskLog gridRowBlock;
        private PeriodicStatistics.GridColumnBlock gridColumnBlock;
        private AllocationModel.ResourceInfoLog indexBlock;
        private PeriodicStatistics.PeriodicOutputStatisticLog groupBoxBlock;
        private PeriodicStatistics.PeriodicStateStatisticLog groupLayoutBlock;
        private PeriodicStatistics.PeriodicTallyStatisticLog groupHeaderBlock;
        /// <summary>
        /// Created by the constructor and replaced with a new instance by Load, so a reference
        /// taken from RecordStore before Load no longer reflects the loaded tables.
        /// </summary>
        private TableStore recordStore;
        /// <summary>
        /// Companion lists, one per block, are created by Load with a null object definition and
        /// handed to the matching block's read method.
        /// </summary>
        private Properties.ExpressionPickupLog listBlock;
        private Properties.ResourceStateLogExpressionList listIndexBlock;
        private AllocationModel.ResourceCapacityLogExpressionList mapBlock;
        private PeriodicStatistics.TaskLogExpressionCollection mapLayoutBlock;
        private PeriodicStatistics.MapHeaderBlock mapHeaderBlock;
        private AllocationModel.ResourceInfoLogExpressionList mapIndexBlock;
        private Allocation.ConstraintExpressionList formBlock;
        private ModelHelpers.TransporterLogExpressions formListBlock;
        private PeriodicStatistics.MaterialUsageLogExpressions formLayoutBlock;
        private Allocation.InventoryReviewLogExpressions formFooterBlock;
        private PeriodicStatistics.StateObservationExpressions formHeaderBlock;
        private PeriodicStatistics.TallyLogExpressionCollection formIndexBlock;
        private PeriodicStatistics.PeriodicOutputStatisticLogExpressions formGroupBlock;
        private PeriodicStatistics.PeriodicStateStatisticLogExpressions formGroupLayoutBlock;
        private PeriodicStatistics.PeriodicTallyLogExpressions formGroupHeaderBlock;

        /// <summary>
        /// The setter stores the reference as given; Load overwrites it with a newly built block.
        /// </summary>
        public Properties.ResourceUsageLog SummaryBlock
        {
            get { return this.summaryBlock; }
            set { this.summaryBlock = value; }
        }

        public Allocation.ConstraintLog DetailBlock
        {
            get { return this.detailBlock; }
            set { this.detailBlock = value; }
        }

        public AllocationModel.ResourceStateLog ChartBlock
        {
            get { return this.chartBlock; }
            set { this.chartBlock = value; }
        }

        public AllocationModel.ResourceCapacityLog LegendBlock
        {
            get { return this.legendBlock; }
            set { this.legendBlock = value; }
        }

        public ModelHelpers.UsageLog ValueBlock
        {
            get { return this.valueBlock; }
            set { this.valueBlock = value; }
        }

        public PeriodicStatistics.ObservationLog GridLayoutBlock
        {
            get { return this.gridLayoutBlock; }
            set { this.gridLayoutBlock = value; }
        }

        public PeriodicStatistics.TallyObservationLog GridPanelBlock
        {
            get { return this.gridPanelBlock; }
            set { this.gridPanelBlock = value; }
        }

        public PeriodicStatistics.MaterialUsageLog GridCellBlock
        {
            get { return this.gridCellBlock; }
            set { this.gridCellBlock = value; }
        }

        public Allocation.InventoryReviewLog FooterBlock
        {
            get { return this.footerBlock; }
            set { this.footerBlock = value; }
        }

        public PeriodicStatistics.TaskLog GridRowBlock
        {
            get { return this.gridRowBlock; }
            set { this.gridRowBlock = value; }
        }

        public PeriodicStatistics.GridColumnBlock GridColumnBlock
        {
            get { return this.gridColumnBlock; }
            set { this.gridColumnBlock = value; }
        }

        public AllocationModel.ResourceInfoLog IndexBlock
        {
            get { return this.indexBlock; }
            set { this.indexBlock = value; }
        }

        public PeriodicStatistics.PeriodicOutputStatisticLog GroupBoxBlock
        {
            get { return this.groupBoxBlock; }
            set { this.groupBoxBlock = value; }
        }

        public PeriodicStatistics.PeriodicStateStatisticLog GroupLayoutBlock
        {
            get { return this.groupLayoutBlock; }
            set { this.groupLayoutBlock = value; }
        }

        public PeriodicStatistics.PeriodicTallyStatisticLog GroupHeaderBlock
        {
            get { return this.groupHeaderBlock; }
            set { this.groupHeaderBlock = value; }
        }

        /// <summary>
        /// No setter: tables are added through the returned TableStore itself, and that instance is
        /// the one Save writes.
        /// </summary>
        public TableStore RecordStore
        {
            get { return this.recordStore; }
        }

        /// <summary>
        /// Null until Load, which passes it to SummaryBlock's ReadBinary.
        /// </summary>
        public Properties.ExpressionPickupLog ListBlock
        {
            get { return this.listBlock; }
        }

        public Properties.ResourceStateLogExpressionList ListIndexBlock
        {
            get { return this.listIndexBlock; }
        }

        public AllocationModel.ResourceCapacityLogExpressionList MapBlock
        {
            get { return this.mapBlock; }
        }

        public PeriodicStatistics.TaskLogExpressionCollection MapLayoutBlock
        {
            get { return this.mapLayoutBlock; }
        }

        public PeriodicStatistics.MapHeaderBlock MapHeaderBlock
        {
            get { return this.mapHeaderBlock; }
        }

        public AllocationModel.ResourceInfoLogExpressionList MapIndexBlock
        {
            get { return this.mapIndexBlock; }
        }

        public Allocation.ConstraintExpressionList FormBlock
        {
            get { return this.formBlock; }
        }

        public ModelHelpers.TransporterLogExpressions FormListBlock
        {
            get { return this.formListBlock; }
        }

        public PeriodicStatistics.MaterialUsageLogExpressions FormLayoutBlock
        {
            get { return this.formLayoutBlock; }
        }

        public Allocation.InventoryReviewLogExpressions FormFooterBlock
        {
            get { return this.formFooterBlock; }
        }

        public PeriodicStatistics.StateObservationExpressions FormHeaderBlock
        {
            get { return this.formHeaderBlock; }
        }

        public PeriodicStatistics.TallyLogExpressionCollection FormIndexBlock
        {
            get { return this.formIndexBlock; }
        }

        public PeriodicStatistics.PeriodicOutputStatisticLogExpressions FormGroupBlock
        {
            get { return this.formGroupBlock; }
        }

        public PeriodicStatistics.PeriodicStateStatisticLogExpressions FormGroupLayoutBlock
        {
            get { return this.formGroupLayoutBlock; }
        }

        public PeriodicStatistics.PeriodicTallyLogExpressions FormGroupHeaderBlock
        {
            get { return this.formGroupHeaderBlock; }
        }

        /// <summary>
        /// Only the table store is created here; the fifteen blocks start null and the companion
        /// lists stay null until Load.
        /// </summary>
        public ReportModel()
        {
            this.recordStore = new TableStore();
        }

        /// <summary>
        /// Save disposes its writer, which closes this MemoryStream, but ToArray still returns the
        /// written bytes after closing.
        /// </summary>
        public byte[] ToBytes()
        {
            MemoryStream memoryStream = new MemoryStream();
            this.Save((Stream)memoryStream);
            return memoryStream.ToArray();
        }

        public void Save(Stream stream)
        {
            // The writer is disposed at the end, closing the caller's stream too, so nothing can
            // be appended to it after Save.
            using (BinaryWriter binaryWriter = new BinaryWriter(stream))
            {
                // Each block is written together with one collection taken from the object
                // definition of the object it belongs to, reached through that block's own
                // accessor; the method and accessor names differ by block type but the pattern is
                // the same.
                this.SummaryBlock.WriteBinary(binaryWriter, this.SummaryBlock.GetResourceSource().GetObjectDefinition().getAnimationSettings());
                this.DetailBlock.WriteBinary(binaryWriter, this.DetailBlock.GetRunContext().GetObjectDefinition().getExpressionStore());
                this.ChartBlock.WriteBinary(binaryWriter, this.ChartBlock.GetOwner().GetObjectDefinition().getTagCollection());
                this.LegendBlock.WriteBinary(binaryWriter, this.LegendBlock.GetOwner().GetObjectDefinition().getDataCollection());
                this.ValueBlock.WriteBinary(binaryWriter, this.ValueBlock.GetHost().GetObjectDefinition().getResourceSettings());
                // The tables sit sixth, between ValueBlock and GridLayoutBlock, and Load reads
                // them at the same point; moving this line without moving the Read call shifts
                // every later block.
                this.recordStore.Write(binaryWriter);
                // Each remaining write method must stay paired with the read method Load calls for
                // the same block, since both sides must agree on the bytes.
                this.GridLayoutBlock.Serialize(binaryWriter, this.GridLayoutBlock.GetOwner().GetObjectDefinition().GetResourceCollection());
                this.GridPanelBlock.WriteTo(binaryWriter, this.GridPanelBlock.GetSource().GetObjectDefinition().GetNodeCollection());
                this.GridCellBlock.SaveTo(binaryWriter, this.GridCellBlock.GetContext().GetObjectDefinition().getViewSettings());
                this.FooterBlock.SaveTo(binaryWriter, this.FooterBlock.GetContext().GetObjectDefinition().getTaskSettings());
                this.GridRowBlock.WriteBinary(binaryWriter, this.GridRowBlock.HostContext().GetObjectDefinition().getStateCollection());
                this.GridColumnBlock.WriteBinary(binaryWriter, this.GridColumnBlock.HostContext().GetObjectDefinition().getStatisticsSettings());
                this.IndexBlock.WriteTo(binaryWriter, this.IndexBlock.Owner().GetObjectDefinition().getSourceCollection());
                // GroupBoxBlock is written with WriteRecordsBinary, whose counterpart in Load is
                // ReadRecordsBinary.
                this.GroupBoxBlock.WriteRecordsBinary(binaryWriter, this.GroupBoxBlock.GetOwner().GetObjectDefinition().GetLinkCollection());
                this.GroupLayoutBlock.WriteBinary(binaryWriter, this.GroupLayoutBlock.GetSource().GetObjectDefinition().GetRouteCollection());
                this.GroupHeaderBlock.WriteBinary(binaryWriter, this.GroupHeaderBlock.GetHost().GetObjectDefinition().GetPathCollection());
            }
        }

        public void Load(Stream stream, CancellationToken cancellationToken)
        {
            // The reader is disposed at the end, closing the caller's stream; reads advance
            // strictly in order, so the stream must be positioned at the first byte Save wrote.
            using (BinaryReader binaryReader = new BinaryReader(stream))
            {
                // Every companion list is recreated on each Load, replacing any from an earlier
                // Load, and must exist before the block read that receives it.
                this.listBlock = new Properties.ExpressionPickupLog((Storage.ObjectDefinition)null);
                this.listIndexBlock = new Properties.ResourceStateLogExpressionList((Storage.ObjectDefinition)null);
                this.mapBlock = new AllocationModel.ResourceCapacityLogExpressionList((Storage.ObjectDefinition)null);
                this.mapLayoutBlock = new PeriodicStatistics.TaskLogExpressionCollection((Storage.ObjectDefinition)null);
                this.mapHeaderBlock = new PeriodicStatistics.MapHeaderBlock((Storage.ObjectDefinition)null);
                this.mapIndexBlock = new AllocationModel.ResourceInfoLogExpressionList((Storage.ObjectDefinition)null);
                this.formBlock = new Allocation.ConstraintExpressionList((Storage.ObjectDefinition)null);
                this.formListBlock = new ModelHelpers.TransporterLogExpressions((Storage.ObjectDefinition)null);
                this.formLayoutBlock = new PeriodicStatistics.MaterialUsageLogExpressions((Storage.ObjectDefinition)null);
                this.formFooterBlock = new Allocation.InventoryReviewLogExpressions((Storage.ObjectDefinition)null);
                this.formHeaderBlock = new PeriodicStatistics.StateObservationExpressions((Storage.ObjectDefinition)null);
                this.formIndexBlock = new PeriodicStatistics.TallyLogExpressionCollection((Storage.ObjectDefinition)null);
                this.formGroupBlock = new PeriodicStatistics.PeriodicOutputStatisticLogExpressions((Storage.ObjectDefinition)null);
                this.formGroupLayoutBlock = new PeriodicStatistics.PeriodicStateStatisticLogExpressions((Storage.ObjectDefinition)null);
                this.formGroupHeaderBlock = new PeriodicStatistics.PeriodicTallyLogExpressions((Storage.ObjectDefinition)null);
                // Blocks are rebuilt rather than reused, so any block assigned before Load is
                // replaced; each is created and read immediately in Save's order. If a read
                // throws, blocks already read stay replaced while later properties keep their
                // earlier values.
                this.SummaryBlock = new Properties.ResourceUsageLog((App.Experiments.ModelSession)null, true, true);
                // Settings and table collection are passed as null; SummaryBlock receives
                // listBlock as its companion.
                this.SummaryBlock.ReadBinary(binaryReader, (Descriptors.IStatisticsSettings)null, (Descriptors.TableCollection)null, this.listBlock, true);
                this.DetailBlock = new Allocation.ConstraintLog((App.Experiments.ModelSession)null, true, true);
                // The first five blocks take companions from mixed fields: DetailBlock gets
                // formBlock, ChartBlock listIndexBlock, LegendBlock mapBlock and ValueBlock
                // formListBlock.
                this.DetailBlock.ReadBinary(binaryReader, (Descriptors.IStatisticsSettings)null, this.formBlock, true);
                this.ChartBlock = new AllocationModel.ResourceStateLog((App.Experiments.ModelSession)null, true, true);
                this.ChartBlock.ReadBinary(binaryReader, (Descriptors.IStatisticsSettings)null, this.listIndexBlock, true);
                // LegendBlock and every block after it use a two-argument constructor, while the
                // first three take an extra flag; all flags are passed as true.
                this.LegendBlock = new AllocationModel.ResourceCapacityLog((App.Experiments.ModelSession)null, true);
                this.LegendBlock.ReadBinary(binaryReader, (Descriptors.IStatisticsSettings)null, this.mapBlock, true);
                this.ValueBlock = new ModelHelpers.UsageLog((App.Experiments.ModelSession)null, true);
                this.ValueBlock.ReadBinary(binaryReader, (Descriptors.IStatisticsSettings)null, (Descriptors.TableCollection)null, this.formListBlock, true);
                // A fresh TableStore replaces the constructor's one; it consumes the table section
                // exactly where Save wrote it, right after ValueBlock.
                this.recordStore = new TableStore();
                this.recordStore.Read(binaryReader);
                this.GridLayoutBlock = new PeriodicStatistics.ObservationLog((App.Experiments.ModelSession)null, true);
                // GridLayoutBlock pairs Serialize with Deserialize and GridPanelBlock pairs
                // WriteTo with ReadFrom, while GridCellBlock and FooterBlock pair SaveTo with
                // LoadFrom.
                this.GridLayoutBlock.Deserialize(binaryReader, (Descriptors.IStatisticsSettings)null, this.formHeaderBlock, true);
                this.GridPanelBlock = new PeriodicStatistics.TallyObservationLog((App.Experiments.ModelSession)null, true);
                this.GridPanelBlock.ReadFrom(binaryReader, (Descriptors.IStatisticsSettings)null, this.formIndexBlock, true);
                this.GridCellBlock = new PeriodicStatistics.MaterialUsageLog((App.Experiments.ModelSession)null, true);
                this.GridCellBlock.LoadFrom(binaryReader, (Descriptors.IStatisticsSettings)null, this.formLayoutBlock, true);
                this.FooterBlock = new Allocation.InventoryReviewLog((App.Experiments.ModelSession)null, true);
                this.FooterBlock.LoadFrom(binaryReader, (Descriptors.IStatisticsSettings)null, this.formFooterBlock, true);
                this.GridRowBlock = new PeriodicStatistics.TaskLog((App.Experiments.ModelSession)null, true);
                // GridRowBlock takes mapLayoutBlock, GridColumnBlock mapHeaderBlock and IndexBlock
                // mapIndexBlock as their companions.
                this.GridRowBlock.ReadBinary(binaryReader, (Descriptors.IStatisticsSettings)null, this.mapLayoutBlock, true);
                this.GridColumnBlock = new PeriodicStatistics.GridColumnBlock((App.Experiments.ModelSession)null, true);
                this.GridColumnBlock.ReadBinary(binaryReader, (Descriptors.IStatisticsSettings)null, this.mapHeaderBlock, true);
                this.IndexBlock = new AllocationModel.ResourceInfoLog((App.Experiments.ModelSession)null, true);
                this.IndexBlock.ReadFrom(binaryReader, (Descriptors.IStatisticsSettings)null, this.mapIndexBlock, true);
                this.GroupBoxBlock = new PeriodicStatistics.PeriodicOutputStatisticLog((App.Experiments.ModelSession)null, true);
                // The last three blocks take the formGroup companions in the order those fields
                // are declared.
                this.GroupBoxBlock.ReadRecordsBinary(binaryReader, (Descriptors.IStatisticsSettings)null, this.formGroupBlock, true);
                this.GroupLayoutBlock = new PeriodicStatistics.PeriodicStateStatisticLog((App.Experiments.ModelSession)null, true);
                this.GroupLayoutBlock.ReadBinary(binaryReader, (Descriptors.IStatisticsSettings)null, this.formGroupLayoutBlock, true);
                this.GroupHeaderBlock = new PeriodicStatistics.PeriodicTallyStatisticLog((App.Experiments.ModelSession)null, true);
                // This is the final read; nothing after GroupHeaderBlock's data is consumed.
                this.GroupHeaderBlock.ReadBinary(binaryReader, (Descriptors.IStatisticsSettings)null, this.formGroupHeaderBlock, true);
            }
        }
    }
}
