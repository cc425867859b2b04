/*
 * Holds the camera-control settings of a network model view as fourteen expression editors and
 * turns them into a runtime camera state. The constructor builds every editor against the view's
 * definition and the model's application context. ApplyCameraState evaluates the editors in a run
 * space and changes a copy of the current camera state. The same editors are also exposed as
 * property-grid rows, written to and read from a CameraControl XML element, and refreshed or
 * notified when the parent object changes. GetEditors supplies the shared editor list for those
 * passes, so a new editor must also be added there, in the constructor, the grid list and both XML
 * methods.
 */
using System;
using System.Xml;
using Bindings;
using Buffers;
using Calendars;
using Constraints;
using DataTable2;
using Expressions2;
using Hosting;
using Localization;
using ModelElements;
using ModelHelpers;
using Properties2;
using PropertyGrid;
using PropertyGrid2;
using Recording;
using Resources2;
using Dorvetec.DorvetecEnums;
using EvlaRex;
using DorvetecTypes;
using Storage;
using Textures;
using Xml;
using BoundTable = Tables.BoundTable;

namespace App.Tools
{
	internal class CameraControlElement : IGridObject, IParentChangeListener
	{
		/// <summary>
		/// Builds each editor with the view's definition and the model's application context. The
		/// unit-type delegates give Length for the three position editors and Unspecified for all
		/// others, matching the unit types used later in WriteXml and ReadXml.
		/// </summary>
		public CameraControlElement(NetworkModelView view)
		{
            this.view = view;
            // Fetched once and passed to every editor, so all fourteen share the same provider.
            ServiceContainer expressionResultDefinitionProvider = this.view.ParentModel().GetAppContext();
            this.CameraMode = new UnitExpressionEditor(this.view.Definition(), false, false, this, () => UnitType.Unspecified, null, expressionResultDefinitionProvider, "Expression", null);
            this.CameraProjection = new UnitExpressionEditor(this.view.Definition(), false, false, this, () => UnitType.Unspecified, null, expressionResultDefinitionProvider, "Expression", null);
            this.CameraPosX = new UnitExpressionEditor(this.view.Definition(), false, false, this, () => UnitType.Length, null, expressionResultDefinitionProvider, "Expression", null);
            this.CameraPosY = new UnitExpressionEditor(this.view.Definition(), false, false, this, () => UnitType.Length, null, expressionResultDefinitionProvider, "Expression", null);
            this.CameraPosZ = new UnitExpressionEditor(this.view.Definition(), false, false, this, () => UnitType.Length, null, expressionResultDefinitionProvider, "Expression", null);
            this.CameraDirX = new UnitExpressionEditor(this.view.Definition(), false, false, this, () => UnitType.Unspecified, null, expressionResultDefinitionProvider, "Expression", null);
            this.CameraDirY = new UnitExpressionEditor(this.view.Definition(), false, false, this, () => UnitType.Unspecified, null, expressionResultDefinitionProvider, "Expression", null);
            this.CameraDirZ = new UnitExpressionEditor(this.view.Definition(), false, false, this, () => UnitType.Unspecified, null, expressionResultDefinitionProvider, "Expression", null);
            this.CameraZoom = new UnitExpressionEditor(this.view.Definition(), false, false, this, () => UnitType.Unspecified, null, expressionResultDefinitionProvider, "Expression", null);
            this.NamedViewIndex = new UnitExpressionEditor(this.view.Definition(), false, false, this, () => UnitType.Unspecified, null, expressionResultDefinitionProvider, "Expression", null);
            this.NextNamedViewIndex = new UnitExpressionEditor(this.view.Definition(), false, false, this, () => UnitType.Unspecified, null, expressionResultDefinitionProvider, "Expression", null);
            this.NamedViewBlend = new UnitExpressionEditor(this.view.Definition(), false, false, this, () => UnitType.Unspecified, null, expressionResultDefinitionProvider, "Expression", null);
            this.ObjectReference = new UnitExpressionEditor(this.view.Definition(), false, false, this, () => UnitType.Unspecified, null, expressionResultDefinitionProvider, "Expression", null);
            this.FollowMode = new UnitExpressionEditor(this.view.Definition(), false, false, this, () => UnitType.Unspecified, null, expressionResultDefinitionProvider, "Expression", null);
        }

		/// <summary>
		/// Returns the flag last stored by SetSuspended; the flag starts false and nothing else in
		/// this class changes it.
		/// </summary>
		public bool GetSuspended()
		{
			return this.suspended;
		}

		public void SetSuspended(bool value)
		{
			this.suspended = value;
		}

        /// <summary>
        /// Returns the editor's value as a number, or null when the editor has no expression or the
        /// result is not a number. Because it reports through a ThrowingReporter, an evaluation
        /// problem surfaces as an exception instead of a null, so callers must be ready to catch
        /// it.
        /// </summary>
        private double? EvaluateNumber(UnitExpressionEditor editor, ObjectRunSpace runSpace)
        {
            if (editor.ExpressionObject != null)
            {
                ExpressionValue value = editor.ExpressionObject.GetExpressionValue(runSpace, runSpace, null, UnitType.Unspecified, 0, null, false, new ThrowingReporter());
                if (value.ResultType == Dorvetec.ExpressionResultType.Number)
                {
                    return new double?(value.GetNumber());
                }
            }
            // Reached both for an editor with no expression and for a non-numeric result, so
            // callers treat the two cases the same and fall back to the current value.
            return default(double?);
        }

		/// <summary>
		/// Starts from current and overrides fields only when Camera Mode evaluates to exactly 1.
		/// Any other mode value, a missing mode expression or a non-numeric mode leaves result
		/// equal to current. Callers get the new state through result.
		/// </summary>
		public bool ApplyCameraState(CameraState current, out CameraState result, ObjectRunSpace runSpace)
		{
			// Assigned first so that result is set on every path, including the early exits and
			// the caught exception.
			result = current;
			try
			{
                if (this.CameraMode.ExpressionObject != null)
				{
                    // A null from EvaluateNumber compares unequal to 1.0, so an empty or
                    // non-numeric mode skips the whole block. A mode of 2 or 3 skips it too.
                    if (this.EvaluateNumber(this.CameraMode, runSpace) == 1.0)
					{
						Vector3 v;
						v = default(Vector3);
						Vector3 v2;
						v2 = default(Vector3);
                        // Each axis falls back on its own. For example, if Camera Position X
                        // evaluates to 5 and Y has no expression, with current position (1, 2, 3),
                        // the new position is (5, 2, z), where z is the Z expression's value or 3.
                        double? num = this.EvaluateNumber(this.CameraPosX, runSpace);
						v.x = ((num != null) ? num.GetValueOrDefault() : current.Position.x);
						num = this.EvaluateNumber(this.CameraPosY, runSpace);
						v.y = ((num != null) ? num.GetValueOrDefault() : current.Position.y);
						num = this.EvaluateNumber(this.CameraPosZ, runSpace);
						v.z = ((num != null) ? num.GetValueOrDefault() : current.Position.z);
						num = this.EvaluateNumber(this.CameraDirX, runSpace);
						v2.x = ((num != null) ? num.GetValueOrDefault() : current.Direction.x);
						num = this.EvaluateNumber(this.CameraDirY, runSpace);
						v2.y = ((num != null) ? num.GetValueOrDefault() : current.Direction.y);
						num = this.EvaluateNumber(this.CameraDirZ, runSpace);
						v2.z = ((num != null) ? num.GetValueOrDefault() : current.Direction.z);
						// Position and direction are stored only after all six axes are evaluated.
						// If one of them throws, neither vector is written.
						result.Position = v;
						result.Direction = v2;
                        // Projection is read only after position and direction are stored, so a
                        // failure here keeps the new vectors but leaves orientation and zoom as
                        // they were in current.
                        double? num2 = this.EvaluateNumber(this.CameraProjection, runSpace);
						if (num2 != null)
						{
                            // Only the exact values 1 and 0 are recognised. A value such as 0.5 or
                            // 2 leaves orientation and zoom unchanged.
                            if (num2.GetValueOrDefault() == 1.0)
							{
								result.Orientation = DisplayOrientation.Top;
								// Zoom is evaluated only for the top-down projection. In
								// perspective, zoom keeps the value it had in current, whatever
								// the Camera Zoom expression says.
								num = this.EvaluateNumber(this.CameraZoom, runSpace);
								result.Zoom = ((num != null) ? num.GetValueOrDefault() : current.Zoom);
							}
                            else if (num2.GetValueOrDefault() == 0.0)
							{
								result.Orientation = DisplayOrientation.Perspective;
							}
						}
					}
				}
			}
			catch (ReportFailedException)
			{
			}
			// Reached both after normal completion and after a swallowed ReportFailedException, so
			// the return value does not tell the caller which of the two happened.
			return false;
		}

		public string GetGridObjectClassName()
		{
			// This literal equals XmlElementName but is kept separately, so changing one does not
			// change the other.
			return "CameraControl";
		}

		public string GetGridObjectDescription()
		{
			return "Controls camera position at runtime";
		}

		public string GetGridObjectInstanceName()
		{
			return "Camera Control";
		}

		/// <summary>
		/// Finds or adds four categories and places the editors in them. General holds only Camera
		/// Mode. Position and Direction holds projection, the six axes and zoom. Named View holds
		/// three editors and Follow Object holds two. The description strings give the numeric
		/// codes a user must type, for example 1 for top-down projection.
		/// </summary>
		public TreeItemList GetGridPropertyItemList(TreeItemList items, Bindings.ObjectDefinition definition)
		{
			TreeItem id = items.FindOrAdd(ResourceStrings.CategoryName_General);
			TreeItem id2 = items.FindOrAdd(ResourceStrings.CategoryName_PositionAndDirection);
			TreeItem id3 = items.FindOrAdd(ResourceStrings.CategoryName_NamedView);
			TreeItem id4 = items.FindOrAdd(ResourceStrings.CategoryName_FollowObject);
			// The mode codes listed here are 0 to 3, but ApplyCameraState acts only on 1.
			this.CameraMode.AddPropertyItems(items, id, "Camera Mode", "The mode of camera control. 0 = Off, 1 = Specify Position and Direction, 2 = Named View, 3 = Follow an Object", ResourceStrings.Units(), ResourceStrings.UnitsDescription(), null);
			this.CameraProjection.AddPropertyItems(items, id2, "Camera Projection", "The camera projection type. 0 = Perspective, 1 = Top Down", ResourceStrings.Units(), ResourceStrings.UnitsDescription(), null);
			this.CameraPosX.AddPropertyItems(items, id2, "Camera Position X", "The X value of the camera position", ResourceStrings.Units(), ResourceStrings.UnitsDescription(), null);
			this.CameraPosY.AddPropertyItems(items, id2, "Camera Position Y", "The Y value of the camera position", ResourceStrings.Units(), ResourceStrings.UnitsDescription(), null);
			this.CameraPosZ.AddPropertyItems(items, id2, "Camera Position Z", "The Z value of the camera position", ResourceStrings.Units(), ResourceStrings.UnitsDescription(), null);
			this.CameraDirX.AddPropertyItems(items, id2, "Camera Direction X", "The X value of the camera direction", ResourceStrings.Units(), ResourceStrings.UnitsDescription(), null);
			this.CameraDirY.AddPropertyItems(items, id2, "Camera Direction Y", "The Y value of the camera direction", ResourceStrings.Units(), ResourceStrings.UnitsDescription(), null);
			this.CameraDirZ.AddPropertyItems(items, id2, "Camera Direction Z", "The Z value of the camera direction", ResourceStrings.Units(), ResourceStrings.UnitsDescription(), null);
			this.CameraZoom.AddPropertyItems(items, id2, "Camera Zoom", "The camera zoom value. Only applicable if the Camera Project is set to Top Down (value 1)", ResourceStrings.Units(), ResourceStrings.UnitsDescription(), null);
			this.NamedViewIndex.AddPropertyItems(items, id3, "Named View Index", "The index of the named view to use as the current camera position.", ResourceStrings.Units(), ResourceStrings.UnitsDescription(), null);
			this.NextNamedViewIndex.AddPropertyItems(items, id3, "Next Named View Index", "The index of the named view to use as the next camera position.", ResourceStrings.Units(), ResourceStrings.UnitsDescription(), null);
			this.NamedViewBlend.AddPropertyItems(items, id3, "Named View Blend", "The amount to blend between the Named View and Next Named View, from 0 (use Named View), to 1 (use Next Named View).", ResourceStrings.Units(), ResourceStrings.UnitsDescription(), null);
			this.ObjectReference.AddPropertyItems(items, id4, "Object Reference", "A reference to the object to follow.", ResourceStrings.Units(), ResourceStrings.UnitsDescription(), null);
			this.FollowMode.AddPropertyItems(items, id4, "Object Follow Mode", "Indicates how to follow the object. 0 = Keep object centered, 1 = Watch from a distance, 2 = Follow behind, 3 = Lead in front", ResourceStrings.Units(), ResourceStrings.UnitsDescription(), null);
			return items;
		}

        /// <summary>
        /// Builds a new array on each call, in field declaration order. Refresh and
        /// ForEachReference use it, so an editor left out of this list is never refreshed or
        /// notified of parent changes.
        /// </summary>
        private UnitExpressionEditor[] GetEditors()
        {
            return new UnitExpressionEditor[]
            {
                this.CameraMode,
                this.CameraProjection,
                this.CameraPosX,
                this.CameraPosY,
                this.CameraPosZ,
                this.CameraDirX,
                this.CameraDirY,
                this.CameraDirZ,
                this.CameraZoom,
                this.NamedViewIndex,
                this.NextNamedViewIndex,
                this.NamedViewBlend,
                this.ObjectReference,
                this.FollowMode
            };
        }

		/// <summary>
		/// Sets each chosen editor's ExpressionText to its current value, so its setter runs again
		/// with unchanged text. A Partial refresh includes every editor. Any other reason includes
		/// only editors whose ExpressionDisplay is not null.
		/// </summary>
		public void Refresh(RefreshReason reason)
		{
			UnitExpressionEditor[] array = this.GetEditors();
			for (int i = 0; i < array.Length; i++)
			{
				UnitExpressionEditor editor = array[i];
				if (reason == RefreshReason.Partial || editor.ExpressionDisplay != null)
				{
					editor.ExpressionText = editor.ExpressionText;
				}
			}
		}

		/// <summary>
		/// Skips editors with no parsed expression. For each other editor, it wraps the expression
		/// in a listener from ReferenceUpdateFactory and passes that listener to action. The
		/// listener's callback sets the editor's text back to itself, so a reported change makes
		/// the editor process its unchanged text again.
		/// </summary>
		private void ForEachReference(Action<IParentChangeListener> action)
		{
			UnitExpressionEditor[] array = this.GetEditors();
			for (int i = 0; i < array.Length; i++)
			{
				// Declared inside the loop body, so each callback captures its own editor and not
				// the last one in the array.
				UnitExpressionEditor editor = array[i];
				if (editor.ExpressionObject != null)
				{
					action(ReferenceUpdateFactory.Create(editor.ExpressionObject, delegate(ChangeScope _)
					{
						editor.ExpressionText = editor.ExpressionText;
					}, null));
				}
			}
		}

		/// <summary>
		/// This and each Update method below pass their arguments unchanged to one listener per
		/// editor that has an expression. Editors with no expression receive no notification.
		/// </summary>
		public void UpdateForParentObjectPropertyChange(PropertyDefinition property, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectPropertyChange(property, scope);
			});
		}

		public void UpdateForParentObjectStateChange(StateVariableDefinition state, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectStateChange(state, scope);
			});
		}

		public void UpdateForParentObjectEventChange(EventDefinition eventDefinition, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectEventChange(eventDefinition, scope);
			});
		}

		public void UpdateForParentObjectMemberElementChange(LogExpressions.ModelElement memberElement, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectMemberElementChange(memberElement, scope);
			});
		}

		/// <summary>
		/// Passes list changes on through ForEachReference, like the other Update methods.
		/// </summary>
		public void UpdateForParentObjectListChange(ObjectList list, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectListChange(list, scope);
			});
		}

		public void UpdateForParentObjectListTupleChange(ObjectList list, TableRow tuple, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectListTupleChange(list, tuple, scope);
			});
		}

		public void UpdateForParentObjectTableChange(BoundTable table, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectTableChange(table, scope);
			});
		}

		public void UpdateForParentObjectTableColumnChange(BoundTable table, PropertyDefinition column, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectTableColumnChange(table, column, scope);
			});
		}

		/// <summary>
		/// Passes table, key, key definition and scope through unchanged to each editor's listener.
		/// </summary>
		public void UpdateForParentObjectTableKeyChange(BoundTable table, TableRow key, PropertyInstance keyDefinition, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectTableKeyChange(table, key, keyDefinition, scope);
			});
		}

		public void UpdateForParentObjectWorkScheduleChange(CalendarDefinition workSchedule, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectWorkScheduleChange(workSchedule, scope);
			});
		}

		public void UpdateForParentObjectDayPatternChange(DayPattern2 dayPattern, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectDayPatternChange(dayPattern, scope);
			});
		}

		public void UpdateForParentObjectChangeoverMatrixChange(ChangeoverMatrix changeoverMatrix, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectChangeoverMatrixChange(changeoverMatrix, scope);
			});
		}

		public void UpdateForParentObjectLookupTableChange(LookupTable lookupTable, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectLookupTableChange(lookupTable, scope);
			});
		}

		public void UpdateForParentObjectRateTableChange(RateTable rateTable, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectRateTableChange(rateTable, scope);
			});
		}

		public void UpdateForParentObjectNeuralNetworkModelChange(NeuralNetworkModel neuralNetworkModel, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectNeuralNetworkModelChange(neuralNetworkModel, scope);
			});
		}

		public void UpdateForParentObjectTokenDefinitionChange(Definitions.TokenDefinition tokenDefinition, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectTokenDefinitionChange(tokenDefinition, scope);
			});
		}

		public void UpdateForParentObjectLibraryDefinitionChange(Storage.ObjectDefinition libraryDefinition, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectLibraryDefinitionChange(libraryDefinition, scope);
			});
		}

		public void UpdateForParentObjectTransferPointChange(ExternalNodeElement transferPoint, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectTransferPointChange(transferPoint, scope);
			});
		}

		public void UpdateForParentObjectExpressionFunctionChange(ExpressionFunction expressionFunction, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectExpressionFunctionChange(expressionFunction, scope);
			});
		}

		public void UpdateForParentObjectInputParameterChange(InputParameter inputParameter, ChangeScope scope)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentObjectInputParameterChange(inputParameter, scope);
			});
		}

		/// <summary>
		/// Carries only the function name and no ChangeScope, but still reaches each editor that
		/// has an expression.
		/// </summary>
		public void UpdateForParentElementFunctionHasDuplicateName(string functionName)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.UpdateForParentElementFunctionHasDuplicateName(functionName);
			});
		}

		/// <summary>
		/// Collects references only from editors that have a parsed expression. An editor with
		/// empty text adds nothing to collector.
		/// </summary>
		public void CollectReferencedObjects(IReferenceCollector collector)
		{
			this.ForEachReference(delegate(IParentChangeListener listener)
			{
				listener.CollectReferencedObjects(collector);
			});
		}

		/// <summary>
		/// Writes one CameraControl element holding one child per editor, in field order. The child
		/// names and unit types must match those in ReadXml or the saved values will not be read
		/// back.
		/// </summary>
		public void WriteXml(XmlWriter writer, ItemsDocumentWriter documentWriter)
		{
			writer.WriteStartElement(XmlElementName);
			this.CameraMode.WriteXml(writer, "CameraMode", UnitType.Unspecified);
			this.CameraProjection.WriteXml(writer, "CameraProjection", UnitType.Unspecified);
			this.CameraPosX.WriteXml(writer, "CameraPosX", UnitType.Length);
			this.CameraPosY.WriteXml(writer, "CameraPosY", UnitType.Length);
			this.CameraPosZ.WriteXml(writer, "CameraPosZ", UnitType.Length);
			this.CameraDirX.WriteXml(writer, "CameraDirX", UnitType.Unspecified);
			this.CameraDirY.WriteXml(writer, "CameraDirY", UnitType.Unspecified);
			this.CameraDirZ.WriteXml(writer, "CameraDirZ", UnitType.Unspecified);
			this.CameraZoom.WriteXml(writer, "CameraZoom", UnitType.Unspecified);
			this.NamedViewIndex.WriteXml(writer, "NamedViewIndex", UnitType.Unspecified);
			this.NextNamedViewIndex.WriteXml(writer, "NextNamedViewIndex", UnitType.Unspecified);
			this.NamedViewBlend.WriteXml(writer, "NamedViewBlend", UnitType.Unspecified);
			this.ObjectReference.WriteXml(writer, "ObjectReference", UnitType.Unspecified);
			this.FollowMode.WriteXml(writer, "FollowMode", UnitType.Unspecified);
			writer.WriteEndElement();
		}

		private bool ReadXml(XmlReader reader, XmlReadContext context)
		{
			// The delegate ignores its own parameter and reads from the outer reader. The chain of
			// || stops at the first editor whose ReadXml returns true, so at most one editor reads
			// each child. The delegate returns false when no name matches.
			return XmlFormatter.ReadSimpleElement(reader, XmlElementName, null, delegate(XmlReader _)
			{
				return this.CameraMode.ReadXml(reader, "CameraMode", UnitType.Unspecified)
					|| this.CameraProjection.ReadXml(reader, "CameraProjection", UnitType.Unspecified)
					|| this.CameraPosX.ReadXml(reader, "CameraPosX", UnitType.Length)
					|| this.CameraPosY.ReadXml(reader, "CameraPosY", UnitType.Length)
					|| this.CameraPosZ.ReadXml(reader, "CameraPosZ", UnitType.Length)
					|| this.CameraDirX.ReadXml(reader, "CameraDirX", UnitType.Unspecified)
					|| this.CameraDirY.ReadXml(reader, "CameraDirY", UnitType.Unspecified)
					|| this.CameraDirZ.ReadXml(reader, "CameraDirZ", UnitType.Unspecified)
					|| this.CameraZoom.ReadXml(reader, "CameraZoom", UnitType.Unspecified)
					|| this.NamedViewIndex.ReadXml(reader, "NamedViewIndex", UnitType.Unspecified)
					|| this.NextNamedViewIndex.ReadXml(reader, "NextNamedViewIndex", UnitType.Unspecified)
					|| this.NamedViewBlend.ReadXml(reader, "NamedViewBlend", UnitType.Unspecified)
					|| this.ObjectReference.ReadXml(reader, "ObjectReference", UnitType.Unspecified)
					|| this.FollowMode.ReadXml(reader, "FollowMode", UnitType.Unspecified);
			});
		}

		/// <summary>
		/// Returns null unless the reader is positioned on a CameraControl element. Otherwise it
		/// builds a new control for the given view and fills it from the reader. The result of
		/// ReadXml is ignored, so a control is returned even if some children were not read.
		/// </summary>
		private CameraControlElement ReadCameraControl(XmlReader reader, XmlReadContext context, NetworkModelView view)
		{
			if (reader.Name == XmlElementName)
			{
				CameraControlElement control = new CameraControlElement(view);
				control.ReadXml(reader, context);
				return control;
			}
			return null;
		}

		/// <summary>
		/// Supplies the definition and application context for the editors; it is not read after
		/// the constructor.
		/// </summary>
		private readonly NetworkModelView view;

		private bool suspended;

		/// <summary>
		/// Each of these fourteen editors is created once in the constructor and never replaced.
		/// Callers change the expression text, not the field.
		/// </summary>
		public readonly UnitExpressionEditor CameraMode;

		public readonly UnitExpressionEditor CameraProjection;

		public readonly UnitExpressionEditor CameraPosX;

		public readonly UnitExpressionEditor CameraPosY;

		public readonly UnitExpressionEditor CameraPosZ;

		public readonly UnitExpressionEditor CameraDirX;

		public readonly UnitExpressionEditor CameraDirY;

		public readonly UnitExpressionEditor CameraDirZ;

		public readonly UnitExpressionEditor CameraZoom;

		public readonly UnitExpressionEditor NamedViewIndex;

		public readonly UnitExpressionEditor NextNamedViewIndex;

		public readonly UnitExpressionEditor NamedViewBlend;

		public readonly UnitExpressionEditor ObjectReference;

		public readonly UnitExpressionEditor FollowMode;

		/// <summary>
		/// Used as the element name in WriteXml, ReadXml and ReadCameraControl, so the three stay
		/// in step.
		/// </summary>
		private const string XmlElementName = "CameraControl";
	}
}
