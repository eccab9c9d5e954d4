using UnityEngine;

/// <summary>
/// A sprite that shows one of its preset sprite names by state index (rank, rarity...).
/// </summary>
public class MultiStateSprite : MonoBehaviour
{
    [SerializeField]
    private UISprite targetSprite;
    [SerializeField]
    private string[] stateSprites = new string[] { };

    public void SetState(int state)
    {
        if (stateSprites.Length == 0)
        {
            return;
        }
        if (targetSprite == null)
        {
            targetSprite = GetComponent<UISprite>();
        }
        if (targetSprite != null)
        {
            targetSprite.spriteName = stateSprites[Mathf.Clamp(state, 0, stateSprites.Length - 1)];
        }
    }
}
