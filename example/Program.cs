// The start: the engine's part for a small scene, what a game calls, and what the agent does.
using System;
using System.Collections.Generic;
using System.Reflection;
using Undying;
using Undying.AI;
using UnityEngine;
using UnityEngine.AI;

// Walks one agent from the origin to (0, 0, 10) past an obstacle placed at (0, 0, 5) on its
// straight path, printing its state every 25 frames and its path gizmos at the end. Scene plays
// the engine: it builds objects, fills private fields by reflection and sends messages to objects
// in the order they were last added, so the agent's object hears each message first.
var scene = new Scene();
var agent = scene.AddAgent();
scene.AddObstacle(new Vector3(0, 0, 5));
var tracker = scene.Add<PositionTracker>(new GameObject("Tracker"));
Scene.Fill(agent, "drawPath", true);
scene.Send("Start");

agent.ObstacleAvoidanceEnable = true;
agent.SetDestination(new Vector3(0, 0, 10));
// The 400-frame cap ends the run if the agent never arrives; arrival ends it sooner because the
// engine snaps the agent onto its destination, making the remaining distance exactly 0.
for (int frame = 0; frame <= 400 && agent.GetRemainDistance() > 0; frame++)
{
    agent.UseDefaultSpeed();
    tracker.AddFrame(agent.transform.position);
    scene.Frame();
    if (frame % 25 == 0)
    {
        Console.WriteLine($"frame {frame}: position {agent.transform.position}, speed {agent.CurrentSpeed:F2}, remaining {agent.GetRemainDistance():F2}");
    }
}
Console.WriteLine($"arrived at {agent.transform.position}");
scene.Send("OnDrawGizmosSelected");
agent.StopMove();

/// <summary>The engine's part: fills serialized fields as its loader would and sends its messages.</summary>
public class Scene
{
    private readonly List<GameObject> objects = new List<GameObject>();

    /// <summary>
    /// Gives the speed by remaining distance: 3 or more units left gives 3, and with the engine's
    /// linear evaluation 1.5 left gives 1 + 2 × 1.5 / 3 = 2.
    /// </summary>
    public static readonly AnimationCurve SpeedCurve = new AnimationCurve(new Keyframe(0, 1), new Keyframe(3, 3), new Keyframe(100, 3));

    public static void Fill(object component, string field, object value)
    {
        component.GetType().GetField(field, BindingFlags.Instance | BindingFlags.NonPublic).SetValue(component, value);
    }

    public T Add<T>(GameObject gameObject) where T : Component, new()
    {
        objects.Remove(gameObject);
        objects.Add(gameObject);
        return gameObject.AddComponent<T>();
    }

    public ObstacleAvoidanceAgent AddAgent()
    {
        var gameObject = new GameObject("Agent");
        var navMeshAgent = Add<NavMeshAgent>(gameObject);
        var obstacle = Add<DynamicObstacle>(gameObject);
        var agent = Add<ObstacleAvoidanceAgent>(gameObject);
        Fill(agent, "navMeshAgent", navMeshAgent);
        Fill(agent, "speedCurve", SpeedCurve);
        Fill(agent, "obstacle", obstacle);
        return agent;
    }

    public DynamicObstacle AddObstacle(Vector3 position)
    {
        var gameObject = new GameObject("Obstacle");
        gameObject.transform.position = position;
        return Add<DynamicObstacle>(gameObject);
    }

    public void Send(string message)
    {
        objects.ForEach(gameObject => gameObject.SendMessage(message));
    }

    public void Frame()
    {
        Send("Update");
        Send("FixedUpdate");
    }
}
