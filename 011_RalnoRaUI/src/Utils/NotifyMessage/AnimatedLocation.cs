/*
 * Immutable set of start and end coordinates for an animated move, one pair for the horizontal
 * position and one for the vertical.
 */
namespace RalnoRa.GC.Utils.NotifyMessage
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
        /// The arguments run from and to left, then from and to top; all four are fixed here and
        /// read-only afterwards.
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
