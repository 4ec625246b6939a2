/*
 * Tests an ObstacleAvoidanceAgent driven through the example's Scene: arrival, the speed curve,
 * avoidance, the movement switches, logging, gizmos and the position tracker. Each test gets a
 * fresh instance whose constructor empties the shared obstacle list, adds an agent, captures
 * console output and sends Start, in that order. Walk repeats the example's per-frame step and
 * reports the closest approach to a watched point.
 */
using System;
using System.IO;
using System.Reflection;
using MLSpace;
using Undying;
using Undying.AI;
using UnityEngine;
using UnityEngine.AI;
using Xunit;

// ObstacleManager.obstacles is shared by every test.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

public class JobTests
{
    private readonly Scene scene = new Scene();
    private readonly ObstacleAvoidanceAgent agent;
    private readonly StringWriter log = new StringWriter();

    public JobTests()
    {
        // The static list outlives each test instance, so without this, obstacles from earlier
        // tests would still steer this agent; it comes before AddAgent so the agent's own obstacle
        // stays registered.
        ObstacleManager.obstacles.Clear();
        agent = scene.AddAgent();
        // Everything printed from Start onward lands in log, and the gizmo test compares the whole
        // log.
        Console.SetOut(log);
        scene.Send("Start");
    }

    /// <summary>
    /// Sets the speed, then sends Update and FixedUpdate, and measures the distance to watch (the
    /// origin by default) after each frame; zero frames give float.MaxValue.
    /// </summary>
    private float Walk(int frames, Vector3 watch = default)
    {
        float closest = float.MaxValue;
        for (int i = 0; i < frames; i++)
        {
            agent.UseDefaultSpeed();
            scene.Frame();
            closest = Math.Min(closest, (agent.transform.position - watch).magnitude);
        }
        return closest;
    }

    [Fact]
    public void WalksToTheDestinationAndStops()
    {
        agent.SetDestination(new Vector3(0, 0, 10));
        // 300 frames of 0.02 s give 6 s; at speed 3 for the first 7 units and at least 1 over the
        // last 3, the trip takes at most 7 / 3 + 3 ≈ 5.3 s.
        Walk(300);
        Assert.Equal(0, agent.GetRemainDistance());
        Assert.Equal(10, agent.transform.position.z, 3);

        agent.StopMove();
        Assert.Empty(agent.NativeAgent.path.corners);
    }

    [Fact]
    public void SetDestinationOnADisabledNavMeshAgentIsSkipped()
    {
        agent.NativeAgent.enabled = false;
        agent.SetDestination(new Vector3(0, 0, 10));
        Assert.Empty(agent.NativeAgent.path.corners);
    }

    [Fact]
    public void SpeedComesFromTheCurveOverTheRemainingDistanceCappedAt100()
    {
        Scene.Fill(agent, "speedCurve", new AnimationCurve(new Keyframe(0, 0), new Keyframe(250, 25)));
        agent.SetDestination(new Vector3(0, 0, 250));
        agent.UseDefaultSpeed();
        // This curve gives a tenth of the distance: the real 250 left is capped to 100 before the
        // curve is read, giving 10, and GetRemainDistance reports the capped value.
        Assert.Equal(10, agent.TargetSpeed, 3);
        Assert.Equal(100, agent.GetRemainDistance());
        scene.Frame();
        // CurrentSpeed follows only once a frame's FixedUpdate has sampled the velocity.
        Assert.Equal(10, agent.CurrentSpeed, 3);

        agent.SetDestination(agent.transform.position + new Vector3(0, 0, 50));
        agent.UseDefaultSpeed();
        Assert.Equal(5, agent.TargetSpeed, 3);
        agent.NativeAgent.pathPending = true;
        agent.UseDefaultSpeed();
        Assert.Equal(0, agent.TargetSpeed);

        agent.TargetSpeed = float.NaN;
        Assert.Equal(0, agent.TargetSpeed);
    }

    [Theory]
    [InlineData(true)]
    [InlineData(false)]
    public void AvoidanceSteersRoundRegisteredObstacles(bool avoid)
    {
        scene.AddObstacle(new Vector3(0, 0, 5));
        agent.ObstacleAvoidanceEnable = avoid;
        agent.SetDestination(new Vector3(0, 0, 10));
        // The straight path runs through the obstacle, so without avoidance the agent passes
        // within one 0.06 step of it; with avoidance it keeps more than 1 unit away and still
        // arrives.
        Assert.Equal(avoid, Walk(400, new Vector3(0, 0, 5)) > 1);
        Assert.Equal(0, agent.GetRemainDistance());
    }

    [Fact]
    public void ADisabledDynamicObstacleLeavesTheManagerAndIsNotAvoided()
    {
        DynamicObstacle obstacle = scene.AddObstacle(new Vector3(0, 0, 5));
        Assert.Contains(obstacle, ObstacleManager.obstacles);
        obstacle.enabled = false;
        Assert.DoesNotContain(obstacle, ObstacleManager.obstacles);

        // Neither it nor the agent's own obstacle bends the path.
        agent.ObstacleAvoidanceEnable = true;
        agent.SetDestination(new Vector3(0, 0, 10));
        // Steps of 0.06 bring a straight walk to about z = 4.98, 0.02 from the point, well under
        // 0.1.
        Assert.InRange(Walk(400, new Vector3(0, 0, 5)), 0f, 0.1f);
    }

    [Fact]
    public void MoveEnableAndUpdatePositionHoldTheAgent()
    {
        agent.SetDestination(new Vector3(0, 0, 10));
        Walk(10);
        agent.MoveEnable = false;
        Assert.Equal(0, agent.NativeAgent.velocity.magnitude);
        Vector3 held = agent.transform.position;
        Walk(10);
        Assert.Equal(held, agent.transform.position);

        agent.MoveEnable = true;
        // With updatePosition off, the engine no longer moves the transform, so the position holds
        // although movement is enabled again.
        agent.UpdatePosition = false;
        Walk(10);
        Assert.Equal(held, agent.transform.position);

        agent.UpdatePosition = true;
        Walk(10);
        Assert.NotEqual(held, agent.transform.position);
    }

    [Fact]
    public void RotationReachesTheNavMeshAgentAndMovesAreLogged()
    {
        agent.RotateSpeed = 90;
        Scene.Fill(agent, "printSpeed", true);
        Scene.Fill(agent, "printDeltaMove", true);
        agent.SetDestination(new Vector3(0, 0, 10));
        Walk(1);
        // 3 is the curve's value with more than 3 units left; the 0.06 move along z is that speed
        // times deltaTime 0.02.
        Assert.Contains("speed: 3", log.ToString());
        Assert.Contains("deltaMove: (0.00, 0.00, 0.06)", log.ToString());
        Assert.Equal(90, agent.NativeAgent.angularSpeed);
        Assert.True(agent.NativeAgent.updateRotation);

        Scene.Fill(agent, "forceDisableRotate", true);
        Walk(1);
        Assert.False(agent.NativeAgent.updateRotation);
    }

    [Fact]
    public void ObstacleCollisionEnableIsTrueOnlyForMediumQualityAvoidance()
    {
        agent.ObstacleCollisionEnable = true;
        Assert.True(agent.ObstacleCollisionEnable);
        agent.ObstacleCollisionEnable = false;
        Assert.Equal(ObstacleAvoidanceType.NoObstacleAvoidance, agent.NativeAgent.obstacleAvoidanceType);
        Assert.False(agent.ObstacleCollisionEnable);
        agent.NativeAgent.obstacleAvoidanceType = ObstacleAvoidanceType.LowQualityObstacleAvoidance;
        Assert.False(agent.ObstacleCollisionEnable);
    }

    [Fact]
    public void VelocityIsSampledInFixedUpdate()
    {
        agent.NativeAgent.velocity = new Vector3(3, 0, 4);
        // Setting the engine velocity alone changes nothing until FixedUpdate samples it; 3 and 4
        // across give a speed of 5.
        Assert.Equal(0, agent.CurrentSpeed);
        scene.Send("FixedUpdate");
        Assert.Equal(5, agent.CurrentSpeed, 3);
        Assert.Equal(3, agent.Velocity.x);
    }

    [Fact]
    public void GizmosDrawThePathCornersAndTheVelocity()
    {
        Scene.Fill(agent, "drawPath", true);
        Scene.Fill(agent, "drawCurrentVelocity", true);
        agent.SetDestination(new Vector3(0, 0, 10));
        Walk(1);
        scene.Send("OnDrawGizmosSelected");
        // The path line runs from the last corner back to the start at the origin, and the second
        // spans the 3-unit velocity along z.
        Assert.Equal("Gizmos.DrawLine (0.00, 0.00, 10.00) -> (0.00, 0.00, 0.00)\nGizmos.DrawLine (0.00, 0.00, 0.00) -> (0.00, 0.00, 3.00)\n", log.ToString());
    }

    [Fact]
    public void PositionTrackerKeepsTheLast60PositionsOldestFirst()
    {
        var tracker = scene.Add<PositionTracker>(new GameObject("Tracker"));
        var markers = (GameObject[])typeof(PositionTracker).GetField("objects", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(tracker);
        Assert.Equal("Frame 59", markers[59].name);

        tracker.AddFrame(new Vector3(1, 0, 0));
        // Each new position goes to the last marker while earlier ones shift down; untouched
        // markers stay at the origin.
        Assert.Equal(Vector3.zero, markers[58].transform.position);
        Assert.Equal(1, markers[59].transform.position.x);

        for (int i = 2; i <= 61; i++)
        {
            tracker.AddFrame(new Vector3(i, 0, 0));
        }
        // 61 positions in all leave the last 60, 2 through 61, oldest first.
        Assert.Equal(2, markers[0].transform.position.x);
        Assert.Equal(61, markers[59].transform.position.x);
    }
}
