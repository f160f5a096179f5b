/*
 * A path backed by a CurvySpline. Once that spline reports initialised, Initialise builds an
 * MF_Spline component from it, disables the CurvySpline and answers every query from the
 * MF_Spline. Until then positions come back as (0, 0, −10000), orientations as identity and the
 * closest-point fraction as 0, and Update keeps retrying Initialise each frame.
 */
using UnityEngine;

namespace Enemy
{
    public class Spline : BasePath
    {
        public CurvySpline curvySpline;

        MF_Spline mfSpline;

        public override Vector3 GetPositionEx(float fraction)
        {

            if (initialised == false) return new Vector3(0.0f, 0.0f, -10000.0f);

            Vector3 ret = mfSpline.GetPosition(fraction);

            return ret;
        }

        public override Quaternion GetOrientationEx(float fraction)
        {

            if (initialised == false) return Quaternion.identity;

            return mfSpline.GetOrientation(fraction);
        }

        public override void GetPositionAndOrientation(float fraction, ref Vector3 position_out, ref Quaternion orientation_out)
        {
            if (initialised == false)
            {
                position_out = GetPositionEx(fraction);
                orientation_out = GetOrientationEx(fraction);
                return;
            }
            mfSpline.GetPositionAndOrientation(fraction, ref position_out, ref orientation_out);
        }

        public override bool Initialise()
        {
            if (initialised == false)
            {

                // Falls back to a CurvySpline on the same object.
                if (curvySpline == null) curvySpline = gameObject.GetComponent<CurvySpline>();

                if (curvySpline != null)
                {
                    // If the CurvySpline exists but is not ready yet, nothing is built and the
                    // next call tries again.
                    if (curvySpline.IsInitialized)
                    {
                        mfSpline = gameObject.AddComponent<MF_Spline>();
                        mfSpline.BuildFromCurvy(curvySpline);
                        // After conversion only the built MF_Spline is sampled.
                        curvySpline.enabled = false;
                        initialised = true;
                    }
                }
                else
                {
                    // Because initialised stays false, this error is logged on every retry.
                    Debug.LogError("No spline assigned of found in Spline path: " + name);
                }
            }

            return initialised;
        }

        public void Start()
        {
            Initialise();
        }

        public void Update()
        {
            if (Initialise() == false)
            {
                return;
            }
        }

        public override float GetFractionAtClosestPointEx(Vector3 point)
        {
            float nearT = 0.0f;
            if (initialised)
                nearT = mfSpline.GetNearestPointTF(point);


            return nearT;
        }
    }
}
