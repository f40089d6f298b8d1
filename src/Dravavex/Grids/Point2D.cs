/*
 * Integer grid coordinate compared by value through Equals, with an implicit conversion from
 * Vector2.
 */
using UnityEngine;

namespace Dravavex.Grids 
{
    [System.Serializable]
    public class Point2D
    {
        public int x;
        public int y;
        public Point2D(int x, int y)
        {
            this.x = x;
            this.y = y;
        }
        public static Point2D zero = new Point2D(0, 0);

        public override string ToString()
        {
            return string.Format("({0}, {1})",x,y);
        }
        public bool Equals(Point2D p)
        {
            if(p.x == x && p.y == y)
            {
                return true;
            }
            return false;
        }
        public static implicit operator Point2D(Vector2 b)
        {
            // The cast truncates toward zero, so (1.9, -0.7) becomes (1, 0) rather than rounding.
            return new Point2D((int)b.x, (int)b.y);
        }
    }
}
