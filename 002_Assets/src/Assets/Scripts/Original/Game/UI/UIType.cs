// The panels UIManager shows and hides.
public enum UIType
{
	Main,
	MailBox,
	JewelShop,
	GiftLottery,
	GetNewPetUI,
	GetUpgradePetUI,
	AccountLevelUp,
	LevelComplete,
	RelaySelectUI,
	AdvertiseUI,
	UserInfoUI,
	MultiplayerRoom,
	ChatWindowUI,
	MultiPlayerLevelUI,
}
