using UnityEngine;

namespace FentaTia.GeekyMath
{
    public class GeekyMath
    {

        // CLAMP ANGLE (X/Y/Z)

        public static float ClampAngle(float angle, float min, float max)
        {
            // Expects angles in 0..360. Near 0, values shift to -180..180 so limits can span the
            // wrap. E.g. angle 350, min 300, max 30 becomes -10 within -60..30, then returns 350.
            if (angle < 90 || angle > 270)
            {       // if angle in the critic region...
                if (angle > 180) angle -= 360;  // convert all angles to -180..+180               
                if (max > 180) max -= 360;
                if (min > 180) min -= 360;
            }
            angle = Mathf.Clamp(angle, min, max);
            if (angle < 0) angle += 360;  // if angle negative, convert to 0..360
            return angle;
        }
        /// <summary>
        /// Quadratic Bezier; at t = 0.5 it is a quarter start, half control and a quarter end.
        /// </summary>
        public static Vector3 CalculateBezierPoint(float t, Vector3 startPosition, Vector3 endPosition, Vector3 controlPoint)
        {
            float u = 1 - t;
            float uu = u * u;

            Vector3 p = uu * startPosition; //first term
            p += 2 * u * t * controlPoint; //second term
            p += t * t * endPosition; //third term

            return p;
        }

        public static int GetPercentage(float currentValue, float maxValue)
        {
            // Truncates, so 2 of 3 gives 66. maxValue must be non-zero.
            return (int)((currentValue / maxValue) * 100.0f);
        }
    }
}
