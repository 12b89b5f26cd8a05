/*
 * Declares an empty Area, a Point.Type enum of five zones from Outside to Road, and a Triangle
 * holding three ints with an overlap flag.
 */
namespace JALVIVIK.ProRoadLegacy
{
    public class Area
    {
    }

    public class Point
    {
        public enum Type
        {
            Outside, Indentation, Shoulder, RoadSide, Road
        }
    }

    public class Triangle
    {
        public int a;
        public int b;
        public int c;

        public bool overlap;

        public Triangle(int a, int b, int c)
        {
            SetProps(a, b, c);
        }
        public Triangle(int a, int b, int c, bool overlap)
        {
            SetProps(a, b, c, overlap);
        }

        /// <summary>
        /// Both constructors route through here, so overlap is false unless the four-argument
        /// constructor passes it.
        /// </summary>
        private void SetProps(int a, int b, int c, bool overlap = false)
        {
            this.a = a;
            this.b = b;
            this.c = c;
            this.overlap = overlap;
        }
    }
}
