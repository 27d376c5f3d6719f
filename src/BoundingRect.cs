/*
 * Tests axis-aligned rectangles for overlap by intersecting them, keeping the larger Min and
 * smaller Max per axis; circle tests go to BoundingCircle.
 */
using Microsoft.Xna.Framework;

namespace MonstersShootinMonsters
{
    public class BoundingRect
    {
        public Vector2 Min;
        public Vector2 Max;
        
        public bool Collides(BoundingRect rect)
        {
            Vector2 min = rect.Min;
            Vector2 max = rect.Max;

            if (Max.X < max.X)
                max.X = Max.X;
            if (Max.Y < max.Y)
                max.Y = Max.Y;
            
            if (Min.X > min.X)
                min.X = Min.X;
            if (Min.Y > min.Y)
                min.Y = Min.Y;

            // A zero-width intersection means no collision, so X spans 0–2 and 2–4 give min 2, max
            // 2, false.
            if (min.X >= max.X || min.Y >= max.Y)
                return false;
            return true;
        } 
        public bool Collides(BoundingCircle circle)
        {
            return circle.Collides(this);
        }
    }
}
