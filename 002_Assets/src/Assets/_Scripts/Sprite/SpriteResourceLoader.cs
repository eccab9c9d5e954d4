/*
 * Builds resource paths for character, pet, skateboard, gift, collectable, floor and room-colour
 * sprites and loads them through ResourceCenter. Each method only formats a fixed folder and
 * prefix around a name. The as-cast gives null if Load returns null or a non-Sprite asset, so
 * callers must handle null. The Character and Skateboard overloads also return null for a null
 * argument instead of reading its texture name.
 */
using UnityEngine;

public static class SpriteResourceLoader
{
    #region 2D Sprite
    public static Sprite CreateCharacter2DSprite(Character Character)
    {
        if (Character == null)
        {
            return null;
        }

        return ResourceCenter.Load(string.Format("UI/CharacterIcon/Icon_{0}", Character.HumanTextureName)) as Sprite;
    }

    public static Sprite GetGiftIcon2DSprite(string iconName)
    {
        return ResourceCenter.Load(string.Format("UI/FriendGift/{0}", iconName)) as Sprite;
    }

    public static Sprite GetPetIcon2DSprite(Skateboard skateboard)
    {
        if (skateboard != null)
        {
            // Pet icons and skateboard icons share SkateboardTextureName but differ in folder and
            // in the Icon_ versus SkateBoard_ prefix.
            return ResourceCenter.Load(string.Format("UI/PetIcon/Icon_{0}", skateboard.SkateboardTextureName)) as Sprite;
        }
        return null;
    }

	public static Sprite GetSkateboardIcon2DSprite(Skateboard skateboard)
	{
		if (skateboard != null)
		{
			return ResourceCenter.Load(string.Format("UI/SkateboardIcon/SkateBoard_{0}", skateboard.SkateboardTextureName)) as Sprite;
		}
		return null;
	}

    public static Sprite GetBalloonSprite(string spriteName)
    {
        return ResourceCenter.Load(string.Format("Textures/Collectables/Balloon/{0}", spriteName)) as Sprite;
    }

    public static Sprite GetCoinSprite(string spriteName)
    {
        return ResourceCenter.Load(string.Format("Textures/Collectables/Coin/{0}", spriteName)) as Sprite;
    }

    public static Sprite GetFloorSprite(string spriteName)
    {
        return ResourceCenter.Load(string.Format("Textures/Foreground/{0}", spriteName)) as Sprite;
    }

    public static Sprite GetPlatformColorSprite(string spriteName)
    {
        return ResourceCenter.Load(string.Format("UI/MultiplayerRoom/{0}", spriteName)) as Sprite;
    }
    #endregion
}
