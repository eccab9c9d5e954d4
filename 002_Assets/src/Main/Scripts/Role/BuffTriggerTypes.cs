/// <summary>
/// Buff觸發條件. None: 加入時即生效.
/// </summary>
public enum BuffTriggerTypes
{
    None,
    OnJump,
    OnDoubleJump,
    OnLeaveGround,
    OnSlide,
    OnKeepSliding,
    OnTouchObstacle,
}
