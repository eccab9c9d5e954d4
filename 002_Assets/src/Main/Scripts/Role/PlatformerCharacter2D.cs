/*
 * Moves the runner by rewriting its Rigidbody2D position and velocity in Move. Move decides
 * grounding against platformY, sets forward speed from PlayerControl.Speed, handles the jump and
 * the single double jump, marks a slide, applies gravity by hand and feeds the animator. The
 * collision handlers raise platformY to the top of a collider landed on from above, and drop it
 * back to GROUND_Y when that collider is left. Obstacle hits go to PlayerControl.Bumped unless the
 * character is flashing. Flash starts a blink that Update runs over the renderers collected by
 * IniSpriteRendererFromChild, so nothing blinks before that method is called.
 */
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// 角色移動: 往前跑, 跳, 二段跳, 滑行, 落下平台; 角色動畫與閃爍.
/// </summary>
[RequireComponent(typeof(Rigidbody2D))]
public class PlatformerCharacter2D : GroupAnimatorControl
{
    public enum MoveTypes
    {
        None,
        Run,
        Jump,
        DoubleJump,
        Slide,
    }

    public float jumpForce = 12f;
    public float FlashInterval = 0.15f;

    private bool grounded = true;
    private bool doubleJump;
    private bool disabled;
    /// <summary>
    /// The height of the surface currently stood on: a platform top, or GROUND_Y.
    /// </summary>
    private float platformY = PlayerControl.GROUND_Y;
    /// <summary>
    /// The time at which blinking and invincibility end. Zero means no blink is running.
    /// </summary>
    private float flashEnd;
    private float nextFlash;
    private List<SpriteRenderer> renderers = new List<SpriteRenderer>();
    private Rigidbody2D body;
    private PlayerControl player;

    public bool IsGround
    {
        get { return grounded; }
    }

    public bool DoubleJump
    {
        get { return doubleJump; }
    }

    /// <summary>
    /// 閃爍中無敵.
    /// </summary>
    public bool Invincible
    {
        get { return Time.time < flashEnd; }
    }

    private Rigidbody2D Body
    {
        get
        {
            if (!body)
            {
                body = GetComponent<Rigidbody2D>();
            }
            return body;
        }
    }

    private PlayerControl Player
    {
        get
        {
            if (!player)
            {
                player = GetComponent<PlayerControl>();
            }
            return player;
        }
    }

    /// <summary>
    /// 物理更新: move為前進比例, 回傳這一步做的動作.
    /// </summary>
    public MoveTypes Move(float move, bool slide, bool jump)
    {
        Vector2 pos = Body.position;
        Vector2 velocity = Body.velocity;
        bool wasGround = grounded;
        // Uses a 0.01 tolerance and needs non-rising velocity, so a body moving upward is never
        // grounded in the step it jumps.
        grounded = pos.y <= platformY + 0.01f && velocity.y <= 0f;
        if (grounded)
        {
            // Snaps a body that sank slightly below the platform back up onto it.
            pos.y = Mathf.Max(pos.y, platformY);
            velocity.y = 0f;
            doubleJump = false;
            // JustGround is called only on the step the body lands, not on every grounded step.
            if (!wasGround && Player)
            {
                Player.JustGround();
            }
        }
        // move scales the player's speed. Without a PlayerControl the forward speed is zero.
        velocity.x = move * (Player ? Player.Speed : 0f);
        MoveTypes result = move > 0f ? MoveTypes.Run : MoveTypes.None;
        // A jump request takes precedence over sliding. The disabled (stunned) state blocks both
        // jumps but not a slide.
        if (jump && !disabled)
        {
            if (grounded)
            {
                velocity.y = jumpForce;
                // Clearing grounded here lets gravity act in this same step.
                grounded = false;
                result = MoveTypes.Jump;
            }
            else if (!doubleJump)
            {
                velocity.y = jumpForce;
                doubleJump = true;
                result = MoveTypes.DoubleJump;
            }
        }
        else if (slide && grounded && move > 0f)
        {
            result = MoveTypes.Slide;
        }
        if (!grounded)
        {
            // Adds gravity for one fixed step, scaled by the body's gravityScale, only while
            // airborne.
            velocity.y += Physics2D.gravity.y * Body.gravityScale * Time.fixedDeltaTime;
        }
        Body.position = pos;
        Body.velocity = velocity;

        SetBool("Ground", grounded);
        SetBool("Slide", result == MoveTypes.Slide);
        SetBool("DoubleJump", doubleJump);
        SetFloat("Speed", Mathf.Abs(velocity.x));
        SetFloat("vSpeed", velocity.y);
        return result;
    }

    /// <summary>
    /// 從平台往下掉.
    /// </summary>
    public void GoDownPlatform()
    {
        platformY = PlayerControl.GROUND_Y;
    }

    void OnCollisionEnter2D(Collision2D coll)
    {
        if (coll.collider.GetComponent<ObstacleRoot>())
        {
            HitObstacle(coll.collider.gameObject);
            return;
        }
        // 從上方落在平台上
        float top = coll.collider.bounds.max.y;
        // Counts as a landing only if the collider's top is at or below the feet (within 0.01) and
        // higher than the current platform.
        if (top <= Body.position.y + 0.01f && top > platformY)
        {
            platformY = top;
        }
    }

    void OnCollisionExit2D(Collision2D coll)
    {
        // Leaving the collider whose top is the current platform drops the surface back to the
        // ground.
        if (Mathf.Approximately(coll.collider.bounds.max.y, platformY))
        {
            platformY = PlayerControl.GROUND_Y;
        }
    }

    void OnTriggerEnter2D(Collider2D other)
    {
        if (other.GetComponent<ObstacleRoot>())
        {
            HitObstacle(other.gameObject);
        }
    }

    private void HitObstacle(GameObject obstacle)
    {
        // Hits are ignored while flashing, without a PlayerControl, or when the player is dead.
        if (Invincible || !Player || Player.IsDead)
        {
            return;
        }
        Player.Bumped(obstacle);
    }

    public void IniSpriteRendererFromChild()
    {
        renderers = new List<SpriteRenderer>(GetComponentsInChildren<SpriteRenderer>(true));
    }

    public void PetAttack(bool isAttack)
    {
        SetBool("PetAttack", isAttack);
    }

    public void PlaySpeedBoost()
    {
        SetBool("SpeedBoost", true);
    }

    public void StopSpeedBoost()
    {
        SetBool("SpeedBoost", false);
    }

    public void PlayHighSpeedBoost()
    {
        SetBool("HighSpeedBoost", true);
    }

    public void StopHighSpeedBoost()
    {
        SetBool("HighSpeedBoost", false);
    }

    public void MagnetStart()
    {
        SetBool("Magnet", true);
    }

    public void MagnetEnd()
    {
        SetBool("Magnet", false);
    }

    public void EnlargeStart(float scale)
    {
        transform.localScale = new Vector3(scale, scale, 1f);
    }

    public void EnlargeEnd()
    {
        transform.localScale = Vector3.one;
    }

    /// <summary>
    /// 暈眩狀態: 不能跳.
    /// </summary>
    public void DisableState(bool isDisable)
    {
        disabled = isDisable;
        SetBool("Disable", isDisable);
    }

    public void Damaged()
    {
        SetTrigger("Damaged");
    }

    /// <summary>
    /// 閃爍times次, 閃爍中無敵.
    /// </summary>
    public void Flash(int times)
    {
        // Each blink takes one interval off and one on. For example, times 3 with an interval of
        // 0.15 gives 0.9 seconds.
        flashEnd = Time.time + times * FlashInterval * 2f;
        nextFlash = Time.time;
    }

    public void Dead()
    {
        SetBool("Dead", true);
    }

    public void Revive()
    {
        SetBool("Dead", false);
        grounded = false;
        platformY = PlayerControl.GROUND_Y;
    }

    void Update()
    {
        if (flashEnd <= 0f)
        {
            return;
        }
        bool flashing = Invincible;
        // Limits the renderer toggling to once per FlashInterval.
        if (flashing && Time.time < nextFlash)
        {
            return;
        }
        nextFlash = Time.time + FlashInterval;
        foreach (SpriteRenderer r in renderers)
        {
            if (r)
            {
                // While flashing, each renderer is toggled. The first pass after flashEnd has
                // passed turns every renderer on, and flashEnd is then reset to zero.
                r.enabled = !flashing || !r.enabled;
            }
        }
        if (!flashing)
        {
            flashEnd = 0f;
        }
    }
}
