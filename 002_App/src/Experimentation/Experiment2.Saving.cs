/*
 * Persists an experiment and holds its edit, event and analysis helpers. WriteXml emits the
 * experiment element with its settings attributes, a Warmup child and optional sections, and it
 * moves each result set into its own archive entry that the main XML points to through a FileRef.
 * ReadXml hands parsing to an ExperimentFileLoader, and the Read*Results methods rebuild
 * per-replication results from such entries. CloneExperiment copies the experiment by
 * round-tripping it through an in-memory container. Property changes can be held in pendingActions
 * between BeginEdit and EndEdit, and ComputeInputSensitivities fits a least-squares regression of
 * each response on the input parameter observations.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Xml;
using Dorvetec;
using Dorvetec.DorvetecEnums;
using GalteZa;
using DorvetecReplicationRunnerContracts;
using App.Collections;
using App.Experiments;
using AllocationModel;
using Bindings;
using Buffers;
using Descriptors;
using Localization;
using ModelElements;
using PropertyGrid;
using Properties2;
using ReplicationRunner;
using Steps2;
using Tables;
using Xml;
using Observation = ReplicationRunner.Observation;

#nullable disable

namespace Experimentation
{
	internal sealed partial class Experiment2 : IBindingList,
			ICollection,
			IEnumerable,
			IList,
			ITypedList,
			ICancelAddNew,
			IItemDescriptor,
			INotifyPropertyChanged,
			IBindingSource,
			IExperiment,
			IRunSetup,
			IExperimentControls,
			INamedDorvetecCollection<IExperimentControl>,
			IDorvetecCollection<IExperimentControl>,
			IEnumerable<IExperimentControl>,
			IExperimentResponses,
			INamedDorvetecCollection<IExperimentResponse>,
			IDorvetecCollection<IExperimentResponse>,
			IEnumerable<IExperimentResponse>,
			INamedMutableDorvetecCollection<IExperimentResponse>,
			IMutableDorvetecCollection<IExperimentResponse>,
			IExperimentConstraints,
			INamedDorvetecCollection<IExperimentConstraint>,
			IDorvetecCollection<IExperimentConstraint>,
			IEnumerable<IExperimentConstraint>,
			IScenarios,
			INamedDorvetecCollection<IScenario>,
			IDorvetecCollection<IScenario>,
			IEnumerable<IScenario>,
			INamedMutableDorvetecCollection<IScenario>,
			IMutableDorvetecCollection<IScenario>,
			IExperimentParameters,
			INamedDorvetecCollection<IExperimentParameter>,
			IDorvetecCollection<IExperimentParameter>,
			IEnumerable<IExperimentParameter>,
			IStatisticsSettings,
			IDisposable,
			ComponentExtensions.ICollectionProvider,
			IEditableObject
	{
		#region Serialization
		/// <summary>
		/// Writes the experiment as one element on writer. All attributes come first because
		/// XmlWriter cannot add attributes to an element once child content has started. The Warmup
		/// element follows, then the optional AddIn, Parameters, Scenarios, Controls, Responses and
		/// Constraints sections, the statistics summary and the three result sections. When
		/// writeExperimentDel is given, it may append extra content just before the element closes.
		/// </summary>
		public void WriteXml( XmlWriter writer, ItemsDocumentWriter documentWriter, ProjectInfo.ExperimentWriteDelegate writeExperimentDel )
		{
			// context carries the writer and the document writer, so parameters and scenarios can
			// be written by passing the context.Write method group to ForEach.
			ExportContext context = new ExportContext();
			context.Writer = writer;
			context.DocumentWriter = documentWriter;
			#region ExperimentModel
			context.Writer.WriteStartElement( ExperimentElementName );

			XmlFormatter.WriteAttribute( context.Writer, "Name", Name );
			XmlFormatter.WriteAttribute( context.Writer, "ConfidenceLevel", ConfidenceLevel.ToString() );
			XmlFormatter.WriteIntAttributeIfChanged( context.Writer, "LowerPercentile", GetLowerPercentile(), 0 );
			XmlFormatter.WriteIntAttributeIfChanged( context.Writer, "UpperPercentile", GetUpperPercentile(), 0 );
			XmlFormatter.WriteAttribute( context.Writer, "DefaultReplications", DefaultReplicationsRequired.ToString() );
			XmlFormatter.WriteIntAttributeIfChanged( context.Writer, "ConcurrentReplicationLimit", GetReplicationCount(), 0 );
			// The runner type is written only when it differs from InProcess, so files that keep
			// the in-process runner carry no ReplicationRunner attribute.
			if( GetReplicationRunType() != ReplicationRunType.InProcess )
				XmlFormatter.WriteEnumAttribute( context.Writer, "ReplicationRunner", GetReplicationRunType() );
			// DistributeRuns takes its value from GetStopOnTarget(). GenerateStatistics below is
			// written only when GetResetOnStart() is false, so whenever that attribute is present
			// it is written as false.
			XmlFormatter.WriteBoolAttributeIfTrue( context.Writer, "DistributeRuns", GetStopOnTarget() );
			if( GetResetOnStart() == false )
				XmlFormatter.WriteBoolAttribute( context.Writer, "GenerateStatistics", GetResetOnStart() );
			XmlFormatter.WriteIntAttributeIfChanged( context.Writer, "NumberOfReplicationsPerInputUncertaintyBootstrap", GetReplicationsPerBootstrap(), 1 );
			XmlFormatter.WriteBoolAttributeIfTrue( context.Writer, "UseControlValuesWhenGeneratingScenarioNames", GetUseCustomSeed() );
			#region WarmUp
			context.Writer.WriteStartElement( "Warmup" );

			// Warmup stores the period twice, as the Value attribute and again as the element's
			// text, and Units gives the name of the time unit.
			XmlFormatter.WriteDoubleAttribute( context.Writer, "Value", GetWarmupPeriod(), 0.0 );

			XmlFormatter.WriteAttribute( context.Writer, "Units", global::ComponentExtensions.UnitConversions.UnitName( UnitType.Time, GetWarmupPeriodTimeUnit() ) );
			context.Writer.WriteString( GetWarmupPeriod().ToString() );

			context.Writer.WriteEndElement();

			#endregion
			#region AddIn information
			// The AddIn element is written only for a reference whose id is not Guid.Empty.
			if( addInReference != null && addInReference.GetUniqueId() != Guid.Empty )
			{
				context.Writer.WriteStartElement( "AddIn" );

				XmlFormatter.WriteAttribute( context.Writer, "Name", addInReference.GetDisplayName() );

				XmlFormatter.WriteAttribute( context.Writer, "Id", addInReference.GetUniqueId().ToString() );

				context.Writer.WriteEndElement();
			}
			#endregion
			#region Parameters
			if( parameters != null && parameters.Count > 0 )
			{
				context.Writer.WriteStartElement( "Parameters" );
				parameters.ForEach( context.Write );
				context.Writer.WriteEndElement();
			}
			#endregion
			#region Scenarios
			if( GetInstances().Count > 0 )
			{
				context.Writer.WriteStartElement( "Scenarios" );
				GetInstances().ForEach( context.Write );
				context.Writer.WriteEndElement();
			}
			#endregion
			#region Controls
			// Controls are enumerated through the IExperiment.Controls view of this object, and
			// each item writes itself through its own WriteXml.
			IExperimentControls controls = ( (IExperiment)this ).Controls;
			if( controls.Count > 0 )
			{
				context.Writer.WriteStartElement( "Controls" );
				foreach( IExperimentControl control in controls )
					( control as ExperimentControl ).WriteXml( context.Writer, context.DocumentWriter );
				context.Writer.WriteEndElement();
			}
			#endregion
			#region Responses
			// Responses and constraints are written only when their collection exists and is
			// non-empty. The foreach casts each item, so every item must be an ExperimentResponse
			// or an ExperimentConstraint respectively.
			if( GetExperimentResponses() != null && GetExperimentResponses().Count > 0 )
			{
				context.Writer.WriteStartElement( "Responses" );
				foreach( ExperimentResponse response in GetExperimentResponses() )
					response.WriteXml( context.Writer, context.DocumentWriter );
				context.Writer.WriteEndElement();
			}
			#endregion
			#region Constraints
			if( GetConstraints() != null && GetConstraints().Count > 0 )
			{
				context.Writer.WriteStartElement( "Constraints" );
				foreach( ExperimentConstraint constraint in GetConstraints() )
					constraint.WriteXml( context.Writer, context.DocumentWriter );
				context.Writer.WriteEndElement();
			}
			#endregion
			GetStatisticsCollector().WriteSummaryTo( context.Writer, context.DocumentWriter, this );
			#region Run Results
			// Response results are saved only when the document writer reports IsNotHidden and at
			// least one control passes the HasResults filter. The data goes into a separate
			// archive entry named from the model settings and experiment names: model "Plant" and
			// experiment "Base" give "Results\Plant\Base ResponseResults.xml". The main XML keeps
			// only a FileRef holding entry.Name.
			if( context.DocumentWriter.IsNotHidden && experimentControls != null && experimentControls.Count > 0 && experimentControls.FirstOrDefault( ResponseFilters.Instance.HasResults ) != null )
			{
				context.Writer.WriteStartElement( ResponseResultsElement );
				IArchiveEntry entry = context.DocumentWriter.Archive.CreateEntry( string.Format( "Results\\{0}\\{1} ResponseResults.xml", (object)experimentSettings.Name, (object)Name ) );

				// The using block closes the entry stream before the main XML continues with the
				// FileRef.
				using( Stream stream = entry.OpenWriteStream() )
					WriteResponseResults( stream );

				context.Writer.WriteStartElement( "FileRef" );

				XmlFormatter.WriteAttribute( context.Writer, "Name", entry.Name );

				context.Writer.WriteEndElement();

				context.Writer.WriteEndElement();
			}
			#endregion
			#region Input Parameter Results
			// Same layout as the response results, used here for input parameter observations, in
			// an entry ending " InputParameterResults.xml".
			if( context.DocumentWriter.IsNotHidden && inputParameterResults != null && inputParameterResults.Count > 0 && inputParameterResults.FirstOrDefault( ResponseFilters.Instance.HasResults ) != null )
			{
				context.Writer.WriteStartElement( InputParameterResultsElement );
				IArchiveEntry entry = context.DocumentWriter.Archive.CreateEntry( string.Format( "Results\\{0}\\{1} InputParameterResults.xml", (object)experimentSettings.Name, (object)Name ) );

				using( Stream stream = entry.OpenWriteStream() )
					WriteInputParameterResults( stream );

				context.Writer.WriteStartElement( "FileRef" );

				XmlFormatter.WriteAttribute( context.Writer, "Name", entry.Name );

				context.Writer.WriteEndElement();

				context.Writer.WriteEndElement();
			}
			#endregion
			#region Uncertainty Analysis Results
			// Same layout again, used for the input uncertainty results, in an entry ending "
			// InputUncertaintyAnalysisResults.xml".
			if( context.DocumentWriter.IsNotHidden && uncertaintyResults != null && uncertaintyResults.Count > 0 && uncertaintyResults.FirstOrDefault( ResponseFilters.Instance.HasResults ) != null )
			{
				context.Writer.WriteStartElement( InputUncertaintyElementName );
				IArchiveEntry entry = context.DocumentWriter.Archive.CreateEntry( string.Format( "Results\\{0}\\{1} InputUncertaintyAnalysisResults.xml", (object)experimentSettings.Name, (object)Name ) );

				using( Stream stream = entry.OpenWriteStream() )
					WriteUncertaintyResults( stream );

				context.Writer.WriteStartElement( "FileRef" );

				XmlFormatter.WriteAttribute( context.Writer, "Name", entry.Name );

				context.Writer.WriteEndElement();

				context.Writer.WriteEndElement();
			}
			#endregion

			// The callback runs while the experiment element is still open, so anything it writes
			// becomes a child of that element.
			if( writeExperimentDel != null )
				writeExperimentDel( this, context.Writer, context.DocumentWriter );

			context.Writer.WriteEndElement();
			#endregion
		}

		/// <summary>
		/// Reads one experiment element into this object. The loader bundles the read context, this
		/// experiment, the reader and the callback, and its ReadAttributes and ReadBody handlers do
		/// the parsing through ReadSimpleElement. The add-in check and the run id reset run only
		/// after the whole element has been read. The method returns whatever ReadSimpleElement
		/// returns.
		/// </summary>
		private bool ReadXml( XmlReader reader, XmlReadContext context, ProjectInfo.ExperimentReadDelegate readExperimentDel )
		{
			ExperimentFileLoader loader = new ExperimentFileLoader();
			loader.Host = context;
			loader.Experiment = this;
			loader.Reader = reader;
			loader.ReadDelegate = readExperimentDel;
			loader.FileRefLoaded = false;
			bool result = XmlFormatter.ReadSimpleElement( loader.Reader, ExperimentElementName, new XmlFormatter.ReadAttributesHandler( loader.ReadAttributes ), new XmlFormatter.ReadBodyHandler( loader.ReadBody ) );
			// A saved add-in reference that does not resolve through GetAddIn() is reported as a
			// load warning instead of failing the read. The message shows the display name and the
			// id in braces.
			if( addInReference != null && GetAddIn() == null )
			{
				loader.Host.AddWarning( $"Could not find experimentation add-in \"{addInReference.GetDisplayName()}\" {"{"}{addInReference.GetUniqueId()}{"}"}", null );
			}

			// FileRefLoaded starts false and is checked only after the body is read. When reading
			// left it true, activeRunId is set back to 0.
			if( loader.FileRefLoaded )
			{
				activeRunId = 0;
			}

			return result;
		}

		/// <summary>
		/// Writes the standalone response results document. Its root element sits in the project
		/// namespace and carries the model name (left out when there are no settings), the
		/// experiment name and a file version, followed by one child per entry of
		/// experimentControls. The foreach casts each entry to ResponseStatistics. Disposing the
		/// StreamWriter also closes the given stream.
		/// </summary>
		private void WriteResponseResults( Stream stream )
		{
			using( StreamWriter streamWriter = new StreamWriter( stream ) )
			{
				using( XmlWriter xmlWriter = XmlWriter.Create( streamWriter, XmlSettings.WriterSettings ) )
				{
					// This ItemsDocumentWriter is used only to stamp the file version on the root
					// element.
					ItemsDocumentWriter documentWriter = new ItemsDocumentWriter();
					xmlWriter.WriteStartDocument();

					xmlWriter.WriteStartElement( ResponseResultsElement, "http://www.vendor.example/projects/v1" );
					if( experimentSettings != null )
					{
						XmlFormatter.WriteAttribute( xmlWriter, "Model", experimentSettings.Name );
					}

					XmlFormatter.WriteAttribute( xmlWriter, ExperimentElementName, Name );
					documentWriter.WriteFileVersion( xmlWriter );
					foreach( ResponseStatistics responseStatistics in experimentControls )
					{
						responseStatistics.WriteXml( xmlWriter );
					}
					xmlWriter.WriteEndElement();
					// Flush pushes the buffered XML into the StreamWriter before the using blocks
					// dispose the writers.
					xmlWriter.Flush();
				}
			}
		}

		/// <summary>
		/// Same document shape as WriteResponseResults, with one ScenarioObservations child per
		/// entry of inputParameterResults.
		/// </summary>
		private void WriteInputParameterResults( Stream stream )
		{
			using( StreamWriter streamWriter = new StreamWriter( stream ) )
			{
				using( XmlWriter xmlWriter = XmlWriter.Create( streamWriter, XmlSettings.WriterSettings ) )
				{
					ItemsDocumentWriter documentWriter = new ItemsDocumentWriter();
					xmlWriter.WriteStartDocument();

					xmlWriter.WriteStartElement( InputParameterResultsElement, "http://www.vendor.example/projects/v1" );
					if( experimentSettings != null )
					{
						XmlFormatter.WriteAttribute( xmlWriter, "Model", experimentSettings.Name );
					}

					XmlFormatter.WriteAttribute( xmlWriter, ExperimentElementName, Name );
					documentWriter.WriteFileVersion( xmlWriter );
					foreach( ScenarioObservations scenarioObservations in inputParameterResults )
					{
						scenarioObservations.WriteXml( xmlWriter );
					}
					xmlWriter.WriteEndElement();
					xmlWriter.Flush();
				}
			}
		}

		/// <summary>
		/// Same document shape again, with one InputUncertainty child per entry of
		/// uncertaintyResults.
		/// </summary>
		private void WriteUncertaintyResults( Stream stream )
		{
			using( StreamWriter streamWriter = new StreamWriter( stream ) )
			{
				using( XmlWriter xmlWriter = XmlWriter.Create( streamWriter, XmlSettings.WriterSettings ) )
				{
					ItemsDocumentWriter documentWriter = new ItemsDocumentWriter();
					xmlWriter.WriteStartDocument();

					xmlWriter.WriteStartElement( InputUncertaintyElementName, "http://www.vendor.example/projects/v1" );
					if( experimentSettings != null )
					{
						XmlFormatter.WriteAttribute( xmlWriter, "Model", experimentSettings.Name );
					}

					XmlFormatter.WriteAttribute( xmlWriter, ExperimentElementName, Name );
					documentWriter.WriteFileVersion( xmlWriter );
					foreach( InputUncertainty bootstrapAnalysis in uncertaintyResults )
					{
						bootstrapAnalysis.WriteXml( xmlWriter );
					}
					xmlWriter.WriteEndElement();
					xmlWriter.Flush();
				}
			}
		}

		/// <summary>
		/// Loads a response results document and turns it into per-replication results on the
		/// scenarios. List change notifications on experimentControls are switched off while
		/// entries are read and switched back on afterwards. A single ResetBindings call then
		/// replaces the notifications for the individual changes. Existing response results on
		/// every scenario are cleared before the observations are added again.
		/// </summary>
		private void ReadResponseResults( Stream stream )
		{
			using( StreamReader streamReader = new StreamReader( stream ) )
			{
				using( XmlReader xmlReader = XmlReader.Create( streamReader, XmlSettings.ReaderSettings ) )
				{
					xmlReader.MoveToContent();
					new XmlReadContext( Context, XmlReadContext.ImportMode.Normal );
					experimentControls.RaiseListChangedEvents = false;
					XmlFormatter.ReadSimpleElement( xmlReader, ResponseResultsElement, null, new XmlFormatter.ReadBodyHandler( ReadResponseStatisticsEntry ) );
					GetInstances().ForEach( ResponseFilters.Instance.ResetResponseResults );
					foreach( ResponseStatistics responseStatistics in experimentControls )
					{
						// num counts observations from 1 and advances on every observation. An
						// observation whose replication is -1 is filed under num, and any other
						// under its own replication, so replications -1, -1, 5 go to 1, 2 and 5.
						// Each observation adds one result, carrying the response's display name
						// with units, to the replication result that GetOrCreateReplicationResult
						// finds or creates.
						int num = 1;
						foreach( Observation observation in responseStatistics.ObservationRecords )
						{
							responseStatistics.Scenario.GetOrCreateReplicationResult( observation.GetReplication() == -1 ? num : observation.GetReplication() ).GetResponseResults().Add( new RunReplicationResponseResult()
							{
								Name = responseStatistics.ResponseName,
								Value = observation.GetValue(),
								DisplayName = responseStatistics.Response.DisplayNameWithUnits
							} );
							num++;
						}
					}
					experimentControls.RaiseListChangedEvents = true;
					experimentControls.ResetBindings();
				}
			}
		}

		/// <summary>
		/// Works like ReadResponseResults but for input parameter observations.
		/// inputParameterResults is filled with notifications off, and each scenario's input
		/// parameter results are reset. Each observation then becomes a result named after its
		/// input parameter, filed under the same -1 replication rule.
		/// </summary>
		private void ReadInputParameterResults( Stream stream )
		{
			using( StreamReader streamReader = new StreamReader( stream ) )
			{
				using( XmlReader xmlReader = XmlReader.Create( streamReader, XmlSettings.ReaderSettings ) )
				{
					xmlReader.MoveToContent();
					new XmlReadContext( Context, XmlReadContext.ImportMode.Normal );
					inputParameterResults.RaiseListChangedEvents = false;
					XmlFormatter.ReadSimpleElement( xmlReader, InputParameterResultsElement, null, new XmlFormatter.ReadBodyHandler( ReadScenarioObservationsEntry ) );
					GetInstances().ForEach( ResponseFilters.Instance.ResetInputParameterResults );
					foreach( ScenarioObservations scenarioObservations in inputParameterResults )
					{
						int num = 1;
						foreach( Observation observation in scenarioObservations.GetObservations() )
						{
							scenarioObservations.Scenario.GetOrCreateReplicationResult( observation.GetReplication() == -1 ? num : observation.GetReplication() ).GetInputParameterResults().Add( new RunReplicationInputParameterResult()
							{
								Name = scenarioObservations.GetInputParameter(),
								Value = observation.GetValue()
							} );
							num++;
						}
					}
					inputParameterResults.RaiseListChangedEvents = true;
					inputParameterResults.ResetBindings();
				}
			}
		}

		/// <summary>
		/// Reads the input uncertainty document through ReadUncertaintyEntry. Unlike the other two
		/// readers, it neither suppresses list notifications nor rebuilds replication results.
		/// </summary>
		private void ReadUncertaintyResults( Stream stream )
		{
			using( StreamReader streamReader = new StreamReader( stream ) )
			{
				using( XmlReader xmlReader = XmlReader.Create( streamReader, XmlSettings.ReaderSettings ) )
				{
					xmlReader.MoveToContent();
					new XmlReadContext( Context, XmlReadContext.ImportMode.Normal );
					XmlFormatter.ReadSimpleElement( xmlReader, InputUncertaintyElementName, null, new XmlFormatter.ReadBodyHandler( ReadUncertaintyEntry ) );
				}
			}
		}

		/// <summary>
		/// Creates and fills an experiment only when the reader sits on an experiment element and a
		/// session is given; otherwise it returns null without reading anything. The experiment is
		/// added to the session before its XML is read, and reading runs inside a loading-counter
		/// scope. Files with a version below 11 have the experiment reset after reading: version 10
		/// is reset, while version 11 is kept as read.
		/// </summary>
		public static Experiment2 ReadExperiment( XmlReader reader, XmlReadContext context, ModelSession session, ProjectInfo.ExperimentReadDelegate readExperimentDel )
		{
			if( reader.Name == ExperimentElementName && session != null )
			{
				Experiment2 experiment = session.AddExperiment();
				using( session?.GetLoadingCounter()?.CreateScope() )
					experiment.ReadXml( reader, context, readExperimentDel );

				if( context.GetFileVersion() < 11 )
					experiment.Reset();

				return experiment;
			}
			return null;
		}

		/// <summary>
		/// Copies this experiment by saving it and loading it back. The experiment XML, followed by
		/// the document writer's own XML, is written inside a Fragment element into an unsigned
		/// in-memory container. The bytes are taken only after the container is disposed, so
		/// anything it writes on close is included. Reading uses a fragment-mode context attached
		/// to the container's stream store and opens the main stream twice, first for Prepare and
		/// then for the parse. It returns fragment.Result, which stays null if ReadResponse never
		/// set it.
		/// </summary>
		public Experiment2 CloneExperiment( ProjectInfo.ExperimentWriteDelegate writeExperimentDel, ProjectInfo.ExperimentReadDelegate readExperimentDel )
		{
			FragmentContext fragment = new FragmentContext();
			fragment.Source = this;
			fragment.Context = readExperimentDel;
			fragment.Result = null;
			XmlPackageFactory packageFactory = new XmlPackageFactory();
			byte[] array = null;
			// 1048576 bytes is only the initial capacity; the stream grows if the experiment is
			// larger.
			using( MemoryStream memoryStream = new MemoryStream( 1048576 ) )
			{
				using( Steps2.IContainer containerWriter = packageFactory.OpenContainerForWrite( memoryStream, ContainerSigning.Unsigned ) )
				{
					using( Stream stream = containerWriter.OpenMainStream() )
					{
						using( StreamWriter streamWriter = new StreamWriter( stream ) )
						{
							using( XmlWriter xmlWriter = XmlWriter.Create( streamWriter, XmlSettings.FragmentWriterSettings ) )
							{
								ItemsDocumentWriter documentWriter = new ItemsDocumentWriter();
								xmlWriter.WriteStartElement( "Fragment" );
								WriteXml( xmlWriter, documentWriter, writeExperimentDel );
								documentWriter.WriteXml( xmlWriter );
								xmlWriter.WriteEndElement();
							}
						}
					}
				}
				array = memoryStream.ToArray();
			}
			fragment.Host = new XmlReadContext( Context, XmlReadContext.ImportMode.Normal );
			fragment.Host.SetFragmentMode( true );
			using( MemoryStream memoryStream2 = new MemoryStream( array ) )
			{
				using( Steps2.IContainer containerReader = packageFactory.OpenContainerForRead( memoryStream2 ) )
				{
					fragment.Host.AttachStore( containerReader.StreamStore );
					using( Stream stream2 = containerReader.OpenMainStream() )
					{
						using( XmlReader xmlReader2 = XmlReader.Create( stream2, XmlSettings.ReaderSettings ) )
						{
							xmlReader2.MoveToContent();
							fragment.Host.Prepare( xmlReader2 );
						}
					}
					using( Stream stream3 = containerReader.OpenMainStream() )
					{
						using( StreamReader streamReader2 = new StreamReader( stream3 ) )
						{
							using( XmlReader xmlReader3 = XmlReader.Create( streamReader2, XmlSettings.ReaderSettings ) )
							{
								xmlReader3.MoveToContent();
								XmlFormatter.ReadSimpleElement( xmlReader3, "Fragment", null, new XmlFormatter.ReadBodyHandler( fragment.ReadResponse ) );
							}
						}
					}
				}
			}
			return fragment.Result;
		}

		/// <summary>
		/// Unit lookups go to the experiment settings. Without settings, GetUnitsFor returns 0 and
		/// UnitConversions returns null.
		/// </summary>
		public int GetUnitsFor( UnitType type )
		{
			if( experimentSettings != null )
			{
				return experimentSettings.GetUnitsFor( type );
			}
			return 0;
		}

		public Calendars.UnitConversions UnitConversions
		{
			get
			{
				if( experimentSettings != null )
				{
					return experimentSettings.UnitConversions;
				}
				return null;
			}
		}

		/// <summary>
		/// disposable is set to null after it is disposed, so a second Dispose call does not
		/// dispose it again. A run still held in experimentRunner is ended through FinishRun.
		/// </summary>
		public void Dispose()
		{
			if( disposable != null )
			{
				disposable.Dispose();
				disposable = null;
			}

			if( experimentRunner != null )
			{
				FinishRun();
			}
		}
		#endregion
		#region Event Handling
		/// <summary>
		/// Calls action on every response and then on every constraint, skipping either collection
		/// when its getter returns null.
		/// </summary>
		internal void ForEachChild( Action<IParentChangeListener> action )
		{
			if( GetExperimentResponses() != null )
			{
				foreach( ExperimentResponse item in GetExperimentResponses() )
					action( item );
			}
			if( GetConstraints() != null )
			{
				foreach( ExperimentConstraint item2 in GetConstraints() )
					action( item2 );
			}
		}

		/// <summary>
		/// Resolves the value list for a key made of a name followed by a known marker. The markers
		/// are tried in order: control prefix, table binding prefix, then importer suffix. IndexOf
		/// must be above 0, so a key that starts with the marker, or lacks it, falls to the next
		/// test. Remove keeps the text before the first occurrence as the name. A control key whose
		/// property is missing goes on to the later tests, a table key whose table is missing
		/// returns null at once, and any other miss ends in null.
		/// </summary>
		public IList GetValuesFor( string key, object value )
		{
			int num = key.IndexOf( ExperimentControlPrefix );
			if( num > 0 )
			{
				string propertyName = key.Remove( num );
				PropertyDefinition property = propertyGroup.FindProperty( propertyName, FactoryFlag.Flag0 );
				if( property != null )
				{
					return property.GetValues( GetModelSession().GetObjectDefinition() );
				}
			}
			num = key.IndexOf( ExperimentTableBindingPrefix );
			if( num > 0 )
			{
				string tableName = key.Remove( num );
				BoundTable table = GetModelSession().GetObjectDefinition().GetScheduleHelper().FindTable( tableName );
				if( table == null )
				{
					return null;
				}
				return table.GetImportBindings().Select( ResponseFilters.Instance.GetBindingName ).ToArray();
			}
			num = key.IndexOf( ExperimentImporterSuffix );
			if( num > 0 )
			{
				NameMatcher matcher = new NameMatcher();
				matcher.ExpectedName = key.Remove( num );
				GridDataImporter importer = GetModelSession().GetObjectDefinition().GetHostHelper().OfType<GridDataImporter>().FirstOrDefault( matcher.MatchesName );

				if( importer != null )
				{
					// The importer list puts "[Default]" first and then each configuration name,
					// so two configurations give three entries.
					var array = new string[importer.GetConfigurations().Count + 1];
					array[0] = "[Default]";
					int num2 = 1;
					foreach( ImporterConfiguration configuration in importer.GetConfigurations() )
					{
						array[num2] = configuration.GetConfigurationName();
						num2++;
					}
					return array;
				}
			}
			return null;
		}

		/// <summary>
		/// Adds handler without a lock. The loop combines handler with the delegate it last read
		/// and stores the result only if changedHandler still holds that delegate. It retries when
		/// another thread changed the field in between, so concurrent adds are not lost.
		/// </summary>
		public void AddChangedHandler( EventHandler handler )
		{
			EventHandler observed = changedHandler;
			EventHandler expected;
			do
			{
				expected = observed;
				EventHandler updated = (EventHandler)Delegate.Combine( expected, handler );
				observed = Interlocked.CompareExchange( ref changedHandler, updated, expected );
			}
			while( observed != expected );
		}

		/// <summary>
		/// Removal uses the same compare-and-swap loop. Removing a handler that is not present
		/// leaves the delegate unchanged.
		/// </summary>
		public void RemoveChangedHandler( EventHandler handler )
		{
			EventHandler observed = changedHandler;
			EventHandler expected;
			do
			{
				expected = observed;
				EventHandler updated = (EventHandler)Delegate.Remove( expected, handler );
				observed = Interlocked.CompareExchange( ref changedHandler, updated, expected );
			}
			while( observed != expected );
		}

		/// <summary>
		/// Raises the changed event with this experiment as the sender and empty event arguments.
		/// </summary>
		internal void OnResponseChanged( ExperimentResponse response )
		{
			if( changedHandler != null )
				changedHandler( this, EventArgs.Empty );
		}

		/// <summary>
		/// Groups scenarios by name, keeps the groups that the HasDuplicates filter accepts, and
		/// returns each group's key once. A name shared by several scenarios therefore appears a
		/// single time in the list.
		/// </summary>
		public List<string> FindDuplicateScenarioNames()
		{
			return GetInstances()
				.GroupBy( ResponseFilters.Instance.GetScenarioName )
				.Where( ResponseFilters.Instance.HasDuplicates )
				.Select( ResponseFilters.Instance.GetGroupKey )
				.ToList();
		}

		/// <summary>
		/// Returns a RepeatCollection over value's repeat group for the root property whose name
		/// plus the control prefix equals controlName. It returns null when no property matches,
		/// when the property is not repeating, when value is not an ObjectInstance, or when that
		/// slot holds no RepeatGroup.
		/// </summary>
		public object GetCollectionOf( string controlName, object value )
		{
			foreach( PropertyDefinition property in GetRootPropertyGroup().GetProperties() )
			{
				if( property.Name + ExperimentControlPrefix == controlName )
				{
					if( property is RepeatingPropertyDefinition repeatingProperty
						&& value is ObjectInstance instance
						&& instance.propertyGroup[repeatingProperty.PropertyIndex] is RepeatGroup repeatGroup )
					{
						return new RepeatCollection( repeatGroup );
					}
				}
			}
			return null;
		}

		/// <summary>
		/// Get input sensitivities for each (output, input) pair.
		/// </summary>
		public List<ExperimentInputSensitivityRecord> ComputeInputSensitivities( ScenarioInstance scenario, out string validationMessage )
		{
			// For each response of the scenario, fits a linear least-squares model of the response
			// observations on all input parameter observations plus an intercept, and reports each
			// input's coefficient as its sensitivity. Only entries whose reference matches
			// scenario are used. On any failed check the method returns null and sets
			// validationMessage; on success validationMessage stays null.
			ReferenceMatcher matcher = new ReferenceMatcher();
			matcher.Target = scenario;
			validationMessage = null;

			ScenarioObservations[] array = inputParameterResults.Where( matcher.Matches ).ToArray();
			ResponseStatistics[] array2 = experimentControls.Where( matcher.Matches ).ToArray();

			// Checks run in a fixed order and the first failure wins: no completed replications,
			// no input parameters, no responses, unequal observation counts, then too few
			// observations.
			if( matcher.Target.ReplicationsCompleted == 0 )
			{
				validationMessage = string.Format( ResourceStrings.ErrorInputSensitivityNoReplicationsCompletedForScenario(), matcher.Target.Name );
				return null;
			}

			if( !array.Any() )
			{
				validationMessage = ResourceStrings.ErrorInputSentivityTooFewInputParameters();
				return null;
			}

			if( !array2.Any() )
			{
				validationMessage = ResourceStrings.ErrorInputSensitivityTooFewResponses();
				return null;
			}

			var source = array.Select( ResponseFilters.Instance.GetObservationCount );
			var source2 = array2.Select( ResponseFilters.Instance.GetObservationCount );
			// Inputs and responses must all have the same number of observations, because each
			// observation index becomes one row of the regression. Distinct leaving exactly one
			// count proves this: counts 5, 5, 5 pass, while 5, 5, 4 fail.
			var source3 = source.Concat( source2 ).Distinct();

			if( source3.Count() != 1 )
			{
				validationMessage = ResourceStrings.ErrorInputSensitivityMismatchedReplicationObservations();
				return null;
			}

			int num = source3.First();

			// The model has one coefficient per input plus the intercept, so it needs at least
			// that many rows. Three inputs need four or more observations, and with only three the
			// message is formatted with 3 and 4.
			if( array.Count() + 1 > num )
			{
				validationMessage = string.Format( ResourceStrings.ErrorInputSensitivityTooFewReplications(), array.Count(), array.Count() + 1 );
				return null;
			}

			List<ExperimentInputSensitivityRecord> list = new List<ExperimentInputSensitivityRecord>();

			List<MathNet.Numerics.LinearAlgebra.Vector<double>> list2 = new List<MathNet.Numerics.LinearAlgebra.Vector<double>>();
			foreach( ScenarioObservations scenarioObservations in array )
			{
				list2.Add( MathNet.Numerics.LinearAlgebra.Double.DenseVector.OfEnumerable( scenarioObservations.GetObservations().Select( ResponseFilters.Instance.GetObservationValue ) ) );
			}

			// The column of ones goes in at index 0, so the solution holds the intercept at
			// position 0 and input i at position i + 1, which the loop below reads.
			list2.Insert( 0, MathNet.Numerics.LinearAlgebra.Double.DenseVector.OfEnumerable( Enumerable.Repeat( 1.0, num ) ) );

			MathNet.Numerics.LinearAlgebra.Vector<double>[] array3 = list2.ToArray();
			MathNet.Numerics.LinearAlgebra.Matrix<double> matrix = MathNet.Numerics.LinearAlgebra.Double.DenseMatrix.OfColumnVectors( array3 );

			foreach( ResponseStatistics responseStatistics in array2 )
			{
				MathNet.Numerics.LinearAlgebra.Vector<double> b = MathNet.Numerics.LinearAlgebra.Double.DenseVector.OfEnumerable( responseStatistics.ObservationRecords.Select( ResponseFilters.Instance.GetResponseValue ) );
				// Thin QR solves the system in the least-squares sense when there are more rows
				// than coefficients. For example, two inputs over four replications give a 4 by 3
				// matrix with rows [1, x1, x2]. The solution [c, s1, s2] yields one record per
				// input, with s1 and s2 as this response's sensitivities and c dropped.
				MathNet.Numerics.LinearAlgebra.Vector<double> vector2 = matrix.QR( MathNet.Numerics.LinearAlgebra.Factorization.QRMethod.Thin ).Solve( b );

				for( int num2 = 0; num2 < array.Length; num2++ )
				{
					list.Add( new ExperimentInputSensitivityRecord
					{
						InputName = array[ num2 ].GetInputParameter(),
						OutputName = responseStatistics.ResponseName,
						Sensitivity = vector2[ num2 + 1 ]
					} );
				}
			}
			return list;
		}

		/// <summary>
		/// Helper function determining whether the change method of a property change can execute now or should be queued.
		/// </summary>
		private void QueueChange( Action change )
		{
			// While an edit is open, the change is queued in pendingActions and runs when the
			// outermost EndEdit closes; otherwise it runs at once.
			if( editState.IsActive )
			{
				pendingActions.Add( change );
				return;
			}

			change();
		}

		/// <summary>
		/// Local implementation of IEditable object.
		/// </summary>
		public void BeginEdit()
		{
			// editState tracks nesting, so each BeginEdit needs its own EndEdit or CancelEdit
			// before queued changes run.
			editState.Enter();
		}
		/// <summary>
		/// Local implementation of IEditable object.
		/// </summary>
		public void CancelEdit()
		{
			// Queued changes are dropped only when this cancel closes the outermost edit; a nested
			// cancel leaves them queued for the outer edit.
			editState.Exit();
			if( !editState.IsActive )
				pendingActions.Clear();
		}
		/// <summary>
		/// Local implementation of IEditable object.
		/// </summary>
		public void EndEdit()
		{
			// With no edit open, EndEdit returns without touching editState.
			if( !editState.IsActive )
				return;
			editState.Exit();
			// Deferred changes run only when the outermost edit closes, in the order they were
			// queued, and are cleared once run. A nested EndEdit keeps them queued.
			if( !editState.IsActive )
			{
				foreach( Action action in pendingActions )
					action();
				pendingActions.Clear();
			}
		}
		#endregion
		#region TypeDescriptor
		/// <summary>
		/// Built once for the type. It holds the ScenarioInstance properties that match a
		/// Browsable(true) filter, which also matches properties that carry no Browsable attribute.
		/// </summary>
		private static readonly PropertyDescriptorCollection ColumnDescriptors = TypeDescriptor.GetProperties( typeof( ScenarioInstance ), new Attribute[]
		{
			new BrowsableAttribute( true )
		} );

		/// <summary>
		/// Both this method and OnPropertyRefresh hand off to ProcessPendingScenarioRefreshes.
		/// </summary>
		private void RefreshScenarios()
		{
			ProcessPendingScenarioRefreshes();
		}
		private void ResetListChanged()
		{
			// Reset with index -1 tells binding consumers that the whole list changed, not a
			// single item.
			RaiseListChanged( new ListChangedEventArgs( ListChangedType.Reset, -1 ) );
		}

		private void OnNestedListChanged( object sender, ListChangedEventArgs e )
		{
			// Only a Reset from the nested list rebuilds the statistics details; item-level
			// changes are ignored here.
			if( e.ListChangedType == ListChangedType.Reset )
			{
				RebuildStatisticsDetails();
			}
		}
		private void OnPropertyRefresh( object value )
		{
			ProcessPendingScenarioRefreshes();
		}
		private void OnParameterListChanged( object sender, ListChangedEventArgs e )
		{
			// Likewise, only a Reset of the parameter list rebuilds the result details.
			if( e.ListChangedType == ListChangedType.Reset )
			{
				RebuildResultDetails();
			}
		}

		/// <summary>
		/// Each accessor below forwards unchanged to another member, and the forwarding target, not
		/// the accessor's name, decides which setting is touched. The DisplayNameText pair reads
		/// and writes the confidence level text, DescriptionText the lower percentile text,
		/// NotesText the upper percentile text, and TagText SelectedResponseName.
		/// </summary>
		private void SetConfidenceLevel( StatisticConfidenceIntervalType value )
		{
			SetConfidenceIntervalType( value );
		}
		private double GetWarmupValue()
		{
			return GetWarmupPeriod();
		}
		private void SetWarmupValue( double value )
		{
			SetWarmupPeriod( value );
		}
		/// <summary>
		/// Units travel as names: the getter turns the stored time unit id into its name, and the
		/// setter looks the id back up from the name.
		/// </summary>
		private string GetUnitsText()
		{
			return global::ComponentExtensions.UnitConversions.UnitName( UnitType.Time, GetWarmupPeriodTimeUnit() );
		}
		private void SetUnitsText( string value )
		{
			SetWarmupPeriodTimeUnit( global::ComponentExtensions.UnitConversions.FindUnitId( UnitType.Time, value, false ) );
		}
		private string[] GetAllowedUnits()
		{
			// The allowed units are the time unit names, filtered by the session's currency
			// filter.
			return global::ComponentExtensions.UnitConversions.UnitNames( UnitType.Time, GetModelSession().GetCurrencyFilter(), global::ComponentExtensions.UnitConversions.UnitNameStyle.Default );
		}
		private int GetDefaultReplications()
		{
			return DefaultReplicationsRequired;
		}
		private void SetDefaultReplications( int value )
		{
			DefaultReplicationsRequired = value;
		}
		private string GetDisplayNameText()
		{
			return GetConfidenceLevelText();
		}
		private void SetDisplayNameText( string value )
		{
			SetConfidenceLevelText( value );
		}
		private string GetDescriptionText()
		{
			return GetLowerPercentileText();
		}
		private void SetDescriptionText( string value )
		{
			SetLowerPercentileText( value );
		}
		private string GetNotesText()
		{
			return GetUpperPercentileText();
		}
		private void SetNotesText( string value )
		{
			SetUpperPercentileText( value );
		}
		private string GetTagText()
		{
			return SelectedResponseName;
		}
		private void SetTagText( string value )
		{
			SelectedResponseName = value;
		}
		private int GetConcurrentReplicationLimit()
		{
			return GetReplicationCount();
		}
		private void SetConcurrentReplicationLimit( int value )
		{
			SetReplicationCount( value );
		}
		private ReplicationRunType GetReplicationRunType2()
		{
			return GetReplicationRunType();
		}
		#endregion
	}
}
