/*
 * Joins two points with given tangents by two circular arcs that meet at a joint point m, then
 * samples that curve. ComputeArcs solves for the tangent distance d, places m from d and calls
 * ComputeArc once from each end to get that arc's center, radius and angle. When d is negative, it
 * switches both arcs to the long way round. Interpolate takes the two Arc objects and a fraction
 * of their combined length, and returns a position on whichever arc that length falls in.
 */
using UnityEngine;

namespace JALVIVIK.ProRoadObsolete
{
    //
    // Biarc interpolation lets us to generate circle interpolation line
    // with given start & end points and their tangents!
    //
    public class BiarcInterpolation
    {
        /// <summary>
        /// A point on an arc is center + axis1·cos θ + axis2·sin θ for θ from 0 to m_angle. axis1
        /// runs from the center to the arc's end point, and axis2 is the tangent there scaled by
        /// the radius.
        /// </summary>
        public class Arc
        {
            public Vector3 m_center;
            public Vector3 m_axis1;
            public Vector3 m_axis2;
            public float m_radius;
            public float m_angle; // ccw angle in rad from axis1 to axis2
            public float m_arcLen; // curve length in world space
            public bool m_left;
        }

        // Computes two arcs with end points p1 and p2 and their tangents t1 and t2.
        public static void ComputeArcs(
            out Arc pArc1,
            out Arc pArc2,
            Vector3 p1,
            Vector3 t1,
            Vector3 p2,
            Vector3 t2
        )
        {
            pArc1 = new Arc();
            pArc2 = new Arc();

            const float delta = 0.0001f;

            Vector3 v = p2 - p1;
            float vLen2 = Vector3.Dot(v, v);

            // Coincident end points give both arcs zero radius, angle and length, so Interpolate
            // returns center + axis1, that is p1 + v.
            if (vLen2 < delta)
            {
                pArc1.m_center = p1;
                pArc2.m_radius = 0.0f;
                pArc1.m_axis1 = v;
                pArc1.m_axis2 = v;
                pArc1.m_angle = 0.0f;
                pArc1.m_arcLen = 0.0f;

                pArc2.m_center = p1;
                pArc2.m_radius = 0.0f;
                pArc2.m_axis1 = v;
                pArc2.m_axis2 = v;
                pArc2.m_angle = 0.0f;
                pArc2.m_arcLen = 0.0f;
                return;
            }

            Vector3 tSum = t1 + t2;
            float vDotTSum = Vector3.Dot(v, tSum);
            float t1Dott2 = Vector3.Dot(t1, t2);
            // d solves denominator·d² + 2·(v·tSum)·d − |v|² = 0; denominator nears zero when t1·t2
            // nears 1, that is when unit tangents point the same way.
            float denominator = 2.0f * (1.0f - t1Dott2);

            float d;
            if (denominator < delta)
            {
                float vDott2 = Vector3.Dot(v, t2);

                // Parallel tangents with v perpendicular to them give no linear solution, so the
                // curve is two half circles of radius |v|/4. For example, p1=(0,0,0), p2=(4,0,0)
                // and t1=t2=(0,0,1) give r=1, centers (1,0,0) and (3,0,0), and arc1's axis2
                // (0,0,1); both arcs reach (2,0,0) at angle π.
                if (Mathf.Abs(vDott2) < delta)
                {
                    float vLen = Mathf.Sqrt(vLen2);
                    float vLen2Inv = 1.0f / vLen2;

                    Vector3 n =
                        Vector3.Cross(Vector3.Cross(v, t2), v);

                    float r = vLen * 0.25f;
                    Vector3 centerToP1 = v * -0.25f;

                    Vector3 halfAxis2 = n * (r * vLen2Inv);

                    pArc1.m_center = p1 - centerToP1;
                    pArc1.m_radius = r;
                    pArc1.m_axis1 = centerToP1;
                    pArc1.m_axis2 = halfAxis2;
                    pArc1.m_angle = Mathf.PI;
                    pArc1.m_arcLen = Mathf.PI * r;

                    pArc2.m_center = p2 + centerToP1;
                    pArc2.m_radius = r;
                    pArc2.m_axis1 = centerToP1 * -1.0f;
                    pArc2.m_axis2 = halfAxis2 * -1.0f;
                    pArc2.m_angle = Mathf.PI;
                    pArc2.m_arcLen = Mathf.PI * r;
                    return;
                }
                // With t1 equal to t2, v·tSum is 2·(v·t2), so the linear equation 2·(v·tSum)·d =
                // |v|² gives this d.
                d = vLen2 / (4.0f * vDott2);
            }
            else
            {
                float discriminant = vDotTSum * vDotTSum + denominator * vLen2;
                // The discriminant cannot be negative here because denominator is at least delta
                // and |v|² is non-negative.
                d = (-vDotTSum + Mathf.Sqrt(discriminant)) / denominator;
            }

            // The joint is m = (p1 + p2 + d·(t1 − t2)) / 2, midway between p1 + d·t1 and p2 −
            // d·t2.
            Vector3 m = t1 - t2;
            m = p2 + m * d;
            m += p1;
            m *= 0.5f;

            Vector3 p1ToM = m - p1;
            Vector3 p2ToM = m - p2;

            Vector3 c1;
            float r1;
            float a1;

            ComputeArc(out c1, out r1, out a1, p1, t1, p1ToM);

            Vector3 c2;
            float r2;
            float a2;

            ComputeArc(out c2, out r2, out a2, p2, t2, p2ToM);

            // A negative d sends the arcs the long way round, so each angle a becomes sign(a)·2π −
            // a; for example, π/2 becomes 3π/2.
            if (d < 0.0f)
            {
                a1 = Mathf.Sign(a1) * 2.0f * Mathf.PI - a1;
                a2 = Mathf.Sign(a2) * 2.0f * Mathf.PI - a2;
            }

            pArc1.m_center = c1;
            pArc1.m_radius = r1;
            pArc1.m_axis1 = p1 - c1;
            pArc1.m_axis2 = t1 * r1;
            pArc1.m_angle = a1;
            // A zero radius marks a straight segment, whose length is the chord to m.
            pArc1.m_arcLen = (r1 == 0.0f) ? p1ToM.magnitude : Mathf.Abs(r1 * a1);

            pArc2.m_center = c2;
            pArc2.m_radius = r2;
            pArc2.m_axis1 = p2 - c2;
            // Arc2's angle runs from p2 toward m, so its tangent is negated; Interpolate walks
            // this arc backward, from m to p2.
            pArc2.m_axis2 = t2 * -r2;
            pArc2.m_angle = a2;
            pArc2.m_arcLen = (r2 == 0.0f) ? p2ToM.magnitude : Mathf.Abs(r2 * a2);
        }

        // Computes arc center, radius and angle for the point according
        // to the tangent and its central point pointToMid
        private static void ComputeArc(
            out Vector3 pCenter,
            out float pRadius,
            out float pAngle,
            Vector3 point,
            Vector3 tangent,
            Vector3 pointToMid
        )
        {
            const float delta = 0.0001f;

            Vector3 normal = Vector3.Cross(pointToMid, tangent);
            // toCenter is perpendicular to the tangent and lies in the plane of the tangent and
            // the chord pointToMid. The center point + x·toCenter, with x =
            // |chord|²/(2·toCenter·chord), is equally far from point and from point + chord.
            Vector3 toCenter = Vector3.Cross(tangent, normal);

            float denominator = 2.0f * Vector3.Dot(toCenter, pointToMid);

            // A chord parallel to the tangent makes the denominator vanish, so the arc is reported
            // as a straight segment with radius 0, centered at the chord's midpoint.
            if (Mathf.Abs(denominator) < delta)
            {
                pCenter = point + pointToMid * 0.5f;
                pRadius = 0.0f;
                pAngle = 0.0f;
                return;
            }

            //
            // x = a / d
            //
            float x = Vector3.Dot(pointToMid, pointToMid) / denominator;

            pCenter = point + toCenter * x;

            float temporary = toCenter.magnitude;
            float radius = Mathf.Abs(x * temporary);

            float angle;

            if (radius < delta)
            {
                angle = 0.0f;
            }
            else
            {
                float reciprocalRadius = 1.0f / radius;

                // axis1 becomes the unit radius to point, and normPointToCenter becomes the unit
                // radius to the chord's far end, (point + chord − center)/radius.
                Vector3 normPointToCenter = point - pCenter;
                Vector3 axis1 = normPointToCenter * reciprocalRadius;
                normPointToCenter += pointToMid;
                normPointToCenter *= reciprocalRadius;

                float leftHand = Vector3.Dot(toCenter, pointToMid);

                // acos of the dot product of the two unit radii gives the angle between them, in
                // [0, π].
                angle =
                    Mathf.Acos(Vector3.Dot(axis1, normPointToCenter))
                    * Mathf.Sign(leftHand);
            }

            pRadius = radius;
            pAngle = angle;
        }

        // Estimate value with arc1 when fraction is less than one half
        // and otherwise use arc2
        //
        // @param arc1 Arc according to start point
        // @param arc2 Arc according to end point
        // @param frac Interpolation state of path [0, 1]
        public static Vector3 Interpolate(
            Arc arc1,
            Arc arc2,
            float frac
        )
        {
            Vector3 point = Vector3.zero;
            const float delta = 0.0001f;

            float totalLength = arc1.m_arcLen + arc2.m_arcLen;
            // frac is a share of the combined length, not of each arc. With arc lengths 2 and 6,
            // frac 0.5 gives position 4, which lands 2 into arc2 (arcAngle2 = 1/3).
            float position = frac * totalLength;

            if (position < arc1.m_arcLen)
            {
                // A near-zero-length arc returns only its start, center + axis1.
                if (arc1.m_arcLen < delta)
                {
                    point = arc1.m_center + arc1.m_axis1;
                }
                else
                {
                    float arcAngle = position / arc1.m_arcLen;

                    if (arc1.m_radius == 0.0f)
                    {
                        // For a straight arc, axis1 is half the chord pointing back to p1, so the
                        // factor runs from 1 to −1 and moves from p1 to m.
                        point = arc1.m_center +
                            (arc1.m_axis1 * (-arcAngle * 2.0f + 1.0f));
                    }
                    else
                    {
                        float angle = arc1.m_angle * arcAngle;
                        float c = Mathf.Sin(angle);
                        float d = Mathf.Cos(angle);
                        point = arc1.m_center + (arc1.m_axis1 * d);
                        point += arc1.m_axis2 * c;
                    }
                }
            }
            else
            {
                if (arc2.m_arcLen < delta)
                {
                    point = arc2.m_center + arc2.m_axis1;
                }
                else
                {
                    float arcAngle2 = (position - arc1.m_arcLen) / arc2.m_arcLen;
                    
                    if (arc2.m_radius == 0.0f)
                    {
                        // Here the factor runs from −1 to 1, moving from m to p2.
                        point = arc2.m_center +
                            (arc2.m_axis1 * (arcAngle2 * 2.0f - 1.0f));
                    }
                    else
                    {
                        // 1 − arcAngle2 takes the angle from m_angle down to 0, so the last sample
                        // is center + axis1, which is p2.
                        float angle = arc2.m_angle * (1.0f - arcAngle2);
                        float c = Mathf.Sin(angle);
                        float d = Mathf.Cos(angle);
                        point = arc2.m_center + (arc2.m_axis1 * d);
                        point += arc2.m_axis2 * c;
                    }
                }
            }
            return point;
        }
    }
}
