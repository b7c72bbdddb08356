/*
 * Trains a grid-walking agent with Unity ML-Agents to reach a goal object while avoiding
 * Wall-tagged objects. OnEpisodeBegin resets the agent's position, the distance baseline and the
 * set of visited cells. CollectObservations feeds in the coordinates of the agent, the goal and
 * each wall. OnActionReceived moves the transform one step unless a raycast hits a wall, then
 * scores the step with penalties and a distance reward. An episode ends either when the agent
 * collides with the Goal or when the step limit is reached.
 */
using UnityEngine;
using Unity.MLAgents;
using Unity.MLAgents.Sensors;
using System.Collections.Generic;
using Unity.MLAgents.Actuators;

public class AgentMovement : Agent
{
    public GameObject Goal;
    public GameObject[] Walls;
    public float moveDistance = 1.0f;
    private Rigidbody playerRigidbody;
    private float moveX;
    private float moveZ;
    private float previousDistanceToGoal;
    public GameObject SensorAnchor;
    private GridSensorComponent sensorComponent;
    private HashSet<Vector3> visitedPositions;

    void Start()
    {
        Debug.Log("Start 方法正在執行...");
        playerRigidbody = GetComponent<Rigidbody>();
        // Replaces whatever was set in the inspector. The observation vector holds 4 values plus 2
        // per wall found here, so adding or removing Wall-tagged objects changes its length.
        Walls = GameObject.FindGameObjectsWithTag("Wall");
        Time.timeScale = 1.0f;  // 将时间尺度恢复到正常值 1.0

        // 获取 GridSensorComponent
        sensorComponent = SensorAnchor != null ? SensorAnchor.GetComponent<GridSensorComponent>() : null;
        if (sensorComponent == null)
        {
            Debug.LogError("GridSensorComponent 未找到！");
        }
        else
        {
            Debug.Log("GridSensorComponent 初始化成功！");
        }
        if (SensorAnchor == null)
        {
            Debug.LogError("sensorAnchor 未設置！");
        }
        else
        {
            Debug.Log("sensorAnchor 設置成功，名字為：" + SensorAnchor.name);
        }

        // Created here and emptied in OnEpisodeBegin. It stores every position stepped onto in the
        // current episode.
        visitedPositions = new HashSet<Vector3>();
    }

    void FixedUpdate()
    {
        Vector3 moveDirection = new Vector3(moveX, 0, moveZ) * moveDistance;
        playerRigidbody.MovePosition(playerRigidbody.position + moveDirection);
    }

    public override void OnEpisodeBegin()
    {
        // Clears leftover physics motion so the teleport below starts the episode from rest.
        playerRigidbody.velocity = Vector3.zero;
        playerRigidbody.angularVelocity = Vector3.zero;

        transform.localPosition = new Vector3(-5, 1f, 5);

        // Baseline for the first step's distance reward. Without it, the comparison would use the
        // value left over from the last episode.
        previousDistanceToGoal = Vector3.Distance(transform.localPosition, Goal.transform.localPosition);

        visitedPositions.Clear();
    }

    public override void CollectObservations(VectorSensor sensor)
    {
        // 添加代理人的位置
        sensor.AddObservation(transform.localPosition.x);
        sensor.AddObservation(transform.localPosition.z);

        // 添加目標位置
        sensor.AddObservation(Goal.transform.localPosition.x);
        sensor.AddObservation(Goal.transform.localPosition.z);

        // 添加牆壁位置資訊
        foreach (var wall in Walls)
        {
            sensor.AddObservation(wall.transform.localPosition.x);
            sensor.AddObservation(wall.transform.localPosition.z);
        }
    }

    public override void OnActionReceived(ActionBuffers actions)
    {
        Vector3 moveDirection = Vector3.zero;

        // Any index outside 0 to 3, such as the -1 from Heuristic, leaves moveDirection at zero.
        // The target is then the current cell, which still costs the step penalty.
        switch (actions.DiscreteActions[0])
        {
            case 0: moveDirection = Vector3.right; break; // Move right
            case 1: moveDirection = Vector3.left; break;  // Move left
            case 2: moveDirection = Vector3.forward; break; // Move forward
            case 3: moveDirection = Vector3.back; break; // Move backward
        }

        // 檢查目標位置是否為牆壁
        Vector3 targetPosition = transform.localPosition + moveDirection * moveDistance;

        // With moveDistance 1 at (-5,1,5), action 0 gives a target of (-4,1,5). A blocked move
        // leaves the agent in place and costs -1.0 instead of -0.05.
        if (!IsWallAtPosition(targetPosition))
        {
            transform.localPosition = targetPosition;
            AddReward(-0.05f); // Slightly penalize every step to encourage faster completion

            // 懲罰重複走訪
            if (visitedPositions.Contains(targetPosition))
            {
                AddReward(-0.5f);
                Debug.Log("重複走訪懲罰 -0.5");
            }
            else
            {
                visitedPositions.Add(targetPosition);
            }
        }
        else
        {
            // 一般懲罰，避免撞到牆壁
            AddReward(-1.0f);
        }

        // 計算距離獎勵
        float currentDistanceToGoal = Vector3.Distance(transform.localPosition, Goal.transform.localPosition);
        if (currentDistanceToGoal < previousDistanceToGoal)
        {
            // If the distance drops from 10 to 9, the reward is (10 - 9) * 0.5 = 0.5. Moving away
            // earns nothing, but the baseline still updates below.
            float distanceReward = (previousDistanceToGoal - currentDistanceToGoal) * 0.5f; // 距離獎勵
            AddReward(distanceReward);
            Debug.Log("distanceReward : " + distanceReward);
        }

        // 更新上一步的距離到目標
        previousDistanceToGoal = currentDistanceToGoal;

        // StepCount is the agent's step counter. Reaching 36 adds -10 and forces a reset, which
        // caps episode length.
        if (StepCount >= 36)
        {
            Debug.Log("-10reward step > 36");
            AddReward(-10.0f);
            EndEpisode();
        }
    }

    bool IsWallAtPosition(Vector3 targetPosition)
    {
        // The ray runs from the current position toward the target for one move length. Only a
        // collider tagged Wall blocks the step.
        Vector3 direction = (targetPosition - transform.localPosition).normalized;
        float distance = Vector3.Distance(transform.localPosition, targetPosition);

        // 射線檢查
        if (Physics.Raycast(new Ray(transform.position, direction), out RaycastHit hit, distance) && hit.collider.gameObject.CompareTag("Wall"))
        {
            return true;  // 牆壁檢測到
        }

        return false; // 沒有檢測到牆壁
    }

    public override void Heuristic(in ActionBuffers actionsOut)
    {
        var discreteActions = actionsOut.DiscreteActions;

        // 初始化為 -1 表示無移動
        discreteActions[0] = -1;

        if (Input.GetKey(KeyCode.W))
        {
            discreteActions[0] = 2; // 向前
        }
        else if (Input.GetKey(KeyCode.S))
        {
            discreteActions[0] = 3; // 向後
        }
        else if (Input.GetKey(KeyCode.A))
        {
            discreteActions[0] = 1; // 向左
        }
        else if (Input.GetKey(KeyCode.D))
        {
            discreteActions[0] = 0; // 向右
        }
    }


    void OnCollisionEnter(Collision collision)
    {
        if (collision.gameObject.CompareTag("Goal"))
        {
            Debug.Log("到達目標！添加獎勵並結束 episode。");
            // The +100 goal reward outweighs every per-step penalty and the timeout penalty
            // combined.
            AddReward(100.0f); // 添加獎勵
            EndEpisode();       // 結束當前回合
        }
    }

}
