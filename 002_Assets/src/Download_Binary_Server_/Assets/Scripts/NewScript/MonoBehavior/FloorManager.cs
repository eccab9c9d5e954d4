/*
 * Pools road segments from Prefabs/ForegroundLayer, pre-filling 500 in Init, and gives each
 * segment being set up the floor sprite named in the last SpawnFloor call.
 */
using UnityEngine;

public class FloorManager: GameObjectPoolManager<FloorManager> {
    string currentSprite = string.Empty;

    protected override void Start()
    {
        this.managerName = "FloorManager";
        this.prefabPath = "Prefabs/ForegroundLayer";
        base.Start();
    }
    
    public override void Init()
    {
        for (int i = 0; i < 500; ++i)
        {
            GameObject obj = this.LoadGameObject("road", null);
            this.RecycleGameObject(obj);
        }
    }

    public void SpawnFloor(string spritename, Vector3 position, Transform parent)
    {
        // AfterObjSetup reads this field, so the name is stored before SpawnGameObject runs.
        this.currentSprite = spritename;
        this.SpawnGameObject("road", position, parent);
    }

    protected override void BeforeRecycle(GameObject go)
    {
    }

    protected override void AfterObjSetup(GameObject go)
    {
        SpriteRenderer sprite = go.GetComponentInChildren<SpriteRenderer>();
        if (sprite != null)
        {
            sprite.sortingLayerName = "Foreground";
            sprite.sortingOrder = 0;

            Sprite spr = SpriteResourceLoader.GetFloorSprite(this.currentSprite);
            // An unknown name keeps the prefab's own sprite, but the renderer still moves to
            // Foreground at order 0.
            if (spr != null)
            {
                sprite.sprite = spr;
            }
        }
    }
}
