/*
 * Loads every sprite in a Resources spritesheet once, then finds sprites by name with a linear
 * search over a parallel name array. An unknown name returns null, and with duplicate names the
 * first match wins.
 */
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
        int index = Array.IndexOf(names, name);
        return index < 0 ? null : sprites[index];
    }
}
