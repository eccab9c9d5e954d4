using System.Collections.Generic;

/// <summary>
/// The stats of the stage enemy and its one-shot behaviours that change the level difficulty.
/// </summary>
public class NPC
{
	public enum BehaviorTypes
	{
		TimePass,
		HP,
	}

	public class Behavior
	{
		public BehaviorTypes Type;
		public float Value;
		public int ActionID;

		public Behavior(BehaviorTypes type, float value, int actionID)
		{
			Type = type;
			Value = value;
			ActionID = actionID;
		}

		// TimePass: seconds passed reach Value; HP: the HP ratio falls to Value.
		public bool ValueCheck(float value)
		{
			if (Type == BehaviorTypes.TimePass)
				return value >= Value;
			return value <= Value;
		}
	}

	public int MobElement;
	public int MobLV;
	public int Atk;
	public uint Def;
	public int MaxHP;
	public int CurrentHP;
	public List<Behavior> Behaviors = new List<Behavior>();

	public NPC(MobDebut debut)
	{
		MobElement = debut.MobElement;
		MobLV = debut.MobLV;
		Atk = debut.Atk;
		Def = debut.Def;
		MaxHP = debut.HP;
		CurrentHP = debut.HP;
		Behaviors.Add(new Behavior(BehaviorTypes.HP, debut.HPBehavior, debut.HPAction));
		Behaviors.Add(new Behavior(BehaviorTypes.TimePass, debut.TimeBehavior, debut.TimeAction));
	}
}
