// The game's data tables: each value names its row class and its JSON file (Resources/Data/<file>.json).
public enum EnumDataTables
{
	/// <summary>
	/// ReloadAllData loads every value of this enum through its attribute, so each row class named
	/// here needs a public field called ID that converts to an int.
	/// </summary>
	[EnumClassValue(typeof(StringData), "String")] String,
	[EnumClassValue(typeof(ConstantData), "Constant")] Constant,
	[EnumClassValue(typeof(LinkData), "LinkUrl")] LinkUrl,
	[EnumClassValue(typeof(CharacterData), "Character")] Character,
	[EnumClassValue(typeof(SkateboardData), "Skateboard")] Skateboard,
	[EnumClassValue(typeof(TreasureData), "Treasure")] Treasure,
	[EnumClassValue(typeof(AbilityData), "Ability")] Ability,
	[EnumClassValue(typeof(LVData), "LV")] LV,
	[EnumClassValue(typeof(StoreData), "Store")] Store,
	[EnumClassValue(typeof(FriendGiftData), "FriendGift")] FriendGift,
	[EnumClassValue(typeof(SkillData), "Skill")] Skill,
	/// <summary>
	/// Rows sharing one ID are grouped here, so GetData returns a List&lt;object&gt; of this box's
	/// rows rather than a single RandomBoxData.
	/// </summary>
	[EnumClassValue(typeof(RandomBoxData), "RandomBox")] RandomBox,
	/// <summary>
	/// The file name differs from the value name; loading uses the attribute's name.
	/// </summary>
	[EnumClassValue(typeof(AIData), "AISettingData")] AISettingData,
	[EnumClassValue(typeof(MobDebut), "MobDebut")] MobDebut,
	[EnumClassValue(typeof(ObstacleDebutData), "ObstacleDebut")] ObstacleDebut,
	[EnumClassValue(typeof(ActivityData), "Activity")] Activity,
}
