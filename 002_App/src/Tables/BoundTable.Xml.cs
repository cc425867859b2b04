using System;
using System.Xml;
using Bindings;
using ComponentExtensions;
using Descriptors;
using Dorvetec.DorvetecEnums;
using ValueProviders;
using Xml;

namespace Tables
{
	/// <summary>
	/// The table as a Table element of its model's Tables: its settings as attributes, then its
	/// columns, states, targets, rows, import and export bindings. Reading uses the attribute and
	/// binding readers beside it; the body parts may come in any order and unknown parts are
	/// skipped.
	/// </summary>
	internal partial class BoundTable
	{
		internal const string XmlElementName = TypeLabel;

		private const string ImportBindingsElementName = "ImportBindings";

		private const string ExportBindingsElementName = "ExportBindings";

		private const string DataProviderElementName = "DataProvider";

		#region Write
		internal void WriteXml(XmlWriter writer, ItemsDocumentWriter context)
		{
			writer.WriteStartElement(XmlElementName);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "Name", Name);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "Description", Description);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "Category", Category);
			// The reader only sets the mark, so only a table whose rows come from runs writes it.
			if (IsModelEditable())
			{
				XmlFormatter.WriteBoolAttribute(writer, "OutputOnly", true);
				if (GetKeepValuesOption() != Dorvetec.Engine.Tables.KeepValuesBetweenRunsOption.Never)
				{
					XmlFormatter.WriteEnumAttribute(writer, "KeepValuesBetweenRuns", GetKeepValuesOption());
				}
			}
			else if (TimeIndexed)
			{
				XmlFormatter.WriteBoolAttribute(writer, "TimeIndexed", true);
				XmlFormatter.WriteRoundTripDateTimeAttribute(writer, "TimeIndexedStartTime", TimeIndexedStartTime);
				XmlFormatter.WriteIntAttribute(writer, "TimeIndexedIntervalSize", TimeIndexedIntervalSize);
				XmlFormatter.WriteAttributeIfNotEmpty(writer, "TimeIndexedIntervalType", UnitConversions.UnitName(UnitType.Time, TimeIndexedIntervalUnitSubType));
				XmlFormatter.WriteAttributeIfNotEmpty(writer, "TimeIndexedIntervalProcessName", TimeIndexedIntervalProcessName);
			}
			if (lastImportTime.HasValue)
			{
				XmlFormatter.WriteRoundTripDateTimeAttribute(writer, "LastImportTimeUTC", lastImportTime.Value);
			}

			GetModel().GetColumnDefinitions().WriteXml(writer, context, null, false);
			GetModel().GetInstanceFactory().GetStates().WriteXml(writer, context);
			foreach (TableTarget target in GetModel().GetTargets())
			{
				target.WriteXml(writer);
			}
			GetTableInfo().WriteXml(writer, context, this);
			WriteImportBindings(writer, context);
			WriteExportBindings(writer, context);
			writer.WriteEndElement();
		}

		private void WriteImportBindings(XmlWriter writer, ItemsDocumentWriter context)
		{
			if (importBindingList.Count == 0)
			{
				return;
			}
			writer.WriteStartElement(ImportBindingsElementName);
			XmlFormatter.WriteEnumAttribute(writer, "ImportMode", ImportMode);
			XmlFormatter.WriteBoolAttributeIfTrue(writer, "AllowManualImportForOperationalPlanning", GetImportPending());
			XmlFormatter.WriteBoolAttributeIfTrue(writer, "ImportDataOnModelLoad", GetExportPending());
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "ActiveDataBinding", activeImportBinding?.Name);
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "LastImportedBinding", lastImportedBinding?.Name);
			XmlFormatter.WriteEnumAttribute(writer, "ImportType", ImportType);
			XmlFormatter.WriteBoolAttributeIfTrue(writer, "ImportForExperimentScenarios", GetAutomaticImportEnabled());
			foreach (NamedDataBinding binding in importBindingList)
			{
				binding.WriteXml(writer, context, "Importer");
			}
			writer.WriteEndElement();
		}

		private void WriteExportBindings(XmlWriter writer, ItemsDocumentWriter context)
		{
			if (exportBindingList.Count == 0)
			{
				return;
			}
			// The attribute names and the table settings they hold mirror ExportSettingsReader.
			writer.WriteStartElement(ExportBindingsElementName);
			XmlFormatter.WriteBoolAttributeIfTrue(writer, "ExportOnRunComplete", GetImportSuspended());
			XmlFormatter.WriteBoolAttributeIfTrue(writer, "ExportOnRiskAnalysisRunComplete", GetExportSuspended());
			XmlFormatter.WriteBoolAttributeIfTrue(writer, "ExportOnExperimentReplicationRunComplete", GetIncludeInRun());
			XmlFormatter.WriteBoolAttributeIfTrue(writer, "ExportOnPublishPlan", GetIncludeInExport());
			XmlFormatter.WriteBoolAttributeIfTrue(writer, "ExportOnProjectSave", GetRequiresRefresh());
			XmlFormatter.WriteBoolAttributeIfTrue(writer, "ExportPlanOnProjectSave", GetRequiresExportRefresh());
			XmlFormatter.WriteAttributeIfNotEmpty(writer, "ActiveExportDataBinding", exportBinding?.Name);
			foreach (NamedDataBinding binding in exportBindingList)
			{
				binding.WriteXml(writer, context, "Exporter");
			}
			writer.WriteEndElement();
		}
		#endregion

		#region Read
		/// <summary>
		/// Reads a Table element into a new table of the definition and adds it to the
		/// definition's tables; null, with the reader unmoved, when the reader stands on anything
		/// else.
		/// </summary>
		internal static BoundTable ReadTable(XmlReader reader, XmlReadContext context, Storage.ObjectDefinition definition)
		{
			if (reader.NodeType != XmlNodeType.Element || reader.Name != XmlElementName)
			{
				return null;
			}
			bool isInputTable = !string.Equals(reader.GetAttribute("OutputOnly"), "True", StringComparison.OrdinalIgnoreCase);
			// The attribute reader gives the table its stored (or, on paste, a unique) name.
			BoundTable table = new BoundTable(definition.GetUniqueName(XmlElementName, false), definition, isInputTable);
			definition.GetScheduleHelper().Add(table);
			AttributeReader attributes = new AttributeReader();
			attributes.Owner = table;
			attributes.Context = context;
			attributes.Reader = reader;
			XmlFormatter.ReadElementWithoutEmptyBody(reader, XmlElementName, attributes.ReadAttributes, null, table.ReadBodyPart(context, attributes), null);
			return table;
		}

		private XmlFormatter.ReadBodyHandler ReadBodyPart(XmlReadContext context, AttributeReader attributes)
		{
			return delegate (XmlReader reader)
			{
				if (GetModel().GetColumnDefinitions().ReadXml(reader, context, GetModel(), false))
				{
					return true;
				}
				if (GetModel().GetInstanceFactory().GetStates().ReadXml(reader, context))
				{
					return true;
				}
				return attributes.TryReadTimeIndexed(reader);
			};
		}

		/// <summary>
		/// Reads the import bindings and their settings; false when the reader stands on anything
		/// else.
		/// </summary>
		internal bool ReadImportBindings(XmlReader reader, XmlReadContext context)
		{
			ImportSettingsReader settings = new ImportSettingsReader();
			settings.Reader = reader;
			settings.Table = this;
			settings.Context = context;
			return XmlFormatter.ReadSimpleElement(reader, ImportBindingsElementName, settings.ReadSettings, settings.TryReadImporter);
		}

		/// <summary>
		/// Reads the export bindings and their settings; false when the reader stands on anything
		/// else.
		/// </summary>
		internal bool ReadExportBindings(XmlReader reader, XmlReadContext context)
		{
			ExportSettingsReader settings = new ExportSettingsReader();
			settings.Reader = reader;
			settings.Table = this;
			settings.Context = context;
			return XmlFormatter.ReadSimpleElement(reader, ExportBindingsElementName, settings.ReadSettings, settings.TryReadExporter);
		}

		/// <summary>
		/// Reads a data provider element (a provider id and its settings) into the active import
		/// binding; false when the reader stands on anything else.
		/// </summary>
		internal bool ReadDataProvider(XmlReader reader, XmlReadContext context)
		{
			ProviderReader provider = new ProviderReader();
			provider.reader = reader;
			provider.table = this;
			provider.providerName = reader.GetAttribute("Name");
			return XmlFormatter.ReadElementWithoutEmptyBody(reader, DataProviderElementName, provider.ReadProvider, null, provider.TryReadProviderSettings, provider.CreateProviderBinding);
		}
		#endregion
	}
}
