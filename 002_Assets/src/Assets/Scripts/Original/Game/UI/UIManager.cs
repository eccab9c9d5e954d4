/*
 * Creates UI panels lazily as child GameObjects keyed by name, adding the given component on
 * creation, and shows, hides or messages them by UIType. A UIType maps to its name through
 * ToString and to a component through a switch; types with no case get a bare GameObject. A
 * destroyed panel is rebuilt on the next lookup, because a cached entry that compares equal to
 * null counts as missing. The named properties expose particular panels, creating them on first
 * access.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

// Keeps the UI panels: each is a child object made with its component on first use, then shown and hidden.
public class UIManager : UnitySingleton<UIManager>
{
	private Dictionary<string, GameObject> m_panels = new Dictionary<string, GameObject>();

	public GameObject Panel(string name, Type component, bool active = false)
	{
		GameObject go;
		// Unity's overloaded null check makes a destroyed panel fail this test, so it is rebuilt
		// and the stale entry overwritten.
		if (!m_panels.TryGetValue(name, out go) || go == null)
		{
			go = new GameObject(name);
			go.transform.parent = transform;
			// The active flag applies only at creation; an existing panel keeps whatever state it
			// has.
			go.SetActive(active);
			if (component != null)
				go.AddComponent(component);
			m_panels[name] = go;
		}
		return go;
	}

	public GameObject Panel(UIType type)
	{
		return Panel(type.ToString(), PanelComponent(type));
	}

	static Type PanelComponent(UIType type)
	{
		switch (type)
		{
			case UIType.JewelShop: return typeof(global::JewelShopUI);
			case UIType.GetNewPetUI: return typeof(GetNetPetUI);
			case UIType.GetUpgradePetUI: return typeof(global::GetUpgradePetUI);
			case UIType.AccountLevelUp: return typeof(global::AccountLevelUpUI);
			case UIType.LevelComplete: return typeof(LevelCompleteUI);
			case UIType.UserInfoUI: return typeof(UserInfoUI);
			case UIType.MultiplayerRoom: return typeof(global::MultiplayerRoomUI);
			case UIType.ChatWindowUI: return typeof(global::ChatWindowUI);
			case UIType.MultiPlayerLevelUI: return typeof(MultiPlayerLevelUIControl);
		}
		// UIType.Main or MailBox, for example, reach here, so their panels carry no component.
		return null;
	}

	public bool IsShowing(UIType type)
	{
		GameObject go;
		// Checks the cache only, so it never creates a panel; activeSelf ignores whether parents
		// are active.
		return m_panels.TryGetValue(type.ToString(), out go) && go != null && go.activeSelf;
	}

	public void ShowUI(UIType type)
	{
		Panel(type).SetActive(true);
	}

	public void HideUI(UIType type)
	{
		GameObject go;
		if (m_panels.TryGetValue(type.ToString(), out go) && go != null)
			go.SetActive(false);
	}

	public void ReflashUI(UIType type)
	{
		// Sends only to an active panel; DontRequireReceiver means no error if no component on it
		// handles Reflash.
		if (IsShowing(type))
			m_panels[type.ToString()].SendMessage("Reflash", SendMessageOptions.DontRequireReceiver);
	}

	public void ShowUserInfo(UserInfoData data)
	{
		ShowUI(UIType.UserInfoUI);
		// ShowUI has already created the panel, so this Panel call returns the same object; Info
		// is set after activation.
		Panel(UIType.UserInfoUI).GetComponent<UserInfoUI>().Info = data;
	}

	public void ClearTempCostDisplay()
	{
		if (IsShowing(UIType.Main))
			m_panels[UIType.Main.ToString()].SendMessage("ClearTempCostDisplay", SendMessageOptions.DontRequireReceiver);
	}

	public void ShowDebugText(string text)
	{
		Debug.Log(text);
	}

	public GameObject GetNewPetUI { get { return Panel(UIType.GetNewPetUI); } }
	public GameObject GetUpgradePetUI { get { return Panel(UIType.GetUpgradePetUI); } }
	public GameObject DiamondShopUI { get { return Panel(UIType.JewelShop); } }
	public GameObject MultiplayerRoomUI { get { return Panel(UIType.MultiplayerRoom); } }
	public GameObject ChatWindowUI { get { return Panel(UIType.ChatWindowUI); } }
	public GameObject GlobalRankingUI { get { return Panel("GlobalRankingUI", typeof(global::GlobalRankingUI)); } }
	public GameObject TreasureUI { get { return Panel("TreasureUI", typeof(global::TreasureUI)); } }
	public GameObject TreasureUpgradeUI { get { return Panel("TreasureUpgradeUI", typeof(global::TreasureUpgradeUI)); } }
	public GameObject TreasureBoxUI { get { return Panel("TreasureBoxUI", typeof(global::TreasureBoxUI)); } }
	public CharacterUpgradeUI CharacterUpgradeUI { get { return Panel("CharacterUpgradeUI", typeof(global::CharacterUpgradeUI)).GetComponent<CharacterUpgradeUI>(); } }
	public AccountLevelUpUI AccountLevelUpUI { get { return Panel(UIType.AccountLevelUp).GetComponent<AccountLevelUpUI>(); } }
	public DamageRed DamageRed { get { return Panel("DamageRed", typeof(global::DamageRed), true).GetComponent<DamageRed>(); } }
	public BlackFader BlackFader { get { return Panel("BlackFader", typeof(global::BlackFader), true).GetComponent<BlackFader>(); } }
}
