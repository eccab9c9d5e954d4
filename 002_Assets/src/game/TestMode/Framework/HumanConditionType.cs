// What unlocks a character (column HumanCondition of the Character table).
public enum HumanConditionType
{
	None = 0,
	Score = 1,
	FriendNum = 2,
	Level = 3,
	HpLv = 4,
	BallonLv = 5,
	CoinLv = 6,
	CharacterNum = 7,
	SkateboardNum = 8,
	TreasureNum = 9,
	FullCharacterNum = 10,
	FullSkateboardNum = 11,
	FullTreasureNum = 12,
}
