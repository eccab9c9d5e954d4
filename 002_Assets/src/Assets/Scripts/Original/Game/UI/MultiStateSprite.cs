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

    public int State { get; private set; }

    public void SetState(int state)
    {
        if (stateSprites.Length > 0)
        {
            state = Mathf.Clamp(state, 0, stateSprites.Length - 1);
        }
        State = state;

        if (targetSprite == null)
        {
            targetSprite = GetComponent<UISprite>();
        }
        if (targetSprite != null && state < stateSprites.Length)
        {
            targetSprite.spriteName = stateSprites[state];
        }
    }
}
