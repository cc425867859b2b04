/*
 * Keeps an export table's columns in step with a list of log expressions. The constructor
 * subscribes three handlers to one event source. On insert, the item becomes a column in the
 * cached column array and in every named binding, and any column settings carried on the event are
 * applied again. On remove, that column is refreshed. On change, the column is dropped and the
 * item's current settings are stored on the event args. GetNativeObject reads a cell by looking up
 * a column index in the same column array.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ComponentModel;

using Localization;
using ModelElements;
using PropertyGrid;
using PropertyGrid2;
using Properties2;
using Descriptors;
using ReplicationRunner;
using GalteZa.Extensions;

namespace Storage
{
	/// <summary>
	/// Export binding over a list of log expressions.
	/// </summary>
    class ElementListBinding<T> : ExportLogBase where T : LogExpressionBase
	{
		/// <summary>
		/// Constructor.
		/// </summary>
		public ElementListBinding(string sInstanceName, ObjectDefinition baseContext, Func<ResourceLogManager, object> NativeFunction,
                    LogExpressionCollectionBase<T> InsertedEvt, LogExpressionEventSource<T> RemovedEvt,
                    Func<ReportModel, object> OwnerNativeFunction) : 
                    base(sInstanceName, baseContext, NativeFunction, InsertedEvt, OwnerNativeFunction)
		{
			// register custom event handlers			
			RemovedEvt.AddInsertedHandler(new EventHandler<LogExpressionEventSource<T>.ItemEventArgs>(this.RemovedEvt_OnProcessEvent));
			// Handlers are paired by the event they subscribe to, not by their names: the removed
			// event runs the refresh handler, and the changed event runs the handler that takes
			// the column out.
			RemovedEvt.AddRemovedHandler(new EventHandler<LogExpressionEventSource<T>.ItemEventArgs>(this.RemovedEvt_OnPreProcessEvent));
            RemovedEvt.AddChangedHandler(new EventHandler<LogExpressionEventSource<T>.ItemEventArgs>(this.RemovedEvt_OnPostProcessEvent));
		}

		private void RemovedEvt_OnProcessEvent(object sender, LogExpressionEventSource<T>.ItemEventArgs e)
		{
		  // return if not inserted
		  if (!e.GetIndex().HasValue)
			return;

          // The column cache is patched only when it already exists; a null cache is left alone.
          if (cachedColumns != null)
          {
			List<object> list = new List<object>(this.EnsureColumns());
			// List items come after the first columnCount columns. With columnCount 3, an item
			// inserted at list index 2 lands at column position 5, and the bindings below get the
			// same position.
			list.Insert(columnCount + e.GetIndex().Value, e.GetItem());
			cachedColumns = list.ToArray();
		  }

		  foreach (NamedDataBinding groupScript in bindings) 
			  groupScript.InsertColumn((ITableBindingManager)this,
                              e.GetItem(), 
                              columnCount + e.GetIndex().Value);

          // restore the bindings saved when the item was removed
          ExportBindingMap removeEventArgs = e.GetFirstValue() as ExportBindingMap;
          // Settings saved by the change handler travel on the event args. Each one is applied
          // again only if a binding still exists for its connector.
          if (removeEventArgs != null && removeEventArgs.GetBindings() != null)
          {
              foreach (var kvp in removeEventArgs.GetBindings())
              {
                  NamedDataBinding bind = GetBindingInfoFor(kvp.Key);
                  if (bind != null)
                      bind.SetColumnBinding(e.GetItem(), kvp.Value);
              }
          }
		}

        private void RemovedEvt_OnPreProcessEvent(object sender, LogExpressionEventSource<T>.ItemEventArgs e)
        {
            // Each binding re-reads the item's column in place; neither the cache nor the column
            // order changes here.
            foreach (var g in bindings) g.RefreshColumn((ITableBindingManager)this, e.GetItem());
        }

        private void RemovedEvt_OnPostProcessEvent(object sender, LogExpressionEventSource<T>.ItemEventArgs e)
        {
            if (cachedColumns != null)
            {
                List<object> list = new List<object>(this.EnsureColumns());
                list.Remove(e.GetItem());
                cachedColumns = list.ToArray();
            }

            // Save the column bindings of the item so they can be restored later.
            var bulkExpressions = 
                    this.ExportBindings.Where(a => a.Connector != null).
                    Select(a => new { Exporter = a.Connector, Settings = a.GetColumnBinding(e.GetItem()) } ).
                    Where(a => a.Settings != null).
                    ToDictionary(a => a.Exporter, a => a.Settings );
            // Only bindings that have a connector and a non-null setting for this item are kept.
            // ToDictionary throws if two bindings share a connector. The map is stored on the
            // event args so the insert handler can restore it through GetFirstValue.
            var obj = new ExportBindingMap();
            obj.SetBindings(bulkExpressions);
            e.SetFirstValue(obj);

            // Columns are removed from the bindings only after their settings have been captured
            // above.
            foreach (NamedDataBinding groupScript in bindings)
                groupScript.RemoveColumn((ITableBindingManager)this, e.GetItem());
        }

        /// <summary>
        /// Column bindings saved while an item is removed
        /// </summary>
        private class ExportBindingMap
        {
            private Dictionary<ImporterItem, ColumnAddInSettings> map;

            public Dictionary<ImporterItem, ColumnAddInSettings> GetBindings() { return map; }
            public void SetBindings(Dictionary<ImporterItem, ColumnAddInSettings> value) { map = value; }
        }

		/// <summary>
        /// Returns the native value of the column at the given index
		/// </summary>
		/// <param name="propIndex"></param>
		/// <param name="baseObject"></param>
		/// <param name="referenceIndex"></param>
		/// <param name="exportReason"></param>
		public override object GetNativeObject(int propIndex, object baseObject, int referenceIndex, TableExportReason exportReason)
		{
			// Any index outside the column array, including a negative one, returns null instead
			// of throwing.
			if(propIndex < 0 || propIndex >= this.EnsureColumns().Length )
				return null;

			object nativeData = this.EnsureColumns()[propIndex];

			// A descriptor column reads a plain property value from the row object.
			if (nativeData is PropertyDescriptor)			
				return ((PropertyDescriptor)nativeData).GetValue(baseObject);
			
			T sourceFunction = nativeData as T;
			if (sourceFunction != null)
			{
                // An expression column needs a row that can evaluate it; any other row type gives
                // null.
                var state = baseObject as IExpressionEvaluator<T>;
                if (state == null) return null;
                return state.GetExpressionValue(sourceFunction, this.Parent.Coordinator);
			}
		    return null;
		}

    }

}
