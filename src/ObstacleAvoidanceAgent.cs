/*
 * Drives a NavMeshAgent by overwriting its velocity every frame instead of letting it steer
 * itself. Update takes the agent's desired direction, scales it to TargetSpeed, optionally bends
 * it with ObstacleManager.CalculateObstacleAvoidance, and writes it back to the agent. FixedUpdate
 * samples the agent's velocity into _currentVelocity, which CurrentSpeed, Velocity and the
 * velocity gizmo read. Callers set a destination and a speed, either directly through TargetSpeed
 * or through UseDefaultSpeed, which reads speedCurve at the remaining path distance. The avoidance
 * tuning values are exposed as properties, and the component passes itself to the manager as an
 * IAvoider.
 */
using UnityEngine;
using UnityEngine.AI;
using MLSpace;

public class ObstacleAvoidanceAgent : MonoBehaviour, IAvoider
{

    /// <summary>
    /// 启用和禁用让unity默认的localAvoidanceEnable操作避免影响
    /// </summary>
    public bool ObstacleAvoidanceEnable { get; set; }

    /// <summary>
    /// 让unity默认的localAvoidance操作避免影响，只好通过改变避障方式使其禁用或启用
    /// </summary>
    public bool ObstacleCollisionEnable
    {
        get
        {
            // Reads as enabled only for the medium-quality type, so any other avoidance type set
            // on the agent elsewhere reports false.
            return navMeshAgent.obstacleAvoidanceType == ObstacleAvoidanceType.MedQualityObstacleAvoidance;
        }
        set
        {
            navMeshAgent.obstacleAvoidanceType = value ? ObstacleAvoidanceType.MedQualityObstacleAvoidance : ObstacleAvoidanceType.NoObstacleAvoidance;
        }
    }


    [SerializeField] private NavMeshAgent navMeshAgent;



    /// <summary>
    /// unity的navMeshagent组件，目前实现弯道减速等功能需要借助它的速度处理，所以暴露接口访问
    /// </summary>
    public NavMeshAgent NativeAgent { get { return navMeshAgent; } }

    /// <summary>
    /// 谓词AnimationCurve（动画曲线）实际上是适用于填写曲线输入量。
    /// Linear Tangen（线性）是线性输出两点之间有一个连续的输出Constant（常量）：常量输出使得两点之间成阶梯状变化。
    /// Free Smoooth（自由平滑）：自由平滑输出使得两点之间成抛物线变化。
    /// 输出量仍然在0__1之间，如果超出这个范围，会用亮线标示出来
    /// </summary>
    [SerializeField] private AnimationCurve speedCurve;

    [SerializeField]
    private Obstacle obstacle;

    [SerializeField] private bool forceDisableRotate = false;
    [SerializeField] private bool drawPath = false;
    [SerializeField] private bool drawCurrentVelocity = false;
    [SerializeField] private bool printSpeed = false;
    [SerializeField] private bool printDeltaMove = false;

    /// <summary>
    /// Stored in Start; nothing reads it.
    /// </summary>
    Vector3 lastCalculatePos;

    /// <summary>
    /// Bit mask holding the single "Walkable" area bit; it is built in Start and handed to the
    /// avoidance calculation.
    /// </summary>
    int m_WalkAreaMask;


    [SerializeField] private float m_AvoidanceDistance = 3f;
    public float avoidanceDistance
    {
        get { return m_AvoidanceDistance; }
        set { m_AvoidanceDistance = value; }
    }

    [SerializeField] private float m_AvoidanceAngle = 90f;
    public float avoidanceAngle
    {
        get
        {
            return m_AvoidanceAngle;
        }

        set
        {
            m_AvoidanceAngle = value;
        }
    }

    [SerializeField] private float m_AvoidanceStrenth = 4f;
    public float avoidanceStrength
    {
        get { return m_AvoidanceStrenth; }
        set { m_AvoidanceStrenth = value; }
    }

    [SerializeField] private float m_AvoidancePower = 0.1f;
    public float avoidancePower
    {
        get { return m_AvoidancePower; }
        set { m_AvoidancePower = value; }
    }

    [SerializeField] private float m_peersistance = 1f;
    public float persistance {
        get {
            return m_peersistance;
        }
        set {
            m_peersistance = value;
        }
    }

    [SerializeField] bool includeNavMesh = true;



    public Obstacle ownObstacle
    {
        get
        {
            return obstacle;
        }
    }

    /// <summary>
    /// Same value as CurrentSpeed.
    /// </summary>
    float _currentSpeed => _currentVelocity.magnitude;


    private Vector3 _currentVelocity;

    private bool _moveEnable = true;

    public bool MoveEnable
    {
        get => _moveEnable;
        set
        {
            if (_moveEnable != value)
            {
                // Velocity is zeroed only on a change from enabled to disabled; re-enabling
                // restores nothing, and the next Update writes a new velocity.
                if (_moveEnable && !value)
                {
                    navMeshAgent.velocity = Vector3.zero;
                }
                _moveEnable = value;
            }
        }
    }

    public bool UpdatePosition { get; set; } = true;
    public bool RotateEnable { get; set; } = true;
    [SerializeField] private float rotationSpeed = 250f; 

    void Start()
    {
        // If no area is named "Walkable", GetAreaFromName returns -1, and C# masks the shift count
        // to 31, so the mask becomes the sign bit only.
        m_WalkAreaMask = 1 << NavMesh.GetAreaFromName("Walkable");
        MoveEnable = true;
        lastCalculatePos = transform.position;
    }

    void FixedUpdate()
    {
        // Sampled on the physics step, so Velocity and CurrentSpeed can lag the value Update wrote
        // by up to one fixed step.
        _currentVelocity = navMeshAgent.velocity;
    }

    void Update()
    {
        // These are pushed before the MoveEnable check, so changes to them apply even while
        // movement is disabled.
        navMeshAgent.updatePosition = UpdatePosition;
        navMeshAgent.updateRotation = RotateEnable && !forceDisableRotate;
        navMeshAgent.angularSpeed = RotateSpeed;
        if (!MoveEnable)
        {
            return;
        }

        // With no path or on arrival, desiredVelocity is zero and stays zero after normalizing, so
        // TargetSpeed has no effect; for example, desired (0,0,2) at speed 3 gives (0,0,3).
        Vector3 move = navMeshAgent.desiredVelocity.normalized * TargetSpeed;
        if (ObstacleAvoidanceEnable)
        {
            // The avoidance call may rewrite move in place through the ref.
            AddLocalAvoidance(ref move);
        }
        navMeshAgent.velocity = move;

        if (printSpeed)
        {
            Debug.Log("speed: " + move.magnitude);
        }
        if (printDeltaMove)
        {
            // Logs the displacement this velocity gives over the current frame.
            Debug.Log("deltaMove: " + move * Time.deltaTime);
        }
    }

    public void StopMove()
    {
        NativeAgent.ResetPath();

        // Warp snaps the agent's simulated position onto the transform, which matters when
        // UpdatePosition is false and the two have drifted apart.
        NativeAgent.Warp(transform.position);
    }


    public void SetDestination(Vector3 destination)
    {
        // Requests made while the agent is inactive or disabled are dropped rather than queued.
        if (!navMeshAgent.isActiveAndEnabled)
        {
            return;
        }

        navMeshAgent.SetDestination(destination);
    }

    public float RotateSpeed
    {
        get
        {
            return rotationSpeed;
        }
        set
        {
            rotationSpeed = value;
        }
    }

    private float _targetSpeed;
    public float TargetSpeed
    {
        get { return _targetSpeed; }
        set
        {
            // NaN is turned into 0 so that the multiplication in Update cannot produce a NaN
            // velocity; infinities are still stored.
            if (float.IsNaN(value))
            {
                _targetSpeed = 0;
                return;
            }
            _targetSpeed = value;
        }
    }
    public float CurrentSpeed => _currentVelocity.magnitude;
    public Vector3 Velocity => _currentVelocity;

    public void UseDefaultSpeed()
    {
        // No speed until the path is computed.
        if (navMeshAgent.pathPending)
        {
            TargetSpeed = 0;
            return;
        }

        float remainDistance = navMeshAgent.remainingDistance;
        // remainingDistance can also be Infinity while unknown, and this branch catches that too:
        // 250 or Infinity evaluates the curve at 100, while 4.5 evaluates it at 4.5.
        if (remainDistance > 100)
        {
            TargetSpeed = speedCurve.Evaluate(100);
            return;
        }

        TargetSpeed = speedCurve.Evaluate(remainDistance);
    }

    public float GetRemainDistance()
    {
        float remainDistance = NativeAgent.remainingDistance;
        // Same clamp at 100 that UseDefaultSpeed applies before sampling the curve.
        if (remainDistance > 100) remainDistance = 100;
        return remainDistance;
    }

    void AddLocalAvoidance(ref Vector3 move)
    {
        ObstacleManager.CalculateObstacleAvoidance(ref move,
                                                   this,
                                                   includeNavMesh,m_WalkAreaMask);
    }





    void OnDrawGizmosSelected()
    {
        if (drawPath)
        {
            Vector3[] points = navMeshAgent.path.corners;
            // Draws one segment per pair of consecutive corners, so a path with fewer than two
            // corners draws nothing.
            for (int i = 1; i <= points.Length - 1; ++i)
                Gizmos.DrawLine(points[i], points[i - 1]);
        }

        if (drawCurrentVelocity)
        {
            var currentPosition = transform.position;
            // The line's length equals the sampled speed in units per second.
            Gizmos.DrawLine(currentPosition, currentPosition + _currentVelocity);
        }
    }

    Transform IAvoider.transform
    {
        get
        {
            return transform;
        }
    }

}
