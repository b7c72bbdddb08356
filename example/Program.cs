// The start: builds a small maze and plays it as Unity's Play mode does with Behavior Type set to Heuristic Only.
using System;
using UnityEngine;
using Unity.MLAgents.Sensors;

// Each cube gets a BoxCollider, which the stub Physics treats as a unit cube centred on position
// for raycasts and contacts.
GameObject Cube(string name, string tag, Vector3 position)
{
    var cube = new GameObject(name) { tag = tag };
    cube.transform.localPosition = position;
    cube.AddComponent<BoxCollider>();
    return cube;
}

Cube("Wall", "Wall", new Vector3(-4, 1, 5));
Cube("Wall", "Wall", new Vector3(-4, 1, 4));
Cube("Wall", "Wall", new Vector3(-2, 1, 4));
var anchor = new GameObject("SensorAnchor");
anchor.AddComponent<GridSensorComponent>();
var body = Cube("Agent", "Untagged", new Vector3(-5, 1, 5));
body.AddComponent<Rigidbody>();
var agent = body.AddComponent<AgentMovement>();
agent.Goal = Cube("Goal", "Goal", new Vector3(-3, 1, 5));
agent.SensorAnchor = anchor;

// Start runs on every body component that declares it, before the first episode begins.
body.SendMessage("Start");
agent.OnEpisodeBegin();
for (string line; (line = Console.ReadLine()) != null;)
{
    var key = line.Trim().ToUpperInvariant();
    Input.Held.Clear();
    // The length check keeps substrings such as "WA", which Contains accepts, away from
    // Enum.Parse.
    if (key.Length == 1 && "WASD".Contains(key))
        Input.Held.Add(Enum.Parse<KeyCode>(key));
    var observations = agent.RequestDecision();
    // Physics runs after the move, so a new overlap caused by this move is reported as
    // OnCollisionEnter.
    body.SendMessage("FixedUpdate");
    Physics.Simulate(0.02f);
    Console.WriteLine($"observations [{string.Join(", ", observations)}] cell {agent.transform.localPosition} reward {agent.GetCumulativeReward()}");
}
