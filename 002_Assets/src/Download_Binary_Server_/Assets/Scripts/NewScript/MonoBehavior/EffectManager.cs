/*
 * Pools the obstacle-appearance and warning effects from Prefabs/Effect, pre-filling ten of each
 * once. Recycled objects go back to local zero and are deactivated. Objects being set up draw
 * their first sprite on the UI layer at order 2.
 */
using UnityEngine;

public class EffectManager : GameObjectPoolManager<EffectManager> {
    
    protected override void Start()
    {
        this.managerName = "EffectManager";
        this.prefabPath = "Prefabs/Effect";
        base.Start();
    }

    public override void Init()
    {
        if (this.HasInit)
        {
            return;
        }
        for (int i = 0; i < 10; i++) {
            GameObject obj = this.LoadGameObject ("ObstacleAppearEffect", null);
            this.RecycleGameObject (obj);
        }
        for (int i = 0; i < 10; i++) {
            GameObject obj = this.LoadGameObject ("warning", null);
            this.RecycleGameObject (obj);
        }
        this.HasInit = true;
    }
    protected override void BeforeRecycle(GameObject go)
    {
        // Null objects are ignored in both hooks rather than throwing.
        if (go == null) {
            return;
        }
        go.transform.localPosition = Vector3.zero;
        go.SetActive(false);
    }
    protected override void AfterObjSetup(GameObject go)
    {
        if (go == null) {
            return;
        }
        SpriteRenderer sprite = go.GetComponentInChildren<SpriteRenderer> ();
        if (sprite != null) {
            sprite.sortingLayerName = "UI";
            sprite.sortingOrder = 2;

        }
    }
}
