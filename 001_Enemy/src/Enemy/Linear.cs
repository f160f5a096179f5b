/*
 * A straight-line path from startPosition (fraction 0) to endPosition (fraction 1), whose
 * orientation is the direction between two nearby samples.
 */
using UnityEngine;

namespace Enemy
{
    public class Linear : BasePath
    {
        private const float delta = 0.01f;
        private const float halfDelta = 0.005f;

        public Vector3 startPosition;
        public Vector3 endPosition;

        override public UnityEngine.Vector3 GetPositionEx(float fraction)
        {
        
            return Vector3.Lerp(startPosition, endPosition, fraction);
        }


        public override Quaternion GetOrientationEx(float fraction)
        {
            Vector3 a, b;
            float a1, b1;
            // The two samples are 0.01 apart. At 0.5 they are 0.495 and 0.505; near 0 the lower
            // one is clamped to 0; from 0.99 on the window is fixed at 0.99–1.
            if (fraction < 0.99f)
            {
                a1 = Mathf.Max(0.0f, fraction - halfDelta);
                b1 = a1 + delta;
            }
            else
            {
                b1 = 1.0f;
                a1 = b1 - delta;
            }

            a = GetPositionEx( a1 );
            b = GetPositionEx( b1 );


            Vector3 dir = (b - a);
            dir.Normalize();

            // When start and end are equal the direction is zero, so identity is returned instead
            // of a look rotation.
            if (dir.magnitude < 0.001f)
            {
                return Quaternion.identity;
            }
            return Quaternion.LookRotation(dir);
        }

        public override void GetPositionAndOrientation(float fraction, ref Vector3 position_out, ref Quaternion orientation_out)
        {
            position_out = GetPositionEx(fraction);
            orientation_out = GetOrientationEx(fraction);
        }


        public override float GetFractionAtClosestPointEx(Vector3 point)
        {
            float nearFrac = 0.0f;
            return nearFrac;
        }

    }
}
