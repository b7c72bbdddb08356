// Small working replacement for the ML-Agents package: an agent that takes decisions in Heuristic Only mode.
using System.Collections.Generic;
using UnityEngine;
using Unity.MLAgents.Actuators;
using Unity.MLAgents.Sensors;

namespace Unity.MLAgents
{
    public class Agent : MonoBehaviour
    {
        float reward;
        public int StepCount { get; private set; }
        public void AddReward(float increment) => reward += increment;
        public float GetCumulativeReward() => reward;

        public void EndEpisode()
        {
            Debug.Log($"{gameObject.name} episode ended, cumulative reward {reward}");
            reward = 0;
            StepCount = 0;
            OnEpisodeBegin();
        }

        /// <summary>
        /// Unlike ML-Agents, whose RequestDecision returns nothing and leaves the decision to a
        /// later Academy step, this stub collects observations, runs Heuristic and applies the
        /// action at once, then returns the observations.
        /// </summary>
        public List<float> RequestDecision()
        {
            StepCount++;
            var sensor = new VectorSensor();
            CollectObservations(sensor);
            var actions = new ActionBuffers(new int[1]);
            Heuristic(actions);
            OnActionReceived(actions);
            return sensor.Observations;
        }

        public virtual void OnEpisodeBegin() { }
        public virtual void CollectObservations(VectorSensor sensor) { }
        public virtual void OnActionReceived(ActionBuffers actions) { }
        public virtual void Heuristic(in ActionBuffers actionsOut) { }
    }
}

namespace Unity.MLAgents.Sensors
{
    public class VectorSensor
    {
        public readonly List<float> Observations = new();
        public void AddObservation(float observation) => Observations.Add(observation);
    }

    public class GridSensorComponent : MonoBehaviour { }
}

namespace Unity.MLAgents.Actuators
{
    public record ActionBuffers(int[] DiscreteActions);
}
