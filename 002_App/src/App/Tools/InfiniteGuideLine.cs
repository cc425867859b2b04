/*
 * Wraps one straight two-point line display, from x = -1000 to x = 1000, in a ChangeTracker. The
 * line is decorated by the given path decorator, which is also returned as the default
 * property-grid selection.
 */
using App.Geometry;
using Constraints;
using DorvetecTypes;
using System.Collections.Generic;

namespace App.Tools {
    internal class InfiniteGuideLine : ChangeTracker {
		const int c_infiniteLength = 1000;
		PathDecorator m_parentDecorator;
		Textures.LinkLineDisplay spline;
		public InfiniteGuideLine(PathDecorator i_parent, ServiceContainer i_sp) : base(null, i_sp) {
            m_parentDecorator = i_parent;
			spline = Add (new Textures.LinkLineDisplay(
				new List<Vector3> () { 
					new Vector3(-c_infiniteLength, 0, 0), 
					new Vector3(c_infiniteLength, 0, 0) 
					}, 
				this
                ));
			spline.Decorator = m_parentDecorator;
		}

        protected override PropertyGrid2.IGridObject DefaultSelectedObject {
			get {
				return m_parentDecorator;
            }
        }
    }
}
