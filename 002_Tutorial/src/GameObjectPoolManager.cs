using UnityEngine;
using System.Collections;

/// <summary>
/// 미리 게임 로딩때 Item의 HashKey를 생성해 Malloc을 방지하고, 메모리 Fragmentation을 줄이기 위해서 적용
/// </summary>
public class GameObjectPoolManager : MonoBehaviour 
{
	private static GameObjectPoolManager _instance = null;
    /// <summary>
    /// Creates a host object when none is in the scene. Awake on the new component also sets
    /// _instance, so the second lookup returns that same component.
    /// </summary>
    public static GameObjectPoolManager Instance
    {
		get
        {
			if (_instance == null) {
				_instance = (GameObjectPoolManager)FindObjectOfType(typeof(GameObjectPoolManager));
				
				if (_instance == null) {
					GameObject poolManagerGameObject = new GameObject();
					poolManagerGameObject.AddComponent<GameObjectPoolManager>();
					poolManagerGameObject.name = "GameObjectPoolManager";
					_instance = (GameObjectPoolManager)FindObjectOfType(typeof(GameObjectPoolManager));
				}
			}
			return _instance;
		}
	}

    // AWAKE
    void Awake() { _instance = this; }

    // Destrunctor
    void OnDestroy()
    {
        // Release memory whenever gameobject which this component has been attached destroy
        foreach (DictionaryEntry pair in _pools)
        {
            GameObjectPool pool = (GameObjectPool)pair.Value;
            // Both tables are emptied so no pooled clone is kept past the manager.
            pool.Clear(true);
        }
        _pools.Clear();

        foreach (DictionaryEntry pair in _preloadedObjectPools)
        {
            GameObjectPool pool = (GameObjectPool)pair.Value;
            pool.Clear(true);
        }
        _preloadedObjectPools.Clear();
        // Clearing the static reference lets the next Instance access build a fresh manager with
        // empty pools.
        _instance = null;
    }        

	//
    //   Pools
    //
    private Hashtable _pools = new Hashtable();
    private Hashtable _preloadedObjectPools = new Hashtable();

    // Create drop item pool
    public GameObjectPool CreateDropItemPool(uint id, uint count)
    {
        // Pools are keyed by item id. count applies only when the pool is first made; an existing
        // pool is returned as it is.
        if (!_pools.ContainsKey(id))
        {
            TorchItemDef.ItemData item = TorchItemManager.Instance.GetItemData(id);
            // When item data, path or prefab is missing, nothing is cached, so a later call tries
            // again.
            if (item == null) return null;

            string itemPrefabPath = TorchItemManager.Instance.LoadPath_ItemDropPrefab(item.category, id);
            if (itemPrefabPath == null) return null;            
            GameObject dropItemPrefab = Resources.Load(itemPrefabPath) as GameObject;
            if (dropItemPrefab == null) return null;

            GameObjectPool itemPool = new GameObjectPool(dropItemPrefab.transform, count, null, true);
            _pools[id] = itemPool;

            return itemPool;
        }
        else
        {
            return (GameObjectPool)_pools[id];
        }
    }

    // 특정 Item Prefab 을, Pool 로 관리. 이미 존재하면 생성된 Pool 을 반환
    public GameObjectPool GetItemPool(uint id)
    {
        if (!_pools.ContainsKey(id)) return null;
        else return (GameObjectPool)_pools[id];
    }

    // Preload mobs for improving performance (Avoiding allocation)
    public GameObjectPool CreateMobPool(TorchRaceContext.eRaceID objectType, GameObject prefab, int initialPoolSize)
    {
        GameObjectPool itemPool;
        Transform mobPrefab = prefab.transform;
        // The prefab is registered before the ladder check, so ladders still get a prefab even
        // though they get no pool.
        TorchRaceContext.Instance.SetMobPrefab(objectType, mobPrefab);

        // Ladder는 GameObject 이므로, Pooling 처리 할 수 없다.
        if (objectType == TorchRaceContext.eRaceID.e_Ladder) return null;

        // 탈론의 땅의 경우, 몹 생성순서로 인하여 FindObject 에러가 발생하게 됨으로, Cache 처리함
        // -> 탈론의 땅외에서는 Cache 할 필요 없음 (GetMobPool()에서 아래의 정보를 사용하지 않음)
        if (_preloadedObjectPools.ContainsKey(objectType)) itemPool = (GameObjectPool)_preloadedObjectPools[objectType];
        else itemPool = new GameObjectPool(mobPrefab, (uint)initialPoolSize, null, true);

        // A repeat call for the same race reuses the cached pool, so the new prefab and size do
        // not rebuild it.
        if (!_preloadedObjectPools.ContainsKey(objectType))
        {
            _preloadedObjectPools.Add(objectType, itemPool);
        }

        // Create Cloned objects up to 'initialPoolSize'
        for (int i = 0; i < initialPoolSize; ++i)
        {
            // Each spawned clone is handed straight back, so the loop leaves no mob active in the
            // scene.
            GameObject clonedItem = itemPool.Spawn(Vector3.zero, Quaternion.identity);
            itemPool.Destroy(clonedItem);
        }
        return itemPool;
    }

	// Mob Pool 을 반환
	public GameObjectPool GetMobPool(TorchRaceContext.eRaceID objectType) 
	{
        if (_preloadedObjectPools.ContainsKey(objectType))
            return (GameObjectPool)_preloadedObjectPools[objectType];
        else
            return null;
    }
}
