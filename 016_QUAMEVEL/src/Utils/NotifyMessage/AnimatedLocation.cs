/*
 * Holds an immutable pair of start and end positions, each given as left and top values, set once
 * by the constructor and exposed through read-only properties.
 */
namespace QUAMEVEL.Utils.NotifyMessage
{
    public class AnimatedLocation
    {
        private readonly double _fromLeft;
        private readonly double _toLeft;
        private readonly double _fromTop;
        private readonly double _toTop;

        public double FromLeft
        {
            get { return _fromLeft; }
        }

        public double ToLeft
        {
            get { return _toLeft; }
        }

        public double FromTop
        {
            get { return _fromTop; }
        }

        public double ToTop
        {
            get { return _toTop; }
        }

        /// <summary>
        /// Arguments are grouped by axis: the left pair comes first, then the top pair, rather than
        /// one point after the other.
        /// </summary>
        public AnimatedLocation(double fromLeft, double toLeft, double fromTop, double toTop)
        {
            _fromLeft = fromLeft;
            _toLeft = toLeft;
            _fromTop = fromTop;
            _toTop = toTop;
        }
    }
}
