/*
 * Tests a circle, given by center and radius, for overlap with another circle or with an
 * axis-aligned rectangle given by its Min and Max corners; BoundingRect sends its circle test
 * here, so both directions agree.
 */
using Microsoft.Xna.Framework;

namespace MonstersShootinMonsters
{
    public class BoundingCircle
    {
        public Vector2 Center;
        public float Radius;

        public bool Collides(BoundingCircle circle)
        {
            // Compares squared lengths to avoid a square root; the strict comparison means
            // touching circles do not collide, e.g. centers 5 apart with radii 2 and 3 give 25 <
            // 25, false.
            if ((Center - circle.Center).LengthSquared() <
                (Radius + circle.Radius) * (Radius + circle.Radius))
                return true;
            return false;
        }
        public bool Collides(BoundingRect rect)
        {
            // Rejects rectangles wholly outside the square enclosing the circle; later checks
            // assume the two overlap.
            if (rect.Max.X < Center.X - Radius)
                return false;
            else if (rect.Min.X > Center.X + Radius)
                return false;
            else if (rect.Min.Y > Center.Y + Radius)
                return false;
            else if (rect.Max.Y < Center.Y - Radius)
                return false;

            //совпадение центра круга принадлежащего прямоугольнику
            if (Center.X <= rect.Max.X && Center.X >= rect.Min.X
                && Center.Y <= rect.Max.Y && Center.Y >= rect.Min.Y)
                return true;

            // Squared radius for the corner checks, which use <=, so a corner exactly on the
            // circle counts as a hit.
            float r = Radius * Radius;

            //попадание в вершину прямоугольника
            if ((rect.Max - Center).LengthSquared() <= r)
                return true;
            else if ((rect.Min - Center).LengthSquared() <= r)
                return true;

            // Builds the corner (Max.X, Min.Y); the next check tries (Min.X, Max.Y).
            Vector2 a = rect.Max;
            a.Y = rect.Min.Y;

            if ((a - Center).LengthSquared() <= r)
                return true;

            a = rect.Min;
            a.Y = rect.Max.Y;

            if ((a - Center).LengthSquared() <= r)
                return true;

            //попадание круга внутрь прямоугольника
            if (Center.X < rect.Max.X && Center.X > rect.Min.X &&
                ((rect.Min.Y > Center.Y - Radius && rect.Min.Y < Center.Y + Radius) ||
                (rect.Max.Y > Center.Y - Radius && rect.Max.Y < Center.Y + Radius)))
                return true;
            else if (Center.Y < rect.Max.Y && Center.Y > rect.Min.Y &&
                ((rect.Min.X > Center.X - Radius && rect.Min.X < Center.X + Radius) ||
                (rect.Max.X > Center.X - Radius && rect.Max.X < Center.X + Radius)))
                return true;

            return false;
        }
    }
}
