/*
 * Gathers clicked positions for a polyline and builds a queue visual from them when the collection
 * finishes. The first CollectPoint asks the display for a visual at the click. Later clicks move
 * that same visual and commit it, while AdjustLastPoint only moves it. FinishCollection builds the
 * result and then calls CancelCollection, which resets the visual and starts an empty list, so one
 * instance can collect the next polyline.
 */
using System.Collections.Generic;
using DorvetecTypes;
using App.Geometry;
using Visuals;
using Behaviors;
using Textures;

namespace App.Tools
{
    /// <summary>
    /// Collects the points of a polyline while the user clicks, and creates the
    /// resulting view once the collection is finished.
    /// </summary>
    internal class PointCollector3 : IPointCollector
    {
        /// <summary>
        /// Created by the first point. It is null before that and after CancelCollection, which is
        /// why AdjustLastPoint and CancelCollection test it.
        /// </summary>
        private IVisualMover _pSequence;
        private readonly ModelContext _oContext;
        private readonly DataSourceInfo _oDataSource;
        private readonly string _sID;
        private List<Vector3> _vecPoints = new List<Vector3>();

        public PointCollector3(ModelContext context, DataSourceInfo dataSource) : this (context, dataSource, null)
        {}

        public PointCollector3(ModelContext context, DataSourceInfo dataSource, string sID)
        {
            _oDataSource = dataSource;
            _oContext = context;
            _sID = sID;
        }

        public PointCollectionResult CollectPoint(Vector3 rmp, IDisplayContainer rSnapResults, CollectionState eAction)
        {
            // An empty list marks the first click of a collection, including the first click after
            // a finish or a cancel.
            if (_vecPoints.Count == 0)
                _pSequence = _oContext.Display.GetPointAt(rmp);
            else
            {
                _pSequence.MoveBy(rmp);
                _pSequence.Commit();
            }
            _vecPoints.Add(rmp);
            return PointCollectionResult.Failure;
        }

        public void AdjustLastPoint(Vector3 storePt, CollectionState eAction)
        {
            if (_pSequence != null)
                _pSequence.MoveBy(storePt);
        }

        public PointResult FinishCollection(ChangeTracker unkProject, Vector3 loc)
        {
            // Fewer than two points cannot form a line, so the points are dropped and SkipResult
            // is returned.
            if(_vecPoints.Count >= 2)
            {
                ActiveVisual pLink=null;
                // Without a data source the tracker is cast to ModelContext, and with one it is
                // cast to NetworkModelView. Either cast throws InvalidCastException if the runtime
                // type differs.
                if(_oDataSource == null)
                    pLink = ((ModelContext)unkProject).CreateQueue(_vecPoints, true);
                else
                    pLink = ((NetworkModelView)unkProject).CreateQueueView(_vecPoints, _oDataSource, _sID);

                CancelCollection();
                return PointResult.FromPoint((IDisplayContainer)pLink);
            }
            CancelCollection();
            return PointResult.SkipResult;
        }

        public void CancelCollection()
        {
            if (_pSequence != null)
            {
                _pSequence.Reset();
                _pSequence = null;
            }
            // A new list replaces the old one instead of clearing it, so the list already handed
            // to CreateQueue or CreateQueueView is not emptied.
            _vecPoints = new List<Vector3>();
        }
    }
}
