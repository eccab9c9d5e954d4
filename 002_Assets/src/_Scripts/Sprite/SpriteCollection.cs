using UnityEngine;
using System;

public class SpriteCollection {

    private Sprite[] sprites;
    private string[] names;

    public SpriteCollection(string spritesheet)
    {
        sprites = Resources.LoadAll<Sprite>(spritesheet);
        names = new string[sprites.Length];
        for(int i = 0; i < names.Length; i ++)
        {
            names[i] = sprites[i].name;
        }
    }

    public Sprite GetSprite(string name)
    {
        return sprites[Array.IndexOf(names, name)];
    }
}
