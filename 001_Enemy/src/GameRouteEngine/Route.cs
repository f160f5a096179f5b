using UnityEngine;
using System;
using System.Collections.Generic;
using MIDITools;

namespace GameRouteEngine
{
    [System.Serializable]
    public class Route
    {
        /// <summary>
        /// Host object for the Curvy spline; created under the GameTrack if it is not found.
        /// </summary>
        [SerializeField] public GameObject    splineGameObject;      // gameobject containing a Curvy spline
        [SerializeField] public CurvySpline   routeSpline;           // our in-editor routing spline, based on a Curvy Spline
        private MF_Spline    routeSplineMF;          // (built at run time) our in-game routing spline, based on a ZenraVik Spline constructed from the Curvy spline.
        public int activeSegmentIndex = -1;
        [SerializeField] public List<RouteSegment> segmentList;           // list of all segments comprising the route

        [HideInInspector]
        public bool mfSplineInitialised = false;

        GameTrack gameTrack;

        public Route(GameTrack gameTrack)
        {
            SetOrCreateRequired(gameTrack);
        }

        public void CURVY_ON_OFF(bool enabled)
        {
            if (routeSpline != null)
                routeSpline.enabled = enabled;
        }

        // determine if we've built our routing spline
        public bool IsInitialised_INGAME()
        {
            return mfSplineInitialised;
        }
        
        public bool IsInitialised_EDITOR()
        {
            // Requires at least two control points and Curvy's own initialisation.
            if (IsValid_EDITOR() && routeSpline.IsInitialized)
                return true;

            return false;
        }

        // construct a fast ZenraVik spline for use in the runtime game
        public bool BuildMFSpline()
        {
            if (routeSplineMF == null)
            {
                // The MF_Spline component is added once and reused on later calls.
                routeSplineMF = splineGameObject.AddComponent<MF_Spline>();
            }

            // we attempt to build the spline each frame, because each frame we build one CP -- there might not be enough CPs as yet
            if (routeSplineMF != null && routeSpline.IsInitialized)
            {
                 routeSplineMF.BuildFromCurvy(routeSpline);
                 routeSplineMF.useUpVectors = true;
                 mfSplineInitialised = true;
            }
            return mfSplineInitialised;
        }

        public RouteSegment ActiveSegment
        {
            get
            {
                if (segmentList != null)
                {
                    if (activeSegmentIndex >= 0 && activeSegmentIndex < segmentList.Count)
                    {
                        return segmentList[activeSegmentIndex];
                    }
                    else
                    if (segmentList.Count > 0)
                    {
                        // An out-of-range index is clamped to the last segment; this getter
                        // therefore changes activeSegmentIndex.
                        activeSegmentIndex = segmentList.Count-1;
                        return segmentList[segmentList.Count-1];
                    }
                }
                return null;
            }
        }

        public void SetActiveSegmentIndex(int index)
        {
            if (index >= 0 && segmentList != null && (index < segmentList.Count))
            {
                activeSegmentIndex = index;
            }
        }

        // set up any local copies of things
        GameTrack GetgameTrack()
        {
            if (gameTrack == null)
            {
                gameTrack = GameObject.FindObjectOfType<GameTrack>();
            }
            return gameTrack;
        }


        // INGAME / EDITOR functions
        public bool IsValid_INGAME()
        {
            return (routeSplineMF != null && routeSplineMF.ControlPointCount > 1);
        }

        public bool IsValid_EDITOR()
        {
            return (routeSpline != null && routeSpline.ControlPointCount > 1);
        }

        // get an interpolated position in space based on music time (db entry time)
        public Vector3 GetPosition_INGAME(int musicTimeMS)
        {
            GetgameTrack();
            // Normalised route position; a zero DurationMicroseconds divides by zero, which the
            // clamp turns into 0 or 1 (NaN for time zero).
            float tf = UnityEngine.Mathf.Clamp01(musicTimeMS / (DurationMicroseconds/1000.0f)); //% of route time (normalized) based on current dbentry type in milliseconds
            return routeSplineMF.GetPosition(tf); 
        }

        public Vector3 GetNearestPoint_INGAME(Vector3 closestTo)
        {
            float tf = routeSplineMF.GetNearestPointTF(closestTo);
            return routeSplineMF.GetPosition(tf);
        }

        public Vector3 GetNearestPoint_EDITOR(Vector3 closestTo)
        {
            float tf = routeSpline.GetNearestPointTF(closestTo);
            return routeSpline.Interpolate(tf);
        }

        public Vector3 GetPosition_EDITOR(int musicTimeMS)
        {
            GetgameTrack();
            float tf = UnityEngine.Mathf.Clamp01(musicTimeMS / (DurationMicroseconds/1000.0f)); //% of route time (normalized) based on current dbentry type in milliseconds
            return routeSpline.Interpolate(tf);
        }

        public Quaternion GetOrientation_INGAME(int musicTimeMS)
        {
            GetgameTrack();
            float tf = UnityEngine.Mathf.Clamp01(musicTimeMS / (DurationMicroseconds/1000.0f)); //% of route time (normalized) based on current dbentry type in milliseconds
            return routeSplineMF.GetOrientation(tf);
        }

        public Quaternion GetOrientation_EDITOR(int musicTimeMS)
        {
            GetgameTrack();
            float tf = UnityEngine.Mathf.Clamp01(musicTimeMS / (DurationMicroseconds/1000.0f)); //% of route time (normalized) based on current dbentry type in milliseconds
            return routeSpline.GetOrientationFast(tf);
        }

        public void GetPositionAndOrientation_INGAME(int musicTimeMS, ref Vector3 position_out, ref Quaternion orientation_out)
        {
            GetgameTrack();
            float tf = UnityEngine.Mathf.Clamp01(musicTimeMS / (DurationMicroseconds/1000.0f)); //% of route time (normalized) based on current dbentry type in milliseconds
            routeSplineMF.GetPositionAndOrientation(tf, ref position_out, ref orientation_out);
        }

        public void GetPositionAndOrientation_EDITOR(float tf, ref Vector3 position_out, ref Quaternion orientation_out)
        {
            GetgameTrack();
            position_out = routeSpline.Interpolate(tf);
            orientation_out = routeSpline.GetOrientationFast(tf);
        }

        /// <summary>
        /// Returns one beat at the given time, used as the default length of a new segment.
        /// </summary>
        public int GetSegmentDurationMicroseconds(int musicTimeMS)
        {
            GetgameTrack();
            if (gameTrack.tempoMap != null)
            {
                return gameTrack.tempoMap.GetBeatDurationAtTimeUS(musicTimeMS);
            }
            return 500000; // (1000 * 1000) / (120 * 2) = default to 120bpm
        }


        // Non ingame/editor
        public int DurationMicroseconds
        {
            get
            {
                if (segmentList != null && segmentList.Count > 0)
                {                
                    // return the time (in microseconds) of the end segment
                    return segmentList[segmentList.Count-1].endNode.microsecondTime;
                }
                return 0;                               
            }
        }

        public float Length_EDITOR
        {
            get
            {
                if (IsValid_EDITOR())
                {
                    // return the arc-length
                    return routeSpline.Length;
                }
                return 0;
            }
        }


        
        public void SetOrCreateRequired(GameTrack gameTrack)
        {
            // check to see if we have an instantiated, initialised route spline gameobject
            if (splineGameObject == null)
            {
                // Reuses an existing scene object named Route before creating one.
                splineGameObject = GameObject.Find("Route");

                if (splineGameObject == null)
                {
                    splineGameObject = new GameObject("Route");
                }

                if (splineGameObject != null)
                {
                    // Expects a non-null gameTrack whenever the spline object has to be found or
                    // created.
                    splineGameObject.transform.parent = gameTrack.gameObject.transform;
                }
            }
            
            if (routeSpline == null)
            {
                routeSpline = splineGameObject.GetComponentInChildren<CurvySpline>();
                
                if (routeSpline == null)
                {
                    routeSpline = (CurvySpline)splineGameObject.AddComponent(typeof(CurvySpline));
                }
            }
        }


        // draw the segment line and nodes for edit-time reference
        public void DrawSegmentGizmo(RouteSegment segment, Vector3 cameraPosition, Color lineColour)
        {
            GameTrack gameTrack = GetgameTrack();
            if (IsValid_EDITOR())       // must be built and initialised first
            {
                const float circleRadius = 1.0f;             // semi-arbitrary, taken from scaled moogle point in editor
                int numCircles = 5;
                int numCircleDivisions = 16;
                int resolution_reduction = 0;

                Gizmos.color = lineColour;
                Vector3 midpoint = (segment.startNode.position + segment.endNode.position) / 2;
                float midpoint_range = Vector3.Magnitude (midpoint - cameraPosition);

                // One reduction step for every 10 units of camera distance; above 13 (about 140
                // units) only a straight line is drawn.
                resolution_reduction = (int)(midpoint_range / 10.0f);                   // the digit here describes how close we have to get before we see polygons rather than a simple line / wires
                if (resolution_reduction > 13)                                          // if the camera is this far away we just draw a damn line
                {
                    Gizmos.DrawLine(segment.startNode.position, segment.endNode.position);
                }
                else
                {
                    float nearest_start = routeSpline.GetNearestPointTF(segment.startNode.position);
                    float nearest_end = routeSpline.GetNearestPointTF(segment.endNode.position);

                    // At least 2 rings of at least 3 points, so the tube always has some shape.
                    numCircles = Mathf.Max(2, 5 - resolution_reduction);
                    numCircleDivisions = Mathf.Max(3, 16 - resolution_reduction);
                    
                    float numCirclesStep = (Mathf.Abs(nearest_end-nearest_start)/numCircles);
                    
                    // Sized for numCircles+1 rings so the ring loop, which runs to numCircles
                    // inclusive, stays in bounds.
                    Vector3[] circleBuffer = new Vector3[(numCircles+1)*(numCircleDivisions+1)];
                    int numPoints = 0;
                    float i = nearest_start;
                    
                    for (int segs = 0; segs <= numCircles; segs++, i+=numCirclesStep)           // make the circles
                    {
                        Vector3 centrePos = routeSpline.Interpolate(i);

                        float circleAngleStep = (2 * Mathf.PI)/numCircleDivisions;
                        Quaternion orientation = routeSpline.GetOrientationFast(i);

                        float angle = 0;
                        for (int segsd = 0; segsd < numCircleDivisions; segsd++)
                        {
                            circleBuffer[numPoints].x = Mathf.Sin(angle) * circleRadius;     
                            // Ring points lie in the local XY plane and are rotated to face along
                            // the spline.
                            circleBuffer[numPoints].y = Mathf.Cos(angle) * (-circleRadius);
                            circleBuffer[numPoints].z = 0;
                            
                            circleBuffer[numPoints] = centrePos + orientation*circleBuffer[numPoints];
                            
                            angle += circleAngleStep;
                            numPoints++;
                        }
                        
                        int ptrc = segs*(int)(numCircleDivisions);
                        for (int ptr = 0; ptr < numCircleDivisions; ptr++)
                        {
                            Gizmos.DrawLine(circleBuffer[ptrc+ptr], circleBuffer[ptrc+((ptr+1) % numCircleDivisions)]);
                        }
                    }

                    for (int clns = 0, ptr = 0; clns < numCircles; clns++)                // add lines between the circles
                    {
                        int ptrc = (clns*(int)(numCircleDivisions));
                        // Connects three points of each ring to the matching points of the next
                        // ring; the ring stride equals numCircleDivisions.
                        ptr = ptrc+((numCircleDivisions-1) % numCircleDivisions);
                        Gizmos.DrawLine(circleBuffer[ptr], circleBuffer[ptr + numCircleDivisions]);
                        ptr = ptrc+((int)numCircleDivisions % numCircleDivisions);
                        Gizmos.DrawLine(circleBuffer[ptr], circleBuffer[ptr + numCircleDivisions]);
                        ptr = ptrc+(((int)numCircleDivisions+1) % numCircleDivisions);
                        Gizmos.DrawLine(circleBuffer[ptr], circleBuffer[ptr + numCircleDivisions]);
                    }
                }

                // Draw orientation
                Vector3 up = new Vector3(0, 1, 0);
                Vector3 orientAspiration = (segment.endNode.nodeOrientationPlain * up);
                
                Color original = Gizmos.color;
                
                Gizmos.color = new Color(1, 1, 0);
                Gizmos.DrawLine(segment.endNode.position, segment.endNode.position + orientAspiration * circleRadius);
                
                Gizmos.color = new Color(1, 1, 1);
                Gizmos.DrawLine(segment.endNode.position, segment.endNode.position + up * circleRadius);
                
                // Black line shows the end node's up after the vertical correction; yellow is
                // uncorrected, white is world up.
                Vector3 orientAP = (segment.endNode.nodeOrientationPlainWithVerticalCorrection * segment.endNode.ComputeVerticalCorrection(gameTrack) * up);
                Gizmos.color = new Color(0, 0, 0);
                Gizmos.DrawLine(segment.endNode.position, segment.endNode.position + orientAP * circleRadius);

                Gizmos.color = original;
            }

          
        }


        // draw the gizmos (lines and segment anchors) for the route
        public void DrawGizmo_EDITOR(GameTrack gameTrack)
        {
            if (segmentList != null && segmentList.Count > 0)
            {
                int last = segmentList.Count - 1;
                int index = 0;

                Gizmos.color = new Color(0.7f, 0.7f, 0.7f);
                foreach (RouteSegment s in segmentList)
                {
                    // The active segment is orange, or green when it is also the last segment.
                    if (s == ActiveSegment)
                    {
                        if (segmentList[last] != ActiveSegment)
                        {
                            DrawSegmentGizmo(s, UnityEngine.Camera.current.transform.position, new Color(1, 0.3f, 0));
                        }
                        else
                        {
                            DrawSegmentGizmo(s, UnityEngine.Camera.current.transform.position, new Color(0, 1, 0));
                        }
                    }
                    else
                    {
                        DrawSegmentGizmo(s, Camera.current.transform.position, s.segmentColour);
                    }
                    index++;
                }
            }
            else
            {
                // probably need to rebuild the segments after a deserialisation error (rare)             
                Debug.LogWarning("Invalid segment list... rebuilding");
                // An empty list is rebuilt with a single segment on every draw until it holds
                // segments again.
                CreateFirstSegment_EDITOR();
            }
        }


        // if there are no segments, create a new one     
        public void CreateFirstSegment_EDITOR()
        {
            GameTrack gameTrack = GetgameTrack();
            if (segmentList == null)
            {
                segmentList = new List<RouteSegment>();
            }
            // Clears existing segments, but control points already on the spline are not removed
            // here.
            segmentList.Clear();
            segmentList.Add(new RouteSegment(gameTrack, routeSpline, null, GetSegmentDurationMicroseconds(0)));
            // With an empty spline this adds both the start and end control points.
            segmentList[0].AddToSpline(routeSpline);
            segmentList[0].UpdateEnd(routeSpline);

            routeSpline.Orientation = CurvyOrientation.ControlPoints;
        }
    }


    // Structural element of the route - or, the route consists of a list of these elements
    [System.Serializable]
    public class RouteSegment
    {
        [SerializeField] public RouteSegmentNode startNode;
        [SerializeField] public RouteSegmentNode endNode;
        [SerializeField] public Color segmentColour;        // used to draw the segment gizmo



        public RouteSegment()
        {

        }
        /// <summary>
        /// Create a new Route Segment. For any segment but the first one, it is linked to the last.
        /// </summary>
        /// <param name="spline">The Curvy stub spline for setting up the route.</param>
        /// <param name="previous">For any segment except the first, these are used as starting conditions.</param>
        /// <param name="segmentLengthMicroseconds">Time that the segment is expected to be in the air.</param>
        public RouteSegment(GameTrack gameTrack, CurvySpline spline, RouteSegment previous, int segmentLengthMicroseconds = (500 * 1000))
        {
            startNode = new RouteSegmentNode();
            endNode = new RouteSegmentNode();
            if (previous != null)
            {
                this.startNode.CopyFrom(previous.endNode);
                                
                this.endNode.microsecondTime = previous.endNode.microsecondTime + segmentLengthMicroseconds;
                BarTime barTime = gameTrack.tempoMap.GetBarTimeAtMicroseconds(endNode.microsecondTime); // for beatcounting, starting 1
                
                if (gameTrack.segmentTagging)
                {
                    this.segmentColour = previous.segmentColour;
                }
                else
                {
                    // Shade darkens with the beat number: beat 1 gives 1.0, beat 4 gives 0.475.
                    float shade = 0.3f + (0.7f/Mathf.Max(1, barTime.beat)); // new colour every time a beat is counted, start from *dark*
                    this.segmentColour = new Color(shade, shade, shade);
                }

                this.endNode.speed = previous.endNode.speed;
                // Overwritten two lines below; only the corrected orientation is kept.
                this.endNode.baseOrientation = previous.endNode.nodeOrientationPlain;
                this.endNode.changeOrientation = previous.endNode.changeOrientation;
                this.endNode.baseOrientation = previous.endNode.nodeOrientationPlain * previous.endNode.ComputeVerticalCorrection(gameTrack);
            }
            else // first segment
            {
                this.segmentColour = new Color(1, 1, 0);
                this.endNode.microsecondTime = segmentLengthMicroseconds;
            }

        }

        // Puts this segment into our route
        public void AddToSpline(CurvySpline spline)
        {
            // Only the first segment adds its start point; later segments share the previous end
            // point.
            if (spline.ControlPointCount == 0)
                startNode.AddToSpline(spline);
            endNode.AddToSpline(spline);
        }

        public void UpdateEnd(CurvySpline spline)
        {
            endNode.Update(spline, startNode.position);
        }

        public void RefreshSegment(GameTrack gameTrack, CurvySpline spline, RouteSegment previous)
        {
            if (previous != null)
            {
                this.startNode.CopyFrom(previous.endNode);
                this.endNode.speed = previous.endNode.speed;
                this.endNode.baseOrientation = previous.endNode.nodeOrientationPlain;
                this.endNode.baseOrientation = previous.endNode.nodeOrientationPlain * previous.endNode.ComputeVerticalCorrection(gameTrack);
                UpdateEnd(spline);
            }
        }
    }

    
    // a node part of a route segment
    [System.Serializable]
    public class RouteSegmentNode
    {
        public int splineControlPointIndex;                // Index into the stub-spline used to construct the segment in the editor

        public Vector3 position;
        public Quaternion baseOrientation;      // orientation of the end of the previous segment
        public Quaternion changeOrientation;    // change in orientation in this node
        public Vector3 up;                      // local up for this node

        public float speed;                      // speed of the node     (unused)
        public float length;                     // length of this node
        public int microsecondTime;                // time of this node along the route


        public RouteSegmentNode()
        {
            splineControlPointIndex = -1;
            position = new Vector3(0, 0, 0);
            up = new Vector3(0, 1, 0);
            speed = 100;
            microsecondTime = 0;
            length = 6;
            baseOrientation = Quaternion.identity;
            changeOrientation = Quaternion.identity;
        }
        
        public Quaternion nodeOrientationPlain
        {
            get
            {
                return baseOrientation * changeOrientation;
            }
        }
        
        public Quaternion nodeOrientationPlainWithVerticalCorrection
        {
            get
            {
                return baseOrientation * changeOrientation;
            }
        }

        public void AddToSpline(CurvySpline spline)
        {
            spline.Add(position);
            splineControlPointIndex = spline.ControlPointCount - 1;
        }

        public void CopyFrom(RouteSegmentNode other)
        {
            splineControlPointIndex = other.splineControlPointIndex;
            this.baseOrientation = other.baseOrientation;
            this.changeOrientation = other.changeOrientation;
            this.position = other.position;
            this.up = other.up;
            this.speed = other.speed;
            this.microsecondTime = other.microsecondTime;
        }

        public void Update(CurvySpline spline, Vector3 referencePosition)
        {
            if (spline == null)
            {
                Debug.LogError("spline null");
            }
            GameTrack gameTrack = GameTrack.Get();
            Quaternion orientation = nodeOrientationPlain;
            this.length = gameTrack.segmentLength;
            // The node is placed segmentLength units ahead of the reference position along its own
            // forward axis.
            position = referencePosition + orientation * new Vector3(0, 0, gameTrack.segmentLength);

            if (splineControlPointIndex > -1)
            {
                // ensure the transform matches the node orientation - must do this BEFORE we move the position to avoid bad calculation on the spline
                spline.ControlPoints[splineControlPointIndex].Transform.rotation = nodeOrientationPlainWithVerticalCorrection;
                spline.ControlPoints[splineControlPointIndex].Position = position;
            }
        }

        public float ComputeTwistFromUp()
        {
            // double-projection for angle about the vector
            // def not flawless, but better than nothing...
            Vector3 up = new Vector3(0, 1, 0);
            Vector3 orientationVec = nodeOrientationPlain * up;
            Vector3 dirVec = nodeOrientationPlain * new Vector3(0, 0, 1);
            Vector3 projected = (up - Vector3.Dot(up, dirVec)*dirVec).normalized;
            return TrackHelper.SignedAngleBetween(projected, orientationVec, dirVec.normalized);
        }

        public Quaternion ComputeVerticalCorrection(GameTrack gameTrack)
        {
            Quaternion correction = Quaternion.identity;

            if (gameTrack == null)
            {
                gameTrack = GameTrack.Get();
            }

            if (gameTrack.autoCorrectUpToWorldUp)
            {
                Vector3 up = new Vector3(0, 1, 0);
                Vector3 orientationVec = nodeOrientationPlain * up;
                Vector3 dirVec = nodeOrientationPlain * new Vector3(0, 0, 1);
                Vector3 projected = (up - Vector3.Dot(up, dirVec)*dirVec).normalized;
                float twist = TrackHelper.SignedAngleBetween (projected, orientationVec, dirVec.normalized);
                // Correction is strongest when the direction is horizontal (proportion 1) and zero
                // when it points straight up or down.
                float proportion = 1 - Mathf.Abs (Vector3.Angle(up, dirVec) - 90) / 90;

                correction = Quaternion.Euler (0, 0, -proportion*0.3f*twist); // correct 30% per node: any more tends to have uneven transitions when it becomes taut
            }

            return correction;
        }
    }
}
