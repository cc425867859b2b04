using System;
using System.Collections.Generic;
using System.Linq;
using App.Geometry;
using App.Tools;
using Behaviors;
using ComponentExtensions;
using Expressions;
using Nodes;
using Schedules;
using DorvetecTypes;
using Storage;
using Textures;

namespace Decorations
{
  /// <summary>
  /// Top-level class for managing graphics.
  /// </summary>
  internal sealed class DisplayHost : IDisposable
  {
    /// <summary>
    /// Replaced whenever the drawn type, link or group changes; every public member except Dispose
    /// dereferences it without a null check.
    /// </summary>
    private DisplayInstance _displayObject;
    private readonly Func<IExportContext2, DataSourceInfo> getDrawing;
    private readonly ObjectRunSpace originalKey;
    private readonly bool isPStat;
    private IExportContext2 _key;
    private DisplayGroup ryGroup;
    private LinkElement2 staticModel;
    private LocationData[] bounds;
    private DisplayGroup topLevelDisplay;
    private bool _isStatic;

    internal LocationData[] GetPathVertices() { return bounds; }
    /// <param name="key">The item being drawn.</param>
    /// <param name="initialGroup">The group where the key is drawn.</param>
    /// <param name="bounds">Path vertices for flow line displays.</param>
    /// <param name="getDrawing">A function to look up the drawing information for the key.</param>
    /// <param name="isPStat">True if the item is a PStat.</param>
    public DisplayHost(IExportContext2 key, IDisplayNode display2d, ChangeTracker display, ObjectRunSpace originalKey, DisplayGroup initialGroup, LocationData[] bounds, Func<IExportContext2, DataSourceInfo> getDrawing, bool isPStat)
    {
      this.originalKey = originalKey;
      this.getDrawing = getDrawing;
      this._key = key;
      this.ryGroup = initialGroup;
      this.bounds = bounds;
      this.isPStat = isPStat;
      CreateGraphics(display2d, display, this.ryGroup);
    }
    /// <summary>Updates the graphics, recreating them if the drawn type has changed.</summary>
    public void UpdateDisplay(IDisplayNode display2d, ChangeTracker display,
      Vector3 scale, LocationData[] bounds, DisplayGroup ryGroup, ObjectRunSpace originalKey, ContextStack facilities)
    {
      #region If the graphic type changes, destroy/recreate the graphic.

      // Must be read before the field is overwritten so the old and new bounds can be compared
      // below.
      bool hadBounds = this.bounds != null;
      this.bounds = bounds;

      bool modelChanged = false;

      // The link is only tracked while bounds exist before or after the update, because only flow
      // lines draw along it.
      if (hadBounds || this.bounds != null)
      {
        // If we were using a staticModel, lose it.
        LinkElement2 oldModel = staticModel;
        staticModel = null;

        // If the current model in use is a staticModel thing, update it.
        TravelingEntity xm = this.originalKey as TravelingEntity;
        if (xm != null)
        {
          // A pending link takes precedence over the tail link, matching the order used when the
          // flow line picks its points.
          staticModel = xm.GetPendingLink() ?? xm.GetTailLink();
        }

        // If the model has changed, we need to recreate.
        modelChanged = (staticModel != oldModel);
      }

      // If we're currently drawing a bounds obj (or we're drawing an entity with a sublocation path but no emitter),
      // we need to recreate it.
      bool recreateNeeded = true;
      // Recreation is skipped only when the group is unchanged or unset, the drawn definition is
      // still the same object, and bounds were not just added; losing bounds also forces
      // recreation.
      if (this.ryGroup == null || this.ryGroup == ryGroup)
      {
        if (ReferenceEquals(_key, this.originalKey.ElementDefinition))
        {
          if (hadBounds || bounds == null)
          {
            if (hadBounds)
            {
              recreateNeeded = bounds == null;
            }
            else
            {
              recreateNeeded = false;
            }
          }
        }
      }

      // Recreate the object if need be.
      if (recreateNeeded || modelChanged)
      {
        // Remember it so we can remove it later.
        DisplayGroup oldGroup = this.ryGroup;

        // Save off the group we last used.
        this.ryGroup = ryGroup;
        // The key is re-read here so CreateGraphics looks up the drawing for the current
        // definition, not the stale one.
        this._key = this.originalKey.ElementDefinition as IExportContext2;

        // And call the recreation function.
        CreateGraphics(display2d, display, oldGroup);
      }

      // If we don't already have a group, but we have a new ryGroup,
      // then save it off so we don't mess with stuff again later unless ryGroup
      // changes after this point.
      else if (this.ryGroup == null && ryGroup != null)
      {
        // The group is adopted without recreating the display, so the existing top-level displays
        // must be added to it by hand.
        this.ryGroup = ryGroup;
        foreach (IVisualTransform sel in _displayObject.TopLevelDisplays)
          this.ryGroup.AddChild(sel);
      }

      #endregion

      // Runs on every call, after any recreation, so a freshly built display is updated in the
      // same pass.
      _displayObject.UpdateGraphics(UpdateReason.Deferred, display2d, display, scale, ryGroup, originalKey, facilities);
    }
    /// <summary>
    /// Builds the display from the current key and bounds. oldGroup is where the previous display
    /// is removed from, which can differ from the group the new one joins.
    /// </summary>
    private void CreateGraphics(IDisplayNode display2d, ChangeTracker display, DisplayGroup oldGroup)
    {
      // Reset first because only the segmented branch sets it again.
      _isStatic = false;
      if (_displayObject != null)
        _displayObject.DestroyGraphics(oldGroup);

      // Get the drawing object, but note that it can be null.
      var drawing = getDrawing(_key);

      // If we're drawing a bounds object, use it instead.
      if (bounds != null)
        _displayObject = new FlowLineDisplay(this, display2d, display, originalKey);

      else if (drawing != null)
      {
        // Bounds win over any drawing; otherwise the drawing decides between a connector and a
        // segmented display, and no drawing falls back to a plain symbol.
        if (drawing.IsNodeView())
          _displayObject = new ConnectorDisplay(drawing, display2d, display, originalKey);
        else
        {
          _displayObject = new SegmentedLinkDisplay(drawing, display2d, display, originalKey, isPStat);
          _isStatic = drawing.UsesAnimationBinding();
        }
      }
      else
        _displayObject = new StaticSymbolDisplay(display2d, display, originalKey);

      // Only a DisplayGroup counts as the primary display; otherwise this stays null and
      // GetPrimaryDisplay returns null.
      topLevelDisplay = _displayObject.TopLevelDisplays.FirstOrDefault() as DisplayGroup;
      topLevelDisplay?.SetToggleState(true);

      if (ryGroup != null)
        foreach (IVisualTransform sel in _displayObject.TopLevelDisplays)
          ryGroup.AddChild(sel);
    }
    public IVisualTransform FindDisplayForAgent(PopulationAgent agent)
    {
      // Searches every nested display depth-first and returns the first one that has a display for
      // the agent, or null if none does.
      foreach (IAgentDisplayProvider dxent in CollectionHelper.Flatten<DisplayInstance>(_displayObject.ChildDisplays, child => child.ChildDisplays).OfType<IAgentDisplayProvider>())
      {
        var dent = dxent.DisplayForAgent(agent);
        if (dent != null)
          return dent;
      }
      return null;
    }
    public void ReleaseGraphics()
    {
      _displayObject.DestroyGraphics(ryGroup);
    }
    /// <summary>Top-level display object(s).</summary>
    public IEnumerable<IVisualTransform> GetTopLevelDisplays() => _displayObject.TopLevelDisplays;
    /// <summary>Top-level display group.</summary>
    public DisplayGroup GetPrimaryDisplay() => topLevelDisplay;
    public bool IsStatic() => _isStatic;
    public bool IsSegmentedReady()
    {
      // True only for a segmented display whose label check passes; every other kind returns
      // false.
      if (_displayObject is SegmentedLinkDisplay && ((SegmentedLinkDisplay)_displayObject).GetLabel())
        return true;
      return false;
    }
    public void Dispose()
    {
      if (_displayObject != null)
      {
        (_displayObject as IDisposable)?.Dispose();
        // Later calls to Update, Release or the display getters would throw after this.
        _displayObject = null;
      }
    }
  }
}
