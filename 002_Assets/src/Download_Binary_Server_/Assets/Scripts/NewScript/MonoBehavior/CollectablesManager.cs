/*
 * Pre-fills an object pool with collectable prefabs from Prefabs/Collectables and adjusts them as
 * they enter and leave the pool. Init loads each kind a fixed number of times and recycles every
 * instance at once, so later spawns reuse idle objects. HasInit makes repeat calls return early.
 * The overrides reset a collectable's position on recycle and raise its sprites into the
 * foreground on setup.
 */
using UnityEngine;

public class CollectablesManager: GameObjectPoolManager<CollectablesManager> {
    
    protected override void Start()
    {
        this.managerName = "CollectablesManager";
        this.prefabPath = "Prefabs/Collectables";
        base.Start();
    }
    
    public override void Init()
    {
        if (this.HasInit)
        {
            return;
        }
        // Orbs, coins and circles get 100 instances each, the two power-ups 5 each, and the item
        // effect 10.
        for (int i = 0; i < 100; ++i) {
            GameObject obj = this.LoadGameObject("Orb_G", null);
            this.RecycleGameObject(obj);
        }

        for (int i = 0; i < 100; ++i) {
            GameObject obj = this.LoadGameObject("Orb_B", null);
            this.RecycleGameObject(obj);
        }

        for (int i = 0; i < 100; ++i) {
            GameObject obj = this.LoadGameObject("Orb_R", null);
            this.RecycleGameObject(obj);
        }

        for (int i = 0; i < 100; ++i) {
            GameObject obj = this.LoadGameObject("Coin", null);
            this.RecycleGameObject(obj);
        }

        for (int i = 0; i < 5; ++i) {
            GameObject obj = this.LoadGameObject("EnLarge", null);
            this.RecycleGameObject(obj);
        }

        for (int i = 0; i < 5; ++i) {
            GameObject obj = this.LoadGameObject("Magnet", null);
            this.RecycleGameObject(obj);
        }
        
        for (int i = 0; i < 100; ++i) {
            GameObject obj = this.LoadGameObject("circle", null);
            this.RecycleGameObject(obj);
        }
        
        for (int i = 0; i < 10; ++i) {
            GameObject obj = this.LoadGameObject("ItemEffect1", null);
            this.RecycleGameObject(obj);
        }

        this.HasInit = true;
    }

    protected override void BeforeRecycle(GameObject go)
    {
        Collectable collectable = go.GetComponentInChildren<Collectable>();
        if (collectable != null)
        {
            // Recentres the Collectable child so a reused object starts at its pooled parent's
            // origin.
            collectable.transform.localPosition = Vector3.zero;
            collectable.ResetEffectPosition();
        }
    }

    protected override void AfterObjSetup(GameObject go)
    {
        foreach (var spr in go.GetComponentsInChildren<SpriteRenderer>(true))
        {
            spr.sortingLayerName = "Foreground";
            // Orders under 50 are shifted up by 50, so 3 becomes 53 while 50 or 70 keep their
            // value. Inactive children are included.
            if (spr.sortingOrder < 50)
            {
                spr.sortingOrder = 50 + spr.sortingOrder;
            }
        }
    }

    public bool HasGameObjectInstance(string name)
    {
        return this.m_Pool.HasGameObjectInstance(name);
    }
}
