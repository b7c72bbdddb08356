/*
 * xUnit tests that build a new scene for each case, drive AgentMovement one decision at a time
 * with chosen keys held, and check rewards, positions, observations and the console log. Scene
 * empties the shared GameObject.Scene list and sends console output and errors to this test's
 * StringWriter. It then calls Start and OnEpisodeBegin, in that order. Step only makes a decision,
 * so physics runs only where a test calls Physics.Simulate itself.
 */
using System;
using System.IO;
using UnityEngine;
using Xunit;

public class AgentMovementTests
{
    static readonly Vector3 Start = new(-5, 1, 5);
    readonly StringWriter log = new();

    static GameObject Cube(string tag, Vector3 position)
    {
        var cube = new GameObject(tag) { tag = tag };
        cube.transform.localPosition = position;
        cube.AddComponent<BoxCollider>();
        return cube;
    }

    /// <summary>
    /// Walls are created first and in the given order, and that order is the order of the walls in
    /// FindGameObjectsWithTag and in the observations.
    /// </summary>
    AgentMovement Scene(Vector3 goal, params Vector3[] walls)
    {
        GameObject.Scene.Clear();
        Console.SetOut(log);
        Console.SetError(log);
        foreach (var wall in walls)
            Cube("Wall", wall);
        var body = Cube("Agent", Start);
        body.AddComponent<Rigidbody>();
        var agent = body.AddComponent<AgentMovement>();
        agent.Goal = Cube("Goal", goal);
        body.SendMessage("Start");
        agent.OnEpisodeBegin();
        return agent;
    }

    /// <summary>
    /// Holds exactly the given keys (none for a plain step) and returns the reward added by this
    /// decision; if the decision ends the episode, the total has been reset and the difference is
    /// no longer the step reward.
    /// </summary>
    static float Step(AgentMovement agent, params KeyCode[] keys)
    {
        Input.Held.Clear();
        Input.Held.UnionWith(keys);
        var before = agent.GetCumulativeReward();
        agent.RequestDecision();
        return agent.GetCumulativeReward() - before;
    }

    [Fact]
    public void StartTakesEveryWallAndGoesOnWithoutSensorAnchor()
    {
        // Scene never sets SensorAnchor, so the second Start must still rebuild Walls from both
        // Wall-tagged cubes and log both messages.
        var agent = Scene(new Vector3(5, 0, 5), new Vector3(0, 1, 0), new Vector3(2, 1, 0));
        agent.Walls = new GameObject[0];
        agent.gameObject.SendMessage("Start");
        Assert.Equal(2, agent.Walls.Length);
        Assert.Contains("GridSensorComponent 未找到！", log.ToString());
        Assert.Contains("sensorAnchor 未設置！", log.ToString());
    }

    [Fact]
    public void OnEpisodeBeginResetsPositionVelocitiesAndVisits()
    {
        var agent = Scene(new Vector3(5, 0, 5));
        var body = agent.GetComponent<Rigidbody>();
        Step(agent);
        Step(agent, KeyCode.D);
        body.velocity = body.angularVelocity = Vector3.right;
        agent.OnEpisodeBegin();
        Assert.Equal((Start, Vector3.zero, Vector3.zero), (agent.transform.localPosition, body.velocity, body.angularVelocity));
        // The first Step already stood on Start, so -0.05 here instead of a revisit's -0.55 shows
        // the reset cleared the visited cells.
        Assert.Equal(-0.05f, Step(agent), 4);
    }

    [Fact]
    public void DecisionObservesAgentGoalAndWalls()
    {
        var agent = Scene(new Vector3(-3, 0, 2), new Vector3(-4, 1, 5), new Vector3(0, 1, -1));
        // Values come in x, z pairs: agent, goal, then each wall.
        Assert.Equal(new[] { -5f, 5, -3, 2, -4, 5, 0, -1 }, agent.RequestDecision());
    }

    [Theory]
    [InlineData(KeyCode.D, -4, 5)]
    [InlineData(KeyCode.A, -6, 5)]
    [InlineData(KeyCode.W, -5, 6)]
    [InlineData(KeyCode.S, -5, 4)]
    public void KeyMovesOneCellForAStepPenalty(KeyCode key, float x, float z)
    {
        // The goal lies 10 below Start, so any one-cell move raises the distance to sqrt(101),
        // about 10.05, and earns no nearing bonus.
        var agent = Scene(new Vector3(-5, -9, 5));
        Assert.Equal(-0.05f, Step(agent, key), 4);
        Assert.Equal(new Vector3(x, 1, z), agent.transform.localPosition);
    }

    [Fact]
    public void StepRulesForWallsRevisitsAndNearingTheGoal()
    {
        var agent = Scene(new Vector3(-5, 1, 9), new Vector3(-4, 1, 5));
        // D aims at the wall at (-4,1,5): -1 and no move.
        Assert.Equal(-1f, Step(agent, KeyCode.D), 4);
        Assert.Equal(Start, agent.transform.localPosition);
        // The first stay costs only the step; the second adds -0.5 for revisiting Start.
        Assert.Equal(-0.05f, Step(agent), 4);
        Assert.Equal(-0.55f, Step(agent), 4);
        // Each W cuts the distance to (-5,1,9) by 1, first 4 to 3 and then 3 to 2, onto an
        // unvisited cell: -0.05 + 0.5 = 0.45.
        Assert.Equal(0.45f, Step(agent, KeyCode.W), 4);
        Assert.Equal(0.45f, Step(agent, KeyCode.W), 4);
    }

    [Fact]
    public void TouchingTheGoalRewardsAndStartsANewEpisode()
    {
        var agent = Scene(new Vector3(-4, 1, 5), new Vector3(-3, 1, 5));
        // Touching a Wall-tagged object adds no reward.
        agent.gameObject.SendMessage("OnCollisionEnter", new Collision { gameObject = GameObject.FindGameObjectsWithTag("Wall")[0] });
        Assert.Equal(0f, agent.GetCumulativeReward());
        Step(agent, KeyCode.D);
        // The agent now shares the goal's cell, while the wall at (-3,1,5) is exactly 1 away,
        // which Overlap does not count.
        Physics.Simulate(0.02f);
        Assert.Contains("cumulative reward 100.45", log.ToString());
        Assert.Equal((Start, 0), (agent.transform.localPosition, agent.StepCount));
    }

    [Fact]
    public void ThirtySixthDecisionCostsTenAndStartsANewEpisode()
    {
        var agent = Scene(new Vector3(5, 0, 5));
        for (var i = 0; i < 35; i++)
            Step(agent);
        Assert.Equal(35, agent.StepCount);
        Assert.DoesNotContain("-10reward", log.ToString());
        // The 36th plain step costs -0.05, plus -0.5 for revisiting Start, plus -10. The total
        // must be read from EndEpisode's log, because the reset zeroes it.
        var reward = agent.GetCumulativeReward() - 0.05f - 0.5f - 10;
        Step(agent);
        Assert.Contains($"cumulative reward {reward}", log.ToString());
        Assert.Equal(0, agent.StepCount);
    }
}
