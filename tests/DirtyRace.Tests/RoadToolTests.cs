/*
 * Checks the road and placement tools in isolation: biarc and Bezier curves against positions
 * worked out by hand, the pop order of the path search heap, sorting of segment controls, welding
 * of mesh points in hash sets, the object placer and terrain helpers, and how road signs react to
 * hits and resets. Tests that need GameObjects create them and destroy them at the end. Near
 * compares vectors by the length of their difference.
 */
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using JALVIVIK.DirtyRace;
using JALVIVIK.ProRoadObsolete;
using UnityEngine;
using Xunit;

public class RoadToolTests
{
    /// <summary>
    /// Passes when the distance is under the tolerance, 0.001 by default, and names both vectors
    /// when it is not.
    /// </summary>
    static void Near(Vector3 expected, Vector3 actual, float tolerance = 0.001f) =>
        Assert.True((expected - actual).magnitude < tolerance, $"expected {expected}, got {actual}");

    [Fact]
    public void BiarcOfAQuarterTurnFollowsTheCircle()
    {
        // From (0,0,0) heading +z to (10,0,10) heading +x: a quarter of the circle round (10,0,0).
        BiarcInterpolation.ComputeArcs(out var arc1, out var arc2,
            Vector3.zero, Vector3.forward, new Vector3(10f, 0f, 10f), Vector3.right);

        // A quarter circle of radius 10 is 10·π/2 = 5π ≈ 15.708 long, for the two arcs together.
        Assert.Equal(5f * Mathf.PI, arc1.m_arcLen + arc2.m_arcLen, 3);
        Near(Vector3.zero, BiarcInterpolation.Interpolate(arc1, arc2, 0f));
        Near(new Vector3(10f, 0f, 10f), BiarcInterpolation.Interpolate(arc1, arc2, 1f));
        // The parameter runs evenly along the arc: t = 0.5 lands at 45° round the centre, about
        // (2.929, 0, 7.071), and t = 0.25 and 0.75 land 22.5° in from either end.
        Near(new Vector3(10f - 10f * Mathf.Cos(Mathf.PI / 4f), 0f, 10f * Mathf.Sin(Mathf.PI / 4f)), BiarcInterpolation.Interpolate(arc1, arc2, 0.5f));
        float a = Mathf.PI / 8f;
        Near(new Vector3(10f - 10f * Mathf.Cos(a), 0f, 10f * Mathf.Sin(a)), BiarcInterpolation.Interpolate(arc1, arc2, 0.25f));
        Near(new Vector3(10f - 10f * Mathf.Sin(a), 0f, 10f * Mathf.Cos(a)), BiarcInterpolation.Interpolate(arc1, arc2, 0.75f));
    }

    [Fact]
    public void BiarcHandlesStraightSideStepAndCoincidentPoints()
    {
        // Tangents along the segment: a straight line.
        BiarcInterpolation.ComputeArcs(out var a1, out var a2, Vector3.zero, Vector3.right, new Vector3(10f, 0f, 0f), Vector3.right);
        // On a straight run of 10 units, t = 0.25 and 0.75 fall at x = 2.5 and x = 7.5.
        Near(new Vector3(2.5f, 0f, 0f), BiarcInterpolation.Interpolate(a1, a2, 0.25f));
        Near(new Vector3(7.5f, 0f, 0f), BiarcInterpolation.Interpolate(a1, a2, 0.75f));

        // Same heading, end beside the start: two half circles meeting half way.
        BiarcInterpolation.ComputeArcs(out a1, out a2, Vector3.zero, Vector3.right, new Vector3(0f, 0f, 10f), Vector3.right);
        // Each half circle has radius 2.5, a quarter of the 10-unit side step, so the first arc is
        // 2.5π ≈ 7.854 long and the joint is at (0, 0, 5).
        Assert.Equal(Mathf.PI * 2.5f, a1.m_arcLen, 3);
        Near(new Vector3(0f, 0f, 5f), BiarcInterpolation.Interpolate(a1, a2, 0.5f));
        Near(new Vector3(0f, 0f, 10f), BiarcInterpolation.Interpolate(a1, a2, 1f));

        // Start and end in one place: no length, the point itself.
        var p = new Vector3(3f, 1f, 4f);
        // The differing tangents do not matter when both points coincide: the total length is
        // exactly 0.
        BiarcInterpolation.ComputeArcs(out a1, out a2, p, Vector3.right, p, Vector3.forward);
        Assert.Equal(0f, a1.m_arcLen + a2.m_arcLen);
        Near(p, BiarcInterpolation.Interpolate(a1, a2, 0.5f));

        // A U-turn whose second arc has no length ends at the end point.
        BiarcInterpolation.ComputeArcs(out a1, out a2, Vector3.zero, Vector3.right, new Vector3(10f, 0f, 0f), Vector3.left);
        Near(new Vector3(10f, 0f, 0f), BiarcInterpolation.Interpolate(a1, a2, 1f));
    }

    [Fact]
    public void BezierRunsThroughItsFourPoints()
    {
        var curve = new GameObject("Bezier").AddComponent<Bezier>();
        var at = new[] { Vector3.zero, new Vector3(0f, 0f, 10f), new Vector3(10f, 0f, 10f), new Vector3(10f, 0f, 0f) };
        curve.points = at.Select(p =>
        {
            var t = new GameObject("P").transform;
            t.SetParent(curve.transform);
            t.position = p;
            return t;
        }).ToArray();
        PlayerLoop.Frame(0.02f);

        Near(at[0], curve.Evaluate(0f));
        Near(at[3], curve.Evaluate(1f));
        // The midpoint of the cubic is (P0 + 3P1 + 3P2 + P3)/8, so x = (0 + 0 + 30 + 10)/8 = 5 and
        // z = (0 + 30 + 30 + 0)/8 = 7.5.
        Near(new Vector3(5f, 0f, 7.5f), curve.Evaluate(0.5f));
        Object.Destroy(curve.gameObject);
    }

    [Fact]
    public void PathNodesPopCheapestEstimateFirst()
    {
        Node N(float cost, float predict)
        {
            var n = new GameObject("Node").AddComponent<Node>();
            n.cost = cost;
            n.predict = predict;
            return n;
        }
        // Cost plus predict gives far 10, mid 6, near 3 and next 4.
        var far = N(0f, 10f);
        var mid = N(5f, 1f);
        var near = N(1f, 2f);
        var next = N(2f, 2f);
        var open = new MinHeap<Node>();
        foreach (var n in new[] { far, mid, near, next }) open.Add(n);

        // Nodes pop by that sum, not by cost alone: near (3), next (4), mid (6), far (10).
        Assert.Equal(new[] { near, next, mid, far }, Enumerable.Range(0, 4).Select(_ => open.Pop()));
        var tie = N(1f, 3f);
        // Cost 1 plus predict 3 makes 4, the same as next, so the comparison gives 0 even though
        // the costs differ.
        Assert.Equal(0, tie.CompareTo(next));
        foreach (var n in new[] { far, mid, near, next, tie }) Object.Destroy(n.gameObject);
    }

    [Fact]
    public void SegmentControlsSortAlongTheRoad()
    {
        var controls = new List<SegmentControl> { new SegmentControl(0.75f, 1), new SegmentControl(0.25f, 2), new SegmentControl(0.5f, 3) };
        controls.Sort(new SegmentControlComparer());
        // The controls end up ordered by position, 0.25, 0.5 and 0.75, so their types read 2, 3,
        // 1.
        Assert.Equal(new[] { 2, 3, 1 }, controls.Select(c => c.type));
    }

    [Fact]
    public void MeshPointsWeldOnlyWhenVertexNormalAndUvMatch()
    {
        var v = new Vector3(1f, 2f, 3f);
        // The first two points match in vertex, normal and uv and weld into one entry; a different
        // uv keeps the third apart, which leaves 2.
        var road = new HashSet<MPoint> { new MPoint(v, Vector3.up, Vector2.zero), new MPoint(v, Vector3.up, Vector2.zero), new MPoint(v, Vector3.up, Vector2.one) };
        Assert.Equal(2, road.Count);
        Assert.False(new MPoint(v, Vector3.up, Vector2.zero).Equals(null));

        // The AreaCloner point is a separate type; in it a different normal alone keeps two points
        // apart.
        var area = new HashSet<JALVIVIK.AreaCloner.MPoint>
        {
            new JALVIVIK.AreaCloner.MPoint(v, Vector3.up, Vector2.zero),
            new JALVIVIK.AreaCloner.MPoint(v, Vector3.up, Vector2.zero),
            new JALVIVIK.AreaCloner.MPoint(v, Vector3.down, Vector2.zero),
        };
        Assert.Equal(2, area.Count);
    }

    [Fact]
    public void ObjPlacerLineSetsUpMarkersObjectsAndItsLegacyLayer()
    {
        var post = new GameObject("Post");
        var go = new GameObject("Line");
        // The object stays inactive until input and scale are set, so the component's setup, which
        // runs on activation, already sees them.
        go.SetActive(false);
        var line = go.AddComponent<ObjPlacerLine>();
        line.input = post;
        line.objectScale = new Vector3(2f, 2f, 2f);
        go.SetActive(true);

        // Activation leaves two markers 10 units either side along local x, an Objects child, and
        // a single layer holding the input object and its scale.
        Assert.Equal(2, line.markers.childCount);
        Near(new Vector3(-10f, 0f, 0f), line.markers.GetChild(0).localPosition);
        Near(new Vector3(10f, 0f, 0f), line.markers.GetChild(1).localPosition);
        Assert.NotNull(go.transform.Find("Objects"));
        var layer = Assert.Single(line.layers);
        Assert.Same(post, layer.sourceObject);
        Assert.Equal(new Vector3(2f, 2f, 2f), layer.scale);
        Object.Destroy(go);
        Object.Destroy(post);
    }

    [Fact]
    public void GroundIsTheTerrainUnderThePointOrThePointItself()
    {
        var ground = new GameObject("Terrain");
        // The terrain stands at height 5, and a point above it takes that height; the point at
        // negative x comes back unchanged, with its own height of 50.
        ground.transform.position = new Vector3(0f, 5f, 0f);
        ground.AddComponent<Terrain>();
        try
        {
            var above = new Vector3(10f, 50f, 20f);
            Assert.Equal(new Vector3(10f, 5f, 20f), TerrainTools.GetGroundPosition(above));
            Assert.Equal(5f, TerrainTools.GetGroundHeight(above));

            var beside = new Vector3(-10f, 50f, 20f);
            Assert.Equal(beside, TerrainTools.GetGroundPosition(beside));
            Assert.Equal(50f, TerrainTools.GetGroundHeight(beside));
        }
        finally { Object.Destroy(ground); }
    }

    [Fact]
    public void RoadSignFallsOnlyWhenACarBodyHitsItHard()
    {
        var go = new GameObject("Sign");
        var body = go.AddComponent<Rigidbody>();
        var sign = go.AddComponent<RoadSign>();
        // Adding RoadSign leaves the body kinematic, without gravity and with mass 10.
        Assert.True(body.isKinematic);
        Assert.False(body.useGravity);
        Assert.Equal(10f, body.mass);

        var car = new GameObject("body").AddComponent<BoxCollider>();
        var wheel = new GameObject("wheel").AddComponent<BoxCollider>();
        // Physics reports nothing here: deliver the message as the engine would.
        void Hit(Collider by, float force) => typeof(RoadSign).GetMethod("OnCollisionEnter", BindingFlags.Instance | BindingFlags.NonPublic)
            .Invoke(sign, new object[] { new Collision { collider = by, impulse = new Vector3(0f, 0f, force * Time.fixedDeltaTime) } });
        // A hit from body at 15000 and one from wheel at 30000 both leave the sign standing; only
        // body at 30000 makes it fall under gravity.
        Hit(car, 15000f);
        Hit(wheel, 30000f);
        Assert.True(body.isKinematic);
        Hit(car, 30000f);
        Assert.False(body.isKinematic);
        Assert.True(body.useGravity);
        foreach (var o in new Object[] { go, car.gameObject, wheel.gameObject }) Object.Destroy(o);
    }

    [Fact]
    public void RoadSignResetStandsItBackWhereItWas()
    {
        var go = new GameObject("Sign");
        // Reset(true) returns the sign to this position, which was set before RoadSign was added.
        go.transform.position = new Vector3(5f, 0f, 5f);
        var body = go.AddComponent<Rigidbody>();
        var sign = go.AddComponent<RoadSign>();
        body.isKinematic = false;
        go.transform.SetPositionAndRotation(new Vector3(7f, -1f, 5f), Quaternion.Euler(90f, 0f, 0f));

        // Reset(false) only makes the body kinematic again and leaves the sign where it lies;
        // Reset(true) also restores the first position and an upright rotation.
        sign.Reset(false);
        Assert.True(body.isKinematic);
        Near(new Vector3(7f, -1f, 5f), go.transform.position);

        sign.Reset(true);
        Near(new Vector3(5f, 0f, 5f), go.transform.position);
        Assert.True(Quaternion.Angle(Quaternion.identity, go.transform.rotation) < 0.01f);
        Object.Destroy(go);
    }
}
