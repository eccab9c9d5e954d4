/*
 * Debug view that lists each assigned SpriteRenderer as a 200-pixel-wide button in a scroll view.
 * Clicking a button shows the whole texture behind that sprite at full size, drawn from x = 200
 * beside the list.
 */
using UnityEngine;

public class ShowSpriteTexture : MonoBehaviour {
    public SpriteRenderer[] renderers = new SpriteRenderer[0];
    public Texture spriteTexture;
    private Vector2 scrollPos;
	// Use this for initialization
	void Start () {
	
	}
	
	// Update is called once per frame
	void Update () {
	
	}

    void OnGUI()
    {
        scrollPos = GUILayout.BeginScrollView(scrollPos);
        foreach(var r in renderers)
        {
            if(GUILayout.Button(r.name, GUILayout.Width(200)))
            {
                spriteTexture = r.sprite.texture;
            }
        }
        GUILayout.EndScrollView();
        if(spriteTexture != null)
        {
            GUI.DrawTexture(new Rect(200, 0, spriteTexture.width, spriteTexture.height), spriteTexture);
        }
    }
}
