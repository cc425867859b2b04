using System.Collections.Generic;
using DorvetecTypes;
using Vector3 = DorvetecTypes.Vector3;

namespace Behaviors
{
    /// <summary>
    /// Helper class to calculate points along a path.
    /// </summary>
    internal class PathSampler
    {
        /// <summary>
        /// Index of the segment from _points[i] to _points[i+1]; equals Count - 1 once all segments
        /// are used.
        /// </summary>
        private int _currentSegment;
        private double _totalDistance;
        private List<Vector3> _points;
        private readonly bool _loop;
        /// <summary>
        /// Infinity means a straight line with no end: sampling loops never advance and no end
        /// check fires.
        /// </summary>
        private double _distCurrent = double.PositiveInfinity;
        private double _distEnd = double.PositiveInfinity;
        private Vector3 _normalisedDir = Vector3.UNIT_X;
        private Vector3 _startPos = Vector3.ZERO;

        /// <summary>
        /// Create a new instance of a PathSampler for a series of points.
        /// </summary>
        /// <param name="points">The series of points to trace.</param>
        /// <param name="loop">Whether to loop back to the start after the last point.</param>
        public PathSampler(List<Vector3> points, bool loop = false) : this(points, Vector3.ZERO, Vector3.UNIT_X, loop)
        {
            
        }
        
        /// <summary>
        /// Create a new instance of a PathSampler for a straight line.
        /// </summary>
        /// <param name="startPoint">The start point of the line.</param>
        /// <param name="direction">A direction vector defining the direction of the line.</param>
        /// <param name="loop">Whether to loop back to the start at any point along the line.</param>
        public PathSampler(Vector3 startPoint, Vector3 direction, bool loop = false) : this(null, startPoint, direction, loop)
        {
        }
        
        private PathSampler(List<Vector3> points, Vector3 startPoint, Vector3 direction, bool loop)
        {
            _points = points;
            _startPos = startPoint;
            // The direction is normalised, so its length does not scale step distances.
            _normalisedDir = direction.NormalisedCopy;
            _loop = loop;

            _currentSegment = 0;
            _distCurrent = double.PositiveInfinity;
            _distEnd = double.PositiveInfinity;

            _totalDistance = 0;
            
            if (_points != null)
            {
                _distCurrent = 0;
                // Starting at -1 lets MoveToNextSegment step to segment 0 and load its length,
                // direction and start.
                _currentSegment = -1;
                MoveToNextSegment();
            }
        }
        
        private void MoveToNextSegment()
        {
            _currentSegment++;
            // If we are at the end of all of the points there are no further segments to move to.
            if (_currentSegment < _points.Count - 1)
            {
                // Distance left in the segment; e.g. points (0,0,0) and (3,4,0) give 5.
                _distCurrent = (_points[_currentSegment + 1] - _points[_currentSegment]).Length;
                _distEnd = _distCurrent;
                _normalisedDir = (_points[_currentSegment + 1] - _points[_currentSegment]).NormalisedCopy;
                _startPos = _points[_currentSegment];    
            }
        }
        
        /// <summary>
        /// Get the point and direction a specified distance further along the path.
        /// </summary>
        /// <param name="segmentDistance">The distance to move along the path.</param>
        public PathSample? SampleNext(double segmentDistance)
        {
            var remainingStep = segmentDistance;
            
            // Carries the leftover step into the next segment; e.g. step 7 across lengths 5 and 10
            // leaves 2 into the second.
            while (_distCurrent < remainingStep && _currentSegment < _points.Count - 1)
            {
                remainingStep -= _distCurrent;
                MoveToNextSegment();
            }

            // The leftover step sets both the offset from the segment start and the amount used up
            // in the segment.
            return GetNextPoint(segmentDistance, remainingStep, remainingStep);
        }
        
        /// <summary>
        /// Get the point and direction for a step, moving to the first segment that is long enough for it.
        /// </summary>
        /// <param name="step">The length of the step.</param>
        public PathSample? SampleAbsolute(double step)
        {
            // Move to the segment where the distance meets the requirement
            while (_distCurrent < step && _currentSegment < _points.Count - 1)
            {
                // Segments shorter than the step are skipped whole, not crossed, so their length
                // is not counted.
                MoveToNextSegment();
            }
            
            // The sample sits at the middle of the step (offset step/2) while a full step is used
            // up in the segment.
            return GetNextPoint(step, step/2, step);
        }
        
        private PathSample? GetNextPoint(double step, double stepFromEnd, double stepFromStart)
        {
            // If there are not enough points move to end or exit.
            if (_points != null && _currentSegment >= _points.Count - 1)
            {
                // Looping turns the sampler into an endless straight line from the last point
                // along the last segment's direction. This needs at least two points.
                if (_loop)
                {
                    _distCurrent = double.PositiveInfinity;
                    _distEnd = double.PositiveInfinity;
                    _totalDistance = 0;
                    _normalisedDir = (_points[_points.Count - 1] - _points[_points.Count - 2]).NormalisedCopy;
                    _startPos =  _points[_points.Count - 1];
                    // Clearing _points switches to straight-line mode; after that only
                    // _totalDistance moves the position.
                    _points = null;
                }
                else
                {
                    // Without looping, reaching the end yields null; callers must stop sampling.
                    return null;
                }
            }

            // Distance already travelled in the current segment.
            var newTotalDistance = _totalDistance;
            if (_points != null)
            {
                // Distance already used in this segment; e.g. length 5 with 3 left gives 2.
                newTotalDistance = _distEnd - _distCurrent;
            }
            
            // Calculate the sample position
            var middle = _startPos + (_normalisedDir *  (newTotalDistance + stepFromEnd));
            
            // Calculate Facing Normal
            var normalDir = -_normalisedDir.NormalisedCopy;
            
            // Update distance to end.
            // This adjusts remaining distance in segment based on that the next point will be one step closer
            if (_points != null)
            {
                _distCurrent -= stepFromStart;
            }
            
            // Update total distance travelled.
            _totalDistance += stepFromStart;
            
            return new PathSample(middle, normalDir);
        }
        
        /// <summary>
        /// A sampled position with its direction.
        /// </summary>
        public struct PathSample
        {
            private readonly Vector3 _position;
            private readonly Vector3 _normal;
            
            /// <summary>
            /// Create a new sample with the specified orientation.
            /// </summary>
            /// <param name="position">The 3D world position of the sample.</param>
            /// <param name="normal">The normal of the sample.</param>
            public PathSample(Vector3 position, Vector3 normal)
            {
                _position = position;
                _normal = normal;
            }

            /// <summary>
            /// Get the 3D world position of the sample.
            /// </summary>
            public readonly Vector3 GetPosition()
            {
                return _position;
            }
            
            /// <summary>
            /// Get the normal of the sample.
            /// </summary>
            public readonly Vector3 GetDirection()
            {
                return _normal;
            }
            
            /// <summary>
            /// Get the orientation (forward = normal/facing, up = y axis).
            /// </summary>
            public Quaternion GetOrientation()
            {
                return Quaternion.UprightOrientationFromDirection(GetDirection());
            }
        }
    }
}
