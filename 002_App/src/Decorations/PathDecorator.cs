/*
 * Keeps at most one RepeatDisplay built from an App.Tools.PathDecorator and forwards points,
 * width, attach and detach, display lookup and XML to it. SetPath swaps the display when the
 * decorator changes and moves the Changed subscription to the new one. A Changed from the display
 * raises this object's invalidation event, then reports an OnRepeat change for the stored owner to
 * the stored ChangeTracker. With no decorator set, most members do nothing or return null or -1.
 */
using App.Geometry;
using App.Tools;
using Behaviors;
using System;
using System.Collections.Generic;
using System.Xml;

namespace Decorations {

	internal sealed class PathDecorator : IDisposable {

		public PathDecorator () {
			mDecoratorChildInvalidatedEventDelegate = new Action<App.Tools.PathDecorator> (HandleChildInvalidated);
		}

		public App.Tools.PathDecorator GetPath () {
			return mCurrentDecoratorChild == null ? null : mCurrentDecoratorChild.RepeatPart;
		}

		public IEnumerable<SurfacePathDecoration> EnumerateEntries () {
			if (mCurrentDecoratorChild != null)
				foreach (RepeatDisplay.RepeatUsage usage in mCurrentDecoratorChild.Usages)
					foreach (SurfacePathDecoration affected in usage.Links)
						yield return affected;
		}

		public bool SetPath (App.Tools.PathDecorator decorator, IDisplayContainer owner, IEnumerable<DorvetecTypes.Vector3> points, ChangeTracker contextRep, bool forceUniqueInstances, Func<int, Tuple<bool, int>> onRepeatChangeAction) {
			// && binds tighter than ||, so this is true when decorator differs from the current
			// RepeatPart, which includes any non-null decorator while empty. The same decorator,
			// or null while empty, returns false and changes nothing, so new points for an
			// unchanged decorator must go through SetVertices.
			if (mCurrentDecoratorChild == null && decorator != null || mCurrentDecoratorChild?.RepeatPart != decorator) {
				if (mCurrentDecoratorChild != null) {
					mCurrentDecoratorChild.Changed -= mDecoratorChildInvalidatedEventDelegate;
					mCurrentDecoratorChild.Dispose ();
				}
				// Stored before the new display is subscribed, so HandleChildInvalidated can use
				// them; the null branch clears them again.
				mOwner = owner;
				mContextRep = contextRep;
				if (decorator == null) {
					mCurrentDecoratorChild = null;
					mOwner = null;
					mContextRep = null;
                } else {
					mCurrentDecoratorChild = new RepeatDisplay (decorator, forceUniqueInstances);
					mCurrentDecoratorChild.Changed += mDecoratorChildInvalidatedEventDelegate;
					mCurrentDecoratorChild.Vertices = points;
					mCurrentDecoratorChild.OffsetFunction = onRepeatChangeAction;
                }
				return true;
            } else
				return false;
        }

		public void SetVertices (IEnumerable<DorvetecTypes.Vector3> points) {
			if (mCurrentDecoratorChild != null) {
				mCurrentDecoratorChild.Vertices = points;			
			}
		}

		public void SetLineWidth (double width) {
			if (mCurrentDecoratorChild != null) {
				mCurrentDecoratorChild.Scale = width;
			}
		}

		/// <summary>
		/// Lock-free add: combine against a snapshot and publish only if the field still holds it;
		/// otherwise CompareExchange returns the newer delegate and the loop retries from that.
		/// </summary>
		public void AddChangedHandler (EventHandler value) {
			EventHandler currentHandler = mInvalidated, previousHandler;
			do {
				previousHandler = currentHandler;
				EventHandler newHandler = previousHandler + value;
				currentHandler = System.Threading.Interlocked.CompareExchange<EventHandler> (ref mInvalidated, newHandler, previousHandler);
			} while (currentHandler != previousHandler);
		}

		/// <summary>
		/// Same loop as AddChangedHandler; removing a handler that was never added leaves the
		/// delegate as it was.
		/// </summary>
		public void RemoveChangedHandler (EventHandler value) {
			EventHandler currentHandler = mInvalidated, previousHandler;
			do {
				previousHandler = currentHandler;
				EventHandler newHandler = previousHandler - value;
				currentHandler = System.Threading.Interlocked.CompareExchange<EventHandler> (ref mInvalidated, newHandler, previousHandler);
			} while (currentHandler != previousHandler);
		}

		void OnInvalidated () {
			if (mInvalidated != null) {
				mInvalidated (this, EventArgs.Empty);
			}
		}
		
		/// <summary>
		/// mContextRep is used without a check, so SetPath must be given a non-null contextRep
		/// whenever it sets a decorator.
		/// </summary>
		private void HandleChildInvalidated (App.Tools.PathDecorator child) {
			OnInvalidated ();
			mContextRep.NotifyChanged (mOwner, ChangeTracker.ChangeKind.OnRepeat, true);
        }

		/// <summary>
		/// Returns null, not an empty list, when there is no decorator or it has no extrusions.
		/// </summary>
		public IList<Extrusion> GetLayers () {
			return mCurrentDecoratorChild == null || mCurrentDecoratorChild.RepeatPart.GetExtrusions ().Count <= 0 ? null : mCurrentDecoratorChild.RepeatPart.GetExtrusions ();
		}

		public int GetIndex () {
			return mCurrentDecoratorChild == null ? -1 : mCurrentDecoratorChild.LinkVersion;
		}

		/// <summary>
		/// Detach here and Attach in Rebuild act only on the current display; both are no-ops
		/// without one.
		/// </summary>
		public void Invalidate () {
			if (mCurrentDecoratorChild != null) {
				mCurrentDecoratorChild.Detach ();
			}
		}

		public void Rebuild () {
			if (mCurrentDecoratorChild != null) {
				mCurrentDecoratorChild.Attach ();
			}
		}

		#region IDisposable Support
		
		public void Dispose () {
			if (mCurrentDecoratorChild != null) {
				mCurrentDecoratorChild.Dispose ();
				mCurrentDecoratorChild = null;
			}
		}

		#endregion

		/// <summary>
		/// The display is used without a null check, so a decorator must be set first.
		/// </summary>
		internal ResultWrapper ResolveSegment(IList<IDisplayContainer> ancestry, int usageIndex, ResultWrapper toDecorate) {
			return mCurrentDecoratorChild.FindChildDisplay(ancestry, usageIndex, toDecorate);
		}

		#region Serialization

		/// <summary>
		/// The reference is written before the display's own data, and ReadXml depends on that
		/// order.
		/// </summary>
		public void WriteXml (System.Xml.XmlWriter writer, SymbolExportWriter state) {
			if (GetPath () != null) {
				writer.WriteStartElement (PathDecoratorUsage);
				GetPath ().WriteReference (writer, state);
				mCurrentDecoratorChild.WriteXml (writer, state);
				writer.WriteEndElement ();
			}
		}


		public void ReadXml (XmlReader reader, Xml.XmlReadContext spc, IDisplayContainer owner, IEnumerable<DorvetecTypes.Vector3> points, ChangeTracker contextRep, bool forceUniqueInstances, Func<int, Tuple<bool, int>> onRepeatChangeAction) {
			global::Xml.XmlFormatter.ReadSimpleElement (reader, PathDecoratorUsage, null, element => {
				// ReadReference hands the resolved decorator to SetPath, which builds the display
				// from the arguments passed in here.
				if (App.Tools.PathDecorator.ReadReference (reader, spc, actual => SetPath (actual, owner, points, contextRep, forceUniqueInstances, onRepeatChangeAction)))
					return true;
				// RepeatUsages can be read only into an existing display, so it must follow the
				// reference; any other element returns false.
				if (reader.Name == "RepeatUsages" && mCurrentDecoratorChild != null) {
					mCurrentDecoratorChild.ReadXml (reader, spc);
					return true;
				}
				return false;
			});
		}

        #endregion
        
        internal DisplayInstance GetPointAt (IDisplayNode time, ChangeTracker contextRep, VisualAlignment pos, DorvetecTypes.Vector3 surfaceNormal) {
			if (mCurrentDecoratorChild != null) {
				return mCurrentDecoratorChild.CreateDisplay (time, contextRep, pos, surfaceNormal);
			} else
				return null;
		}

		#region Local
		
		// trigger events to consumers when underlying decorator invalidated.
		Action<App.Tools.PathDecorator> mDecoratorChildInvalidatedEventDelegate;

		// last used decorator...
		private RepeatDisplay mCurrentDecoratorChild;

		public const string PathDecoratorUsage = "PathDecoratorUsage";

		private EventHandler mInvalidated;

		private IDisplayContainer mOwner;
		private ChangeTracker mContextRep;
		#endregion
	}
}
