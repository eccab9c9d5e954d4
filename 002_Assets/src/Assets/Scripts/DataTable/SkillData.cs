// A row of the Skill table.
public class SkillData
{
	public ushort ID;
	public ushort SkillInfo;
	public string SkillIcon;
	public byte SkillMoveType;
	public float SkillMoveTypevalue01;
	public float SkillMoveTypevalue02;
	public string SkillGameObject;
	public string SkillHitEffect;
	/// <summary>
	/// CopyRow assigns this reference as is, so an object filled from a row shares the array with
	/// the cached table row; changing its elements changes the table.
	/// </summary>
	public string[] EffectObject;
	public byte EffectFollow;
	public bool IsFollowEffect;
	public float ExplodeRange;
	public byte EffectTarget;
	public byte EffectType;
	public float SkillValue01_1;
	public float SkillValue02_1;
	public byte LastingType;
	public float LastingValue;
	public byte TriggerType;
	public byte ChargeType;
	public float ChargeValue;
}
