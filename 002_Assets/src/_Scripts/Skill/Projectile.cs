/*
 * Moves a skill projectile from a start point toward a target in one of four ways chosen by
 * MoveType: fixed, linear, quadratic Bezier or parabola. StartMove sets the start and target,
 * rebuilds the movement through the MoveType setter, and restarts the component; LateUpdate then
 * runs the chosen move each frame and checks the end conditions. Hits arrive through 2D trigger
 * entry and apply the carried skill, optionally to everyone within ExplodeRange. Hitting, reaching
 * the end, outliving LifeTime and losing a traced target all call Finished, which disables the
 * component and invokes the callback given to StartMove. SkillCarrier supplies the skill and the
 * id fields.
 */
using UnityEngine;
using System;
using System.Collections.Generic;

public class Projectile : SkillCarrier
{
    /// <summary>
    /// Shared registry of projectiles whose component is enabled: OnEnable adds and OnDisable
    /// removes, so Finished and Stop both drop a projectile from it.
    /// </summary>
    public static List<Projectile> enabledList;

    
    /// <summary>
    /// When true, TargetPosition follows the live Target, and losing the Target finishes the
    /// projectile.
    /// </summary>
    private bool Trace = false;
    public Space MoveSpace;
    public HitTypes ProjectileType;
    public InterActiveTypes InterActiveType;
    public DurationTypes DurationType;
    /// <summary>
    /// Seconds from each OnEnable until LateUpdate force-finishes the projectile; infinity disables
    /// the limit.
    /// </summary>
    public float LifeTime = float.PositiveInfinity;
    /// <summary>
    /// Used only by DurationTypes.Time, as the seconds taken to travel from start to target.
    /// </summary>
    public float duration;
    /// <summary>
    /// Elapsed seconds in Time mode, or the Bezier curve parameter in the speed modes; StartMove
    /// resets it.
    /// </summary>
    private float counter;
    /// <summary>
    /// Units per second in the speed modes, and the constant horizontal velocity for Parabola.
    /// </summary>
    public float moveSpeed;
    public int intTag;

    private Action<Projectile> finishedCallBack;

    // moves
    public GameObject Target;
    private Vector3 startPos;
    private Vector3 _targetPos;
    /// <summary>
    /// Serialized backing field; assigning through MoveType, not directly here, is what selects the
    /// update function.
    /// </summary>
    [SerializeField]
    private MoveTypes _moveType = MoveTypes.Linear;
    public bool _2DBezier = false;
    public bool FaceMoveDirection = true;
    public float ExplodeRange = 0;
    public bool AutoBezierRandomSize = true;
    public float BezierRandomSize = 5;
    public float IniYVelocity = 20;
    /// <summary>
    /// Size of the hit buffer allocated in Start; linecast and explosion results beyond this count
    /// are dropped.
    /// </summary>
    public int ExplodeHitCount = 5;
    /// <summary>
    /// Scales Physics2D gravity for Parabola; OnValidate keeps it at 0.01 or more.
    /// </summary>
    public float GravityFactor = 1.0f;
    private float YVelocity;
    /// <summary>
    /// Parabola flight ends once Position.y falls below this value.
    /// </summary>
    public float ParabolaMinY = -10;

    /// <summary>
    /// Setting a skill also takes that skill's explode range, clamped to 0 or more.
    /// </summary>
    public override Skill CarrySkill
    {
        get
        {
            return base.CarrySkill;
        }

        set
        {
            base.CarrySkill = value;
            if (value != null)
            {
                this.ExplodeRange = Mathf.Max(0, value.GetExplodeRange());
            }
        }
    }

    protected Action updateAction;
    private Vector3[] BezierPoints;
   
    
    public MoveTypes MoveType
    {
        // The setter does the setup. Fixed clears the update so the projectile stays put. Bezier
        // builds its three control points from the current startPos and TargetPosition, so it must
        // run after those are set, which is why StartMove reassigns MoveType.
        set
        {
            _moveType = value;
            switch (_moveType)
            {
                case MoveTypes.Fixed:
                    updateAction = null;
                    break;
                case MoveTypes.Linear:
                    updateAction = LinearMove;
                    break;
                case MoveTypes.Bezier:
                    {
                        updateAction = BezierMove;
                        BezierPoints = new Vector3[3];
                        BezierPoints[0] = startPos;
                        BezierPoints[2] = this.TargetPosition;
                        if (AutoBezierRandomSize)
                        {
                            // Jitter radius scales with the flight: a start and target 4 units
                            // apart give a radius of 6.
                            BezierRandomSize = Vector3.Distance(startPos, TargetPosition) * 1.5f;
                        }
                        if (_2DBezier)
                        {
                            // The middle control point is a random blend between a jittered start
                            // and a jittered target; the 2D variant adds no z offset, so the curve
                            // stays in the plane.
                            BezierPoints[1] = Vector3.Lerp(startPos + (Vector3)UnityEngine.Random.insideUnitCircle * BezierRandomSize,
                                TargetPosition + (Vector3)UnityEngine.Random.insideUnitCircle * BezierRandomSize, UnityEngine.Random.value);
                        }
                        else
                        {
                            BezierPoints[1] = Vector3.Lerp(startPos + UnityEngine.Random.insideUnitSphere * BezierRandomSize,
                                TargetPosition + UnityEngine.Random.insideUnitSphere * BezierRandomSize, UnityEngine.Random.value);
                        }
                    }
                    break;
                case MoveTypes.Parabola:
                    // Each Parabola setup restarts the vertical speed at IniYVelocity.
                    YVelocity = IniYVelocity;
                    updateAction = ParabolaMove;
                    break;
            }
        }
        get
        {
            return _moveType;
        }
    }

    /// <summary>
    /// Reads and writes world or local position according to MoveSpace, so all move code works in a
    /// single space.
    /// </summary>
    private Vector3 Position
    {
        get
        {
            if (MoveSpace == Space.World)
                return this.transform.position;
            else
                return this.transform.localPosition;
        }
        set
        {
            if (MoveSpace == Space.World)
                this.transform.position = value;
            else
                this.transform.localPosition = value;
        }
    }

    private Vector3 TargetPosition
    {
        get
        {
            // For a local MoveSpace the target is converted into the parent's space; without a
            // parent, local and world are the same.
            if (Trace && Target)
            {
                if (MoveSpace == Space.World)
                    return Target.transform.position;
                else
                    return this.transform.parent ? this.transform.parent.InverseTransformPoint(Target.transform.position) : Target.transform.position;
            }
            else
            {
                // Fixed point captured by StartMove, also used when tracing but the Target is
                // gone.
                return _targetPos;
            }
        }
    }

    /// <summary>
    /// Origin for explosions and linecasts: the 2D collider's bounds centre, or the transform
    /// position if there is no collider.
    /// </summary>
    public Vector3 ObjectCenter {
        get {
            if(GetComponent<Collider2D>()) {
                return GetComponent<Collider2D>().bounds.center;
            }
            return this.transform.position;
        }
    }

    // Use this for initialization
    protected virtual void Start()
    {
        // Forces trigger mode so contacts arrive through OnTriggerEnter2D instead of physical
        // collisions.
        if (GetComponent<Collider>())
        {
            GetComponent<Collider>().isTrigger = true;
        }
        if (GetComponent<Collider2D>())
        {
            GetComponent<Collider2D>().isTrigger = true;
        }
        // The buffer is sized only here, so a later change to ExplodeHitCount has no effect on it.
        hit = new RaycastHit2D[ExplodeHitCount];
    }

    private void OnEnable()
    {
        if(enabledList == null) {
            enabledList = new List<Projectile>();
        }
        enabledList.Add(this);

        // Each enable restarts the lifetime; for example, LifeTime 3 enabled at t = 10 finishes at
        // t = 13 unless something ends the projectile first.
        deadTime = Time.time + LifeTime;
    }

    private void OnDisable()
    {
        if(enabledList != null) {
            enabledList.Remove(this);
        }
    }

    void LateUpdate()
    {
        if (updateAction != null)
        {
            if (FaceMoveDirection)
            {
                // Rotates the projectile so local +x points along this frame's movement.
                var lastPos = Position;
                updateAction();
                this.transform.right = (Position - lastPos).normalized;
            }
            else
            {
                updateAction();
            }
        }
        // isFinish guards against finishing twice, and Finished also disables the component, so
        // LateUpdate stops running.
        if (!isFinish && Time.time > deadTime)
        {
            Finished();
        }
        // A tracing projectile whose Target was destroyed finishes at once.
        if (Trace && !isFinish)
        {
            if (!Target)
            {
                Finished();
            }
        }
    }

    /// <summary>
    /// Re-running the setter in the editor applies MoveType changes made in the Inspector and
    /// clamps ExplodeRange and GravityFactor.
    /// </summary>
    private void OnValidate()
    {
        MoveType = _moveType;
        ExplodeRange = Mathf.Max(0, ExplodeRange);
        GravityFactor = Mathf.Max(0.01f, GravityFactor);
    }

    /// <summary>
    /// Network time at which the projectile was created; SpeedSynced movement measures elapsed time
    /// from this value.
    /// </summary>
    public void SetCreationTime(double createtime)
    {
        m_createTime = createtime;
    }

    /// <summary>
    /// Captures the target's current position up front, so a projectile that doesn't trace flies to
    /// where the target was at launch.
    /// </summary>
    public void StartMove(Vector3 startPosition, GameObject target, bool trace, Action<Projectile> callBack = null)
    {
        Trace = trace;
        Target = target;
        if (Target)
        {
            if (MoveSpace == Space.World)
            {
                _targetPos = Target.transform.position;
            }
            else
            {
                _targetPos = this.transform.parent ? this.transform.parent.InverseTransformPoint(Target.transform.position) : Target.transform.position;
            }
            
        }
        StartMove(startPosition, callBack);
    }

    public void StartMove(Vector3 startPosition, Vector3 target, Action<Projectile> callBack = null)
    {
        // Clearing Target makes TargetPosition return the fixed point whatever Trace is set to.
        Target = null;
        _targetPos = target;
        StartMove(startPosition, callBack);
    }

    /// <summary>
    /// Core restart shared by the public overloads; the deactivate/reactivate pair together with
    /// enabled = true makes OnEnable run, which re-registers the projectile in enabledList and
    /// restarts its lifetime.
    /// </summary>
    protected virtual void StartMove(Vector3 startPosition, Action<Projectile> callBack = null)
    {
        this.startPos = startPosition;
        this.gameObject.SetActive(false);
        Position = startPosition;
        this.gameObject.SetActive(true);
        // Self-assignment re-runs the setter so the Bezier points and Parabola velocity use the
        // new start and target.
        this.MoveType = MoveType;
        this.finishedCallBack = callBack;
        this.enabled = true;
        this.counter = 0;

        isFinish = false;
        isMoveEnd = false;
        // Particles and renderer are switched back on in case Stop turned them off.
        if (GetComponent<ParticleSystem>())
        {
            GetComponent<ParticleSystem>().Play();
            GetComponent<ParticleSystem>().enableEmission = true;
        }
        if (GetComponent<Renderer>())
        {
            GetComponent<Renderer>().enabled = true;
        }
    }

    void LinearMove()
    {
        switch (DurationType)
        {
            case DurationTypes.SpeedAdd:
            case DurationTypes.Hit:
            case DurationTypes.Speed:
                // MoveTowards lands exactly on the target, so the equality test ends the speed
                // modes on arrival.
                Position = Vector3.MoveTowards(Position, TargetPosition, Time.deltaTime * moveSpeed); 
                if(Position == TargetPosition) {
                    StopMove();
                }
                break;
            case DurationTypes.Time:
                counter += Time.deltaTime;
                // Time mode interpolates by the fraction of duration elapsed: with duration 0.5,
                // the projectile is halfway after 0.25 s.
                Position = Vector3.Lerp(startPos, TargetPosition, Mathf.Clamp01(counter / duration));
                if (counter > duration)
                {
                    StopMove();
                }
                break;
            case DurationTypes.SpeedSynced:
                // Position is computed from shared network time since creation rather than
                // accumulated frames, so every client places the projectile at the same spot:
                // moveSpeed 10 and 0.3 s elapsed put it 3 units along the line.
                float BulletLiveTime = (float)(PhotonNetwork.time - m_createTime);
                Position = startPos + (TargetPosition - startPos).normalized * BulletLiveTime * moveSpeed;
                // Any overshoot is clamped to the target.
                if ((Position - startPos).sqrMagnitude > (TargetPosition - startPos).sqrMagnitude) {
                    Position = TargetPosition;
                }
                // A tracing projectile does not end here on arrival; it keeps following its target
                // until it hits or loses it.
                if(!Trace) {
                    if(Vector3.Distance(Position, TargetPosition) < 0.001f) {
                        StopMove();
                    }
                }
                break;
        }
    }



    void BezierMove()
    {
        if (Trace)
        {
            // Tracing moves only the end control point with the target; the start and middle
            // points stay fixed.
            BezierPoints[2] = TargetPosition;
        }

        switch (DurationType)
        {
            case DurationTypes.SpeedAdd:
            case DurationTypes.Hit:
            case DurationTypes.Speed:
                // The curve parameter advances so that world distance per frame is about moveSpeed
                // × deltaTime, using the distance to the point 0.01 further along as the local
                // scale. If that distance is 0.5, moveSpeed 10 and deltaTime 0.02 add 0.004 to
                // counter, which is about 0.2 units.
                float step = 0.01f;
                Vector3 p = HelpMathTool.GetBezierPoint(BezierPoints, Mathf.Clamp01(counter + step));
                float distance = Vector3.Distance(Position, p);
                counter += step * moveSpeed * Time.deltaTime / distance;
                Position = HelpMathTool.GetBezierPoint(BezierPoints, Mathf.Clamp01(counter));
                if (counter >= 1)
                {
                    StopMove();
                }
                break;
            case DurationTypes.Time:
                counter += Time.deltaTime;
                Position = HelpMathTool.GetBezierPoint(BezierPoints, Mathf.Clamp01(counter / duration));
                if (counter > duration)
                {
                    StopMove();
                }
                break;
        }
    }

    /// <summary>
    /// Horizontal velocity stays at moveSpeed, while vertical velocity starts at IniYVelocity and
    /// drops by gravity × GravityFactor per second; for example, 20 with a gravity y of −9.81 peaks
    /// after about 2 s.
    /// </summary>
    void ParabolaMove()
    {
        Position+= new Vector3(moveSpeed, YVelocity) * Time.deltaTime;
        YVelocity += Physics2D.gravity.y * GravityFactor * Time.deltaTime;
        if(Position.y < ParabolaMinY)
        {
            StopMove();
        }

    }

    /// <summary>
    /// Hides and freezes the projectile without calling Finished, so no callback fires and isFinish
    /// keeps its value.
    /// </summary>
    public void Stop()
    {
        this.enabled = false;

        if (GetComponent<ParticleSystem>())
        {
            GetComponent<ParticleSystem>().Stop();
            GetComponent<ParticleSystem>().enableEmission = false;
        }
        if (GetComponent<Renderer>())
        {
            GetComponent<Renderer>().enabled = false;
        }

    }

    /// <summary>
    /// Only swaps Target; _targetPos keeps the old position, so the new target is followed only
    /// when Trace is on.
    /// </summary>
    public void ResetTarget(GameObject newTarget)
    {
        this.Target = newTarget;
    }

    #region debug

    /// <summary>
    /// Editor context-menu test that restarts the move from (0,1,0) with the current target
    /// settings.
    /// </summary>
    [ContextMenu("Test1")]
    void Test1()
    {
        this.StartMove(Vector3.up);
    }

    void Test2(Projectile obj)
    {
        Test1();
    }

    /// <summary>
    /// Draws the start-to-target line, the explosion radius, and for Parabola a preview of up to 50
    /// steps of 0.1 s (5 s) from the current position.
    /// </summary>
    void OnDrawGizmos()
    {

        Gizmos.color = Color.yellow;
        Gizmos.DrawLine(startPos, TargetPosition);

        Gizmos.color = Color.red;
        if (ExplodeRange > 0)
        {
            Gizmos.DrawWireSphere(this.GetComponent<Collider2D>().bounds.center, ExplodeRange);
        }

        if (MoveType == MoveTypes.Parabola)
        {
            Gizmos.color = Color.blue;
            Vector3 from = this.transform.position;
            Vector3 to = this.transform.position;
            float deltaTime = 0.1f;
            int count =0;

            float vy = IniYVelocity;
            while (from.y > ParabolaMinY && count<50)
            {
                to = from + new Vector3(moveSpeed, vy)*deltaTime;
                Gizmos.DrawLine(from, to);
                from = to;


                vy += Physics2D.gravity.y * GravityFactor * deltaTime;
                count++;
            }


        }
    }

    #endregion

    #region Hit

	private bool isFinish = false;
	private bool isMoveEnd = false;

    float deadTime;

    RaycastHit2D[] hit;
    double m_createTime;

    /// <summary>
    /// Ignored once finished, so a finished projectile still in the scene hits nothing more.
    /// </summary>
    void OnTriggerEnter2D(Collider2D other)
	{
        if(isFinish) {
            return;
        }
		// raycast trick, beacuse the collider is not closed, when the bullet move too fast and tunnel the collider, return can'be trigger
        int layerMask = 1 <<other.gameObject.layer;
		// The hit point is the first hit on the other object's layer along the centre-to-other
		// line, falling back to this projectile's position.
		Vector3 point;
        if(Physics2D.LinecastNonAlloc(ObjectCenter, other.transform.position, hit, layerMask) > 0) 
		{
			point = hit[0].point;
		} 
		else 
		{
			point = this.transform.position;
		}
		Hit(other.gameObject, point);
	}
	
	public void Hit(GameObject gameObject, Vector3 point)
	{
        PlayerControl player = gameObject.GetComponent<PlayerControl>();
        if (player)
		{
            // A player hit needs a carried skill and a target other than the caster. Without an
            // explosion, the hit is applied only on the client whose photonView owns that player.
            // Contacts that fail these checks leave the projectile flying.
            if(CarrySkill != null && (player.photonView.isMine || ExplodeRange > 0) && player != CarrySkill.Caster) {
			    // Hit!
                player.HitBySkillCarrier(this);
                if(ExplodeRange > 0) {
                    // A zero-direction circle cast collects everything overlapping the blast
                    // radius, up to the buffer size; the directly hit object is skipped because it
                    // was already hit.
                    int amount = Physics2D.CircleCastNonAlloc(ObjectCenter, ExplodeRange, Vector2.zero, hit);

                    for(int i = 0; i<amount;i++) {
                        if(hit[i].transform.gameObject == gameObject) {
                            continue;
                        }

                        player = hit[i].transform.GetComponent<PlayerControl>();
                        if(player && player != CarrySkill.Caster) {
                            player.HitBySkillCarrier(this);
                        }
                    }
                }
                // A hit that passes the checks ends the projectile, with or without an explosion.
                Finished();
            }
		}
		else
		{
            // Non-player contacts end only Attack projectiles that interact with everything; all
            // others pass through.
            if(ProjectileType == HitTypes.Attack) {
                if (InterActiveType == InterActiveTypes.EveryThing)
                {
                    Finished();
                }
            }
		}
	}

    #endregion

    #region Finish

    /// <summary>
    /// Natural end of a move; records it in isMoveEnd before finishing.
    /// </summary>
    void StopMove() {     
        isMoveEnd = true;
        enabled = false;
        Finished();
	}

    /// <summary>
    /// Common end path: disables the component, which removes it from enabledList, and notifies the
    /// StartMove callback, which decides what happens to the object next.
    /// </summary>
    public void Finished()
    {
        this.enabled = false;
        isFinish = true;
        if (finishedCallBack != null)
        {
            finishedCallBack(this);
        }
    }

    #endregion

}

/// <summary>
/// Base for skill-bearing objects: holds the skill plus two ids set through explicit setters;
/// CarrySkill is virtual so Projectile can derive its explosion from the skill.
/// </summary>
public abstract class SkillCarrier : MonoBehaviour {

    private int m_id;
    private int m_attackerId;

     

    public virtual Skill CarrySkill
    {
        get;
        set;
    }

    public int ID { get {
            return m_id;
        }
    }

    public int AttackerID { get {
            return m_attackerId;
        }
    }

    public void SetSkillCarrierID(int id)
    {
        m_id = id;
    }

    public void SetAttackerID(int id)
    {
        m_attackerId = id;
    }
}
