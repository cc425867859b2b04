/*
 * Loads an ObjectDefinition from XML and holds the small state objects that loading and change
 * notification use. ElementLoadState's methods are callbacks handed to XmlFormatter readers. They
 * read processes, model objects, transfer-point overrides and an embedded database into Model,
 * mostly through the shared Reader and Parser. FileLoadState reads header attributes and child
 * elements, trying each child reader in turn until one accepts, and EncryptedFileLoader decrypts
 * archived fragments before passing their elements to ReadChildElement. Most remaining classes
 * pair a NotifyParentChange, which reports one change with a ChangeScope to an
 * IParentChangeListener, with an Apply that performs the matching update on an ObjectDefinition.
 */
namespace Storage
{
	using Bindings;
	using Calendars;
	using ComponentExtensions;
	using Constraints;
	using Definitions;
	using Descriptors;
	using Experimentation;
	using LogExpressions;
	using ModelElements;
	using Nodes;
	using Properties2;
	using PropertyGrid;
	using Recording;
	using Schedules;
	using Dorvetec.Containers;
	using Dorvetec.Engine.Expressions.Instructions;
	using System;
	using System.IO;
	using System.Security.Cryptography;
	using System.Xml;
	using Tables;
	using Xml;
	using EventDefinition = Recording.EventDefinition;

	internal partial class ObjectDefinition
	{
		private sealed partial class ElementLoadState
		{
			/// <summary>
			/// Returns the IDisposable from Model.SuspendListEvents and ignores the reader
			/// argument; the caller owns the handle and decides when to dispose it.
			/// </summary>
			internal IDisposable LoadDocumentResource(XmlReader ea)
			{
				return Model.SuspendListEvents();
			}

			/// <summary>
			/// Reads one element as a ModelElement into Model from the shared Reader, not from the
			/// argument; true means ReadFromXml returned an element, and false means nothing was
			/// read.
			/// </summary>
			internal bool HasAdditionalInformation(XmlReader ea)
			{
				return ModelElement.ReadFromXml(Reader, Parser, Model, Model.Context) != null;
			}

			/// <summary>
			/// Both attributes go through ReadBoolAttribute with a callback:
			/// EnableProcessReordering reaches Model.SetInitialized via SetProcessReordering, and
			/// Order is stored in ProcessOrder via SetOrder.
			/// </summary>
			internal void ReadProcessOptions(XmlReader ea)
			{
				XmlFormatter.ReadBoolAttribute(ea, "EnableProcessReordering", SetProcessReordering);
				XmlFormatter.ReadBoolAttribute(ea, "Order", SetOrder);
			}

			internal void SetProcessReordering(bool ea)
			{
				Model.SetInitialized(ea);
			}

			internal void SetOrder(string ea)
			{
				ProcessOrder = ea;
			}

			/// <summary>
			/// A FileRef element points to a separately stored fragment, which is read through
			/// ReadFragmentEntry and pasted by ReadProcessFile; any other element is pasted inline
			/// from the shared Reader in Standard mode. Both paths count a non-null pasted process
			/// as success.
			/// </summary>
			internal bool ReadProcess(XmlReader ea)
			{
				if (Reader.Name == "FileRef")
				{
					return XmlFormatter.ReadFragmentEntry(Reader, Parser, ReadProcessFile, false);
				}
				return ProcessElement.PasteProcessXml(Reader, Parser, Model, ProcessElement.PasteMode.Standard) != null;
			}

			/// <summary>
			/// Uses the reader and context of the fragment entry, not the shared Reader and Parser,
			/// so the process is pasted from the fragment itself.
			/// </summary>
			internal bool ReadProcessFile(XmlReader ea, XmlReadContext eb)
			{
				return ProcessElement.PasteProcessXml(ea, eb, Model, ProcessElement.PasteMode.Standard) != null;
			}

			/// <summary>
			/// Tries the element as an inline instance first. Only when that yields null is it
			/// treated as a fragment entry; the entry's reader goes to ReadModelObjectEntry, and
			/// its context is dropped in favour of Parser.
			/// </summary>
			internal bool ReadModelObject(XmlReader ea)
			{
				if (IExportContext2.ReadInstance(Reader, Parser, Model) != null)
				{
					return true;
				}
				return XmlFormatter.ReadFragmentEntry(Reader, Parser, (entryReader, entryContext) => ReadModelObjectEntry(entryReader));
			}

			internal bool ReadModelObjectEntry(XmlReader ea)
			{
				return IExportContext2.ReadInstance(ea, Parser, Model) != null;
			}

			/// <summary>
			/// Calls LinkNodeInstances on every object in Model.ModelObjects; the reader argument
			/// is not used.
			/// </summary>
			internal void ApplyDocumentComponents(XmlReader ea)
			{
				foreach (IExportContext2 modelObject in Model.ModelObjects)
				{
					modelObject.LinkNodeInstances();
				}
			}

			/// <summary>
			/// Tries the three override element kinds in a fixed order and stops at the first that
			/// reads. Only when none matches is the element offered to
			/// Parser.ReadAdditionInformationForExternal, with the shared Reader. False means no
			/// reader accepted it.
			/// </summary>
			internal bool ReadOverrides(XmlReader ea)
			{
				if (XmlFormatter.ReadSimpleElement(ea, TransferPointsTag, null, ReadTransferPoint))
				{
					return true;
				}
				if (XmlFormatter.ReadSimpleElement(ea, TransferPointOverridesTag, null, ReadTransferPointOverride))
				{
					return true;
				}
				if (XmlFormatter.ReadSimpleElement(ea, InitialValuesOverridesTag, null, ReadInitialValuesOverride))
				{
					return true;
				}
				if (Parser.ReadAdditionInformationForExternal(Reader, Model))
				{
					return true;
				}
				return false;
			}

			internal bool ReadTransferPoint(XmlReader ea)
			{
				return ExternalNodeElement.LoadFromXml(ea, Parser, Model, ExternalNodeElement.LoadMode.Default) != null;
			}

			/// <summary>
			/// A transfer-point override keeps its data in attributes, so only the attribute
			/// callback ReadLocation is given, with no child reader.
			/// </summary>
			internal bool ReadTransferPointOverride(XmlReader ea)
			{
				return XmlFormatter.ReadSimpleElement(ea, TransferPointOverrideTag, ReadLocation, null);
			}

			/// <summary>
			/// Finds the node whose InstanceName matches the Name attribute under
			/// StringExtensions.IsSameIgnoreCaseAlt. An empty or missing name, or a name that no
			/// node matches (index -1), leaves the model unchanged. Otherwise LocationApplier
			/// passes the Location attribute value, with that node, to Model.SetNodeTime.
			/// </summary>
			internal void ReadLocation(XmlReader ea)
			{
				InstanceNameMatcher matcher = new InstanceNameMatcher();
				matcher.owner = this;
				matcher.instanceName = ea.GetAttribute("Name");
				if (!string.IsNullOrEmpty(matcher.instanceName))
				{
					int index = Model.Nodes.FindIndex(matcher.Matches);
					if (index != -1)
					{
						LocationApplier applier = new LocationApplier();
						applier.matcher = matcher;
						applier.table = Model.Nodes[index];
						XmlFormatter.ReadBoolAttribute(ea, "Location", applier.Apply);
					}
				}
			}

			/// <summary>
			/// columnIndex starts at -1, so ReadInitialValues refuses the element unless
			/// ReadComponentName found a node for the Name attribute. For example, a Name matching
			/// the node at index 2 sets columnIndex to 2, and the InitialValues children are then
			/// read into that node's initial values.
			/// </summary>
			internal bool ReadInitialValuesOverride(XmlReader ea)
			{
				InitialValuesLoader loader = new InitialValuesLoader();
				loader.owner = this;
				loader.columnIndex = -1;
				return XmlFormatter.ReadSimpleElement(ea, InitialValuesOverrideTag, loader.ReadComponentName, loader.ReadInitialValues);
			}

			internal bool ReadEmbeddedDatabase(XmlReader ea)
			{
				return XmlFormatter.ReadNamedStreamEntry(ea, Parser, StoreTempDatabase);
			}

			/// <summary>
			/// Disposes any existing temporary store before replacing it, so Model keeps one
			/// temporary database store at a time. The new store is built from the stream, and then
			/// Model is switched to reading tables from a file. The entry name is not used.
			/// </summary>
			internal void StoreTempDatabase(string ea, Stream eb)
			{
				Model.pathManager?.Dispose();
				Model.pathManager = StoreExtensions.GetStore(Model.Context).CreateTempDbStoreFromStream(eb);
				Model.SetTableStoreFromFile(true);
			}
		}

		/// <summary>
		/// Stores the bool passed to SetValue in its public field value.
		/// </summary>
		private sealed class FlagHolder
		{
			public bool value;

			internal void SetValue(bool ea)
			{
				value = ea;
			}
		}

		/// <summary>
		/// Compares with the string == operator, which is ordinal and case-sensitive, unlike the
		/// IsSameIgnoreCaseAlt comparison the other matchers use.
		/// </summary>
		private sealed class DefinitionNameFilter
		{
			public string name;

			internal bool Matches(ProcessElement ea)
			{
				return ea.Name == name;
			}
		}

		/// <summary>
		/// Holds the instance name for a FindIndex predicate; owner gives LocationApplier access to
		/// the loading Model.
		/// </summary>
		private sealed class InstanceNameMatcher
		{
			public string instanceName;
			public ElementLoadState owner;

			internal bool Matches(ExternalNodeElement ea)
			{
				return StringExtensions.IsSameIgnoreCaseAlt(ea.InstanceName, instanceName);
			}
		}

		private sealed class LocationApplier
		{
			public ExternalNodeElement table;
			public InstanceNameMatcher matcher;

			internal void Apply(LocationData ea)
			{
				matcher.owner.Model.SetNodeTime(table, ea);
			}
		}

		/// <summary>
		/// ReadComponentName must run before ReadInitialValues because it sets the columnIndex that
		/// ReadInitialValues reads. An empty Name leaves columnIndex at the -1 its creator set.
		/// </summary>
		private sealed class InitialValuesLoader
		{
			public int columnIndex;
			public ElementLoadState owner;

			internal void ReadComponentName(XmlReader ea)
			{
				NameLookup lookup = new NameLookup();
				lookup.nameFilter = ea.GetAttribute("Name");
				if (!string.IsNullOrEmpty(lookup.nameFilter))
				{
					// A name that no node matches sets -1 here, which ReadInitialValues treats as
					// having no target.
					columnIndex = owner.Model.Nodes.FindIndex(lookup.Matches);
				}
			}

			internal bool ReadInitialValues(XmlReader ea)
			{
				if (columnIndex == -1)
				{
					return false;
				}
				ExternalNodeElement node = owner.Model.Nodes[columnIndex];
				// This accepts only an InitialValues element, tested on the shared Reader. The
				// values go to the initial values that GetInitialPropertyValues returns for the node.
				return owner.Reader.Name == "InitialValues" && owner.Model.GetInitialPropertyValues(node, true).ReadXml(ea, "InitialValues", "InitialValue");
			}
		}

		private sealed class NameLookup
		{
			public string nameFilter;

			internal bool Matches(ExternalNodeElement ea)
			{
				return StringExtensions.IsSameIgnoreCaseAlt(ea.InstanceName, nameFilter);
			}
		}

		/// <summary>
		/// Reads an encrypted fragment named by a FileRef element. The name comes from outerReader,
		/// the bytes from the archive of context, and the decryptor from
		/// model.CreateProtectionDecryptor.
		/// </summary>
		private sealed class EncryptedFileLoader
		{
			public XmlReader outerReader;
			public XmlReadContext context;
			public ObjectDefinition model;

			/// <summary>
			/// Works on outerReader, not on its argument, and gives ReadSimpleElement only an
			/// attribute callback, so all of the work happens in ReadEncryptedFragment.
			/// </summary>
			internal bool ReadFileRef(XmlReader ea)
			{
				return XmlFormatter.ReadSimpleElement(outerReader, "FileRef", ReadEncryptedFragment, null);
			}

			internal void ReadEncryptedFragment(XmlReader ea)
			{
				// A missing or empty Name, or an archive entry that opens as null, skips the
				// fragment without an error.
				string fileName = outerReader.GetAttribute("Name");
				if (!string.IsNullOrEmpty(fileName))
				{
					using (Stream stream = context.Archive().OpenReadStream(fileName))
					{
						if (stream != null)
						{
							// The using blocks close in reverse order: the XML reader, text reader
							// and CryptoStream close before the decryptor, algorithm and archive
							// stream they depend on.
							using (RijndaelManaged algorithm = new RijndaelManaged())
							{
								using (ICryptoTransform decryptor = model.CreateProtectionDecryptor(algorithm))
								{
									using (CryptoStream cryptoStream = new CryptoStream(stream, decryptor, CryptoStreamMode.Read))
									{
										using (StreamReader streamReader = new StreamReader(cryptoStream))
										{
											FragmentReader fragmentReader = new FragmentReader();
											fragmentReader.loader = this;
											fragmentReader.innerReader = XmlReader.Create(streamReader, XmlSettings.ReaderSettings);
											try
											{
												// MoveToContent skips the XML declaration, comments
												// and whitespace, so ReadSimpleElement starts at the
												// Fragment root element.
												fragmentReader.innerReader.MoveToContent();
												try
												{
													// An XmlException from the decrypted fragment is
													// caught below and not passed to the caller; the
													// finally still disposes innerReader.
													XmlFormatter.ReadSimpleElement(fragmentReader.innerReader, "Fragment", null, fragmentReader.ReadFragment);
												}
												catch (XmlException)
												{
												}
											}
											finally
											{
												fragmentReader.innerReader?.Dispose();
											}
										}
									}
								}
							}
						}
					}
				}
			}
		}

		/// <summary>
		/// Passes each child of the decrypted Fragment element, read from innerReader rather than
		/// the argument, to ReadChildElement with the outer load context.
		/// </summary>
		private sealed class FragmentReader
		{
			public XmlReader innerReader;
			public EncryptedFileLoader loader;

			internal bool ReadFragment(XmlReader ea)
			{
				return loader.model.ReadChildElement(innerReader, loader.context);
			}
		}

		/// <summary>
		/// version is the XmlReadContext used for header reading, child elements and version
		/// upgrades; loadMode is passed on to ReadProtectedContent.
		/// </summary>
		private sealed class FileLoadState
		{
			public ObjectDefinition owner;
			public XmlReadContext version;
			public LoadMode loadMode;

			internal void ApplySavedInFutureVersion(bool ea)
			{
				owner.SetSavedInFutureVersion(ea);
			}

			/// <summary>
			/// An empty or missing Author or Description keeps the current value. ResourceLogic is
			/// read only for a definition with no parent facility or a root one, and there a
			/// missing attribute sets it to false instead of keeping it. TryDefer is called with
			/// null before CreationDateTime is read, so a file without that attribute leaves the
			/// null call as the last one. ReadAttributesFromXml runs last on the same element.
			/// </summary>
			internal void ReadHeaderAttributes(XmlReader ea)
			{
				string author = ea.GetAttribute("Author");
				if (!string.IsNullOrEmpty(author))
				{
					owner.Author = author;
				}
				string description = ea.GetAttribute("Description");
				if (!string.IsNullOrEmpty(description))
				{
					owner.SetDescription(description);
				}
				XmlFormatter.ReadBoolAttribute(ea, "Version", new Action<double>(SetVersion));
				if (owner.ParentFacility == null || owner.ParentFacility.IsRoot())
				{
					ResourceLogicHolder holder = new ResourceLogicHolder();
					holder.state = this;
					holder.logicSet = false;
					XmlFormatter.ReadBoolAttribute(ea, "ResourceLogic", holder.Apply);
					if (!holder.logicSet)
					{
						owner.ResourceLogic = false;
					}
				}
				XmlFormatter.ReadBoolAttribute(ea, "AutomaticallyExportBoundTableLog", ApplyAutomaticExport);
				owner.TryDefer((DateTime?)null);
				XmlFormatter.ReadRoundTripDateTimeAttribute(ea, "CreationDateTime", SetCreationDateTime);
				owner.ReadAttributesFromXml(ea, version);
			}

			internal void SetVersion(double ea)
			{
				owner.Version = ea;
			}

			internal void ApplyAutomaticExport(bool ea)
			{
				owner.EnableAutomaticBoundTableLogExporting = ea;
			}

			internal void SetCreationDateTime(DateTime ea)
			{
				owner.TryDefer(ea);
			}

			/// <summary>
			/// Child readers are tried in a fixed order, and the first to accept ends the search:
			/// Keywords, Categories, protected content, a fragment entry, and last ReadChildElement
			/// as the general case. An element that none accepts gives false.
			/// </summary>
			internal bool ReadHeaderChild(XmlReader ea)
			{
				if (XmlFormatter.ReadSimpleElement(ea, "Keywords", null, ReadKeywords))
				{
					return true;
				}
				if (XmlFormatter.ReadSimpleElement(ea, "Categories", null, ReadCategories))
				{
					return true;
				}
				if (owner.ReadProtectedContent(ea, version, loadMode))
				{
					return true;
				}
				if (XmlFormatter.ReadFragmentEntry(ea, version, ReadFragment, false))
				{
					return true;
				}
				if (owner.ReadChildElement(ea, version))
				{
					return true;
				}
				return false;
			}

			/// <summary>
			/// Keywords content is read as binary data and applied with SetDisplayName; Categories
			/// content is applied with SetDescription, the same setter the Description attribute
			/// uses.
			/// </summary>
			internal bool ReadKeywords(XmlReader ea)
			{
				return XmlFormatter.ReadBinaryData(ea, ApplyKeywords);
			}

			internal void ApplyKeywords(string ea)
			{
				owner.SetDisplayName(ea);
			}

			internal bool ReadCategories(XmlReader ea)
			{
				return XmlFormatter.ReadBinaryData(ea, ApplyCategories);
			}

			internal void ApplyCategories(string ea)
			{
				owner.SetDescription(ea);
			}

			internal bool ReadFragment(XmlReader ea, XmlReadContext eb)
			{
				return owner.ReadChildElement(ea, eb);
			}

			/// <summary>
			/// Upgrades only an instance whose Parent is this definition or that is its
			/// ActiveElement, both checked by reference.
			/// </summary>
			internal void UpgradeVersion(ObjectInstance ea)
			{
				if (ReferenceEquals(ea.Parent, owner) || ReferenceEquals(ea, owner.ActiveElement))
				{
					ea.DoVersionUpgrade(version);
				}
			}
		}

		/// <summary>
		/// fileVersion and visibleInLibrary are nullable, so they stay null unless their setters
		/// run; the other fields start at their type defaults.
		/// </summary>
		private sealed class HeaderValues
		{
			public int? fileVersion;
			public bool? visibleInLibrary;
			public LibraryVisibility libraryVisibility;
			public FloatingPointComparisonMode comparisonMode;
			public double relativeTolerance;
			public double absoluteTolerance;
			public bool undoableTableImports;
			public bool availableForExpress;
			public int availableForExpressRevision;
			public FileLoadState fileState;

			internal void SetFileVersion(int ea)
			{
				fileVersion = ea;
			}

			internal void SetVisibleInLibrary(bool ea)
			{
				visibleInLibrary = ea;
			}

			internal void SetLibraryVisibility(LibraryVisibility ea)
			{
				libraryVisibility = ea;
			}

			internal void SetComparisonMode(FloatingPointComparisonMode ea)
			{
				comparisonMode = ea;
			}

			internal void SetRelativeTolerance(double ea)
			{
				relativeTolerance = ea;
			}

			internal void SetAbsoluteTolerance(double ea)
			{
				absoluteTolerance = ea;
			}

			internal void SetUndoableTableImports(bool ea)
			{
				undoableTableImports = ea;
			}

			internal void SetAvailableForExpress(bool ea)
			{
				availableForExpress = ea;
			}

			internal void SetAvailableForExpressRevision(int ea)
			{
				availableForExpressRevision = ea;
			}
		}

		/// <summary>
		/// logicSet records whether Apply ran, which lets ReadHeaderAttributes detect a missing
		/// ResourceLogic attribute and set false.
		/// </summary>
		private sealed class ResourceLogicHolder
		{
			public bool logicSet;
			public FileLoadState state;

			internal void Apply(bool ea)
			{
				state.owner.ResourceLogic = ea;
				logicSet = true;
			}
		}

		/// <summary>
		/// Passes the stored function name to each listener it is given, through
		/// UpdateForParentElementFunctionHasDuplicateName.
		/// </summary>
		private sealed class ChangeDescriptionLoadState
		{
			public string functionName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentElementFunctionHasDuplicateName(functionName);
			}
		}

		/// <summary>
		/// The classes from here on mostly share one shape: fields captured for delegates, a
		/// NotifyParentChange that reports the captured item to one listener with a fixed
		/// ChangeScope, and an Apply that performs the matching operation on the ObjectDefinition
		/// passed in. Here the property is reported with Scope1, and Apply passes newName to
		/// NotifyPropertyDefinitionRenamed.
		/// </summary>
		private sealed class PropertyChangeNotifier
		{
			public PropertyDefinition property;
			public string newName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectPropertyChange(property, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.NotifyPropertyDefinitionRenamed(property, newName);
			}
		}

		private sealed class StateChangeNotifier
		{
			public StateVariableDefinition state;
			public string newName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectStateChange(state, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.NotifyStateDefinitionRenamed(state, newName);
			}
		}

		/// <summary>
		/// Unlike StateChangeNotifier, reports Scope2 and carries no name; Apply calls
		/// NotifyStateDefinitionChangedDimensions.
		/// </summary>
		private sealed class StateDimensionChangeState
		{
			public StateVariableDefinition state;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectStateChange(state, ChangeScope.Scope2);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.NotifyStateDefinitionChangedDimensions(state);
			}
		}

		private sealed class EventChangeNotifier
		{
			public EventDefinition eventDefinition;
			public string newName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectEventChange(eventDefinition, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.NotifyEventDefinitionRenamed(eventDefinition, newName);
			}
		}

		/// <summary>
		/// Apply adds element to the definition under newName with AddElementObject, while
		/// listeners see a member element change with Scope1.
		/// </summary>
		private sealed class MemberElementNotifier
		{
			public ModelElement element;
			public string newName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectMemberElementChange(element, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.AddElementObject(element, newName);
			}
		}

		private sealed class ListChangeNotifier
		{
			public ObjectList list;
			public string newName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectListChange(list, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.AddDataTable(list, newName);
			}
		}

		private sealed class RecordAddState
		{
			public BoundTable table;
			public string newName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectTableChange(table, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.AddRecordDefinition(table, newName);
			}
		}

		/// <summary>
		/// AddPropertyBinding takes column, table and columnName in that order, unlike the
		/// table-first order of the listener call.
		/// </summary>
		private sealed class PropertyAddState
		{
			public BoundTable table;
			public PropertyDefinition column;
			public string columnName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectTableColumnChange(table, column, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.AddPropertyBinding(column, table, columnName);
			}
		}

		private sealed class StateAddState
		{
			public StateVariableDefinition state;
			public BoundTable table;
			public string newName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectStateChange(state, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.AddStateBinding(state, table, newName);
			}
		}

		/// <summary>
		/// Apply passes row and key ahead of table to AddPropertyGroupBinding.
		/// </summary>
		private sealed class PropertyGroupAddState
		{
			public BoundTable table;
			public TableRow row;
			public PropertyInstance key;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectTableKeyChange(table, row, key, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.AddPropertyGroupBinding(row, key, table);
			}
		}

		/// <summary>
		/// Has only Apply, so no listener callback can be taken from it.
		/// </summary>
		private sealed class LinkAddState
		{
			public NamedDataBinding definition;
			public BoundTable table;
			public string newName;

			internal void Apply(ObjectDefinition ea)
			{
				ea.AddLinkBinding(definition, table, newName);
			}
		}

		private sealed class RelationshipAddState
		{
			public CalendarDefinition calendar;
			public string newName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectWorkScheduleChange(calendar, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.AddRelationshipItem(calendar, newName);
			}
		}

		private sealed class DayPatternChangeNotifier
		{
			public DayPattern2 dayPattern;
			public string newName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectDayPatternChange(dayPattern, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.AddReferenceItem(dayPattern, newName);
			}
		}

		private sealed class ChangeoverMatrixChangeNotifier
		{
			public ChangeoverMatrix matrix;
			public string newName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectChangeoverMatrixChange(matrix, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.AddSignalItem(matrix, newName);
			}
		}

		private sealed class LookupTableChangeNotifier
		{
			public LookupTable lookupTable;
			public string newName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectLookupTableChange(lookupTable, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.AddQueueItem(lookupTable, newName);
			}
		}

		private sealed class RateTableChangeNotifier
		{
			public RateTable rateTable;
			public string newName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectRateTableChange(rateTable, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.AddResourceItem(rateTable, newName);
			}
		}

		private sealed class NeuralNetworkChangeNotifier
		{
			public NeuralNetworkModel network;
			public string newName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectNeuralNetworkModelChange(network, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.AddTimerItem(network, newName);
			}
		}

		private sealed class CounterAddState
		{
			public ExpressionFunction function;
			public string newName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectExpressionFunctionChange(function, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.AddCounterItem(function, newName);
			}
		}

		/// <summary>
		/// Covers the same ExpressionFunction type as CounterAddState but reports Scope2 and only
		/// schedules an update through ScheduleUpdate, with no name.
		/// </summary>
		private sealed class ExpressionFunctionStateNotifier
		{
			public ExpressionFunction function;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectExpressionFunctionChange(function, ChangeScope.Scope2);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.ScheduleUpdate(function);
			}
		}

		private sealed class InputParameterChangeNotifier
		{
			public InputParameter parameter;
			public string newName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectInputParameterChange(parameter, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.RaiseNameChange(parameter, newName);
			}
		}

		/// <summary>
		/// The Scope2 counterpart of InputParameterChangeNotifier: Apply schedules an element
		/// update for parameter instead of raising a name change.
		/// </summary>
		private sealed class InputParameterStateNotifier
		{
			public InputParameter parameter;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectInputParameterChange(parameter, ChangeScope.Scope2);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.ScheduleElementUpdate(parameter);
			}
		}

		private sealed class TokenDefinitionChangeNotifier
		{
			public TokenDefinition token;
			public string newName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectTokenDefinitionChange(token, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.RaiseWtChange(token, newName);
			}
		}

		private sealed class StateDefinitionRenameNotifier
		{
			public StateVariableDefinition state;
			public string newName;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectStateChange(state, ChangeScope.Scope1);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.ScheduleQtUpdate(state, newName);
			}
		}

		/// <summary>
		/// Reports the state with Scope0, and Apply schedules its removal through
		/// ScheduleQtRemoval.
		/// </summary>
		private sealed class LibraryStateNotifier
		{
			public StateVariableDefinition state;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectStateChange(state, ChangeScope.Scope0);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.ScheduleQtRemoval(state);
			}
		}

		/// <summary>
		/// Behaves the same as LibraryDefinitionRefNotifier: both report definition with Scope1 and
		/// have no Apply.
		/// </summary>
		private sealed class LibraryDefinitionNotifier
		{
			public ObjectDefinition definition;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectLibraryDefinitionChange(definition, ChangeScope.Scope1);
			}
		}

		private sealed class LibraryDefinitionRefNotifier
		{
			public ObjectDefinition definition;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectLibraryDefinitionChange(definition, ChangeScope.Scope1);
			}
		}

		private sealed class LibraryDefinitionStateNotifier
		{
			public ObjectDefinition definition;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectLibraryDefinitionChange(definition, ChangeScope.Scope2);
			}
		}

		/// <summary>
		/// ReferencesNode matches a FacilityNode only when its ReferencedObject is this exact node
		/// instance, compared by reference.
		/// </summary>
		private sealed class TransferPointChangeNotifier
		{
			public ExternalNodeElement node;
			public Func<FacilityNode, bool> nodeFilter;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectTransferPointChange(node, ChangeScope.Scope1);
			}

			internal bool ReferencesNode(FacilityNode ea)
			{
				return ReferenceEquals(ea.ReferencedObject, node);
			}
		}

		/// <summary>
		/// Apply inserts table at index through GetScheduleHelper; the class has no listener
		/// method.
		/// </summary>
		private sealed class TableInsertion
		{
			public int index;
			public BoundTable table;

			internal void Apply(ObjectDefinition ea)
			{
				ea.GetScheduleHelper().Insert(index, table);
			}
		}

		private sealed class TableRefresher
		{
			public BoundTable table;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectTableChange(table, ChangeScope.Scope2);
			}

			internal void Apply(ObjectDefinition ea)
			{
				// RefreshAndUpdate runs after the dependent has passed the change on.
				ea.NotifyEditableChanged(table);
				ea.RefreshAndUpdate();
			}
		}

		private sealed class TableRemoval
		{
			public BoundTable table;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectTableChange(table, ChangeScope.Scope0);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.GetScheduleHelper().Remove(table);
			}
		}

		/// <summary>
		/// Listeners are told about table with Scope0, while Apply inserts replacement, not table,
		/// at index.
		/// </summary>
		private sealed class TableColumnInsertion
		{
			public BoundTable table;
			public int index;
			public BoundTable replacement;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectTableChange(table, ChangeScope.Scope0);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.GetScheduleHelper().Insert(index, replacement);
			}
		}

		private sealed class TableDeferredNotifier
		{
			public BoundTable table;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectTableChange(table, ChangeScope.Scope2);
			}

			/// <summary>
			/// Hands its own NotifyParentChange to UpdateAll, so each listener UpdateAll reaches
			/// receives the table change with Scope2.
			/// </summary>
			internal void Apply(ObjectDefinition ea)
			{
				ea.UpdateAll(NotifyParentChange, ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
			}
		}

		/// <summary>
		/// Same as TableDeferredNotifier, but the callback reports a column change with Scope0.
		/// </summary>
		private sealed class TableColumnDeferredNotifier
		{
			public BoundTable table;
			public PropertyDefinition column;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectTableColumnChange(table, column, ChangeScope.Scope0);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.UpdateAll(NotifyParentChange, ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
			}
		}

		private sealed class TableColumnRefresher
		{
			public BoundTable table;
			public PropertyDefinition column;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectTableColumnChange(table, column, ChangeScope.Scope2);
			}

			/// <summary>
			/// Runs the column update through UpdateAll first and RefreshAndUpdate second, the same
			/// order TableRefresher keeps.
			/// </summary>
			internal void Apply(ObjectDefinition ea)
			{
				ea.UpdateAll(NotifyParentChange, ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
				ea.RefreshAndUpdate();
			}
		}

		private sealed class StateDeferredNotifier
		{
			public StateVariableDefinition state;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectStateChange(state, ChangeScope.Scope0);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.UpdateAll(NotifyParentChange, ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
			}
		}

		/// <summary>
		/// Same two-step Apply as TableColumnRefresher, for a state reported with Scope2.
		/// </summary>
		private sealed class StateRefresher
		{
			public StateVariableDefinition state;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectStateChange(state, ChangeScope.Scope2);
			}

			internal void Apply(ObjectDefinition ea)
			{
				ea.UpdateAll(NotifyParentChange, ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
				ea.RefreshAndUpdate();
			}
		}

		private sealed class TableKeyDeferredNotifier
		{
			public BoundTable table;
			public TableRow row;
			public PropertyInstance key;

			internal void NotifyParentChange(IParentChangeListener ea)
			{
				ea.UpdateForParentObjectTableKeyChange(table, row, key, ChangeScope.Scope0);
			}

			/// <summary>
			/// Passes the table, row and key change with Scope0 through UpdateAll to each listener
			/// it reaches.
			/// </summary>
			internal void Apply(ObjectDefinition ea)
			{
				ea.UpdateAll(NotifyParentChange, ChangeHandlers.Leaf, true, null, null, ChangeHandlerDefaults.Initial);
			}
		}

		/// <summary>
		/// Matches an Experiment2 by Name with StringExtensions.IsSameIgnoreCaseAlt against the
		/// stored name.
		/// </summary>
		private sealed class StateNameMatcher
		{
			public string name;

			internal bool Matches(Experiment2 ea)
			{
				return StringExtensions.IsSameIgnoreCaseAlt(ea.Name, name);
			}
		}
	}
}
