/*
 * Loads a configured list of prefabs from Resources, keeps each loaded asset, and can instantiate
 * it under a parent. On a level load while no instance is registered, it loads the synchronous
 * entries whose LoadType matches the current game mode at once and then registers this component
 * as the static instance. Asynchronous entries are then loaded one after another in a coroutine.
 * GetPreloadedPrefab looks up an entry by name through that static instance.
 */
using UnityEngine;
using System.Collections;

using System.Collections.Generic;

public class PrefabPreloader : MonoBehaviour {
	
	public enum PreloadType{
		TYPE_ALWAYS,
		TYPE_DEATHMATCH,
		TYPE_BOSSRAID,
		TYPE_CRACK,
		TYPE_DAILY,
		TYPE_SINGLE,
	}
	
	[System.Serializable]
	public class PrefabInfo{
		public string PrefabName;
		public PreloadType[] LoadType;
		public bool LoadAsync;
		public Transform InstantiateParent;
		public Vector3 InstantiatePos;
		private GameObject loadedPrefab;
		
		public GameObject LoadedPrefab{
			get{
				return loadedPrefab;
			}
		}
		
		/// <summary>
		/// Returns true as soon as any listed type matches: TYPE_ALWAYS always matches, while the
		/// other types match only when JDConfig reports that mode. An empty array returns false.
		/// </summary>
		public bool CanLoad(){
			int count = LoadType.Length;
			for(int i = 0; i < count; ++i){
				PreloadType t = LoadType[i];
				if(
					(t == PreloadType.TYPE_BOSSRAID && JDConfig.Instance.IsBossRaid())
					||
					(t == PreloadType.TYPE_DEATHMATCH && JDConfig.Instance.IsPVP())
					||
					(t == PreloadType.TYPE_SINGLE && JDConfig.Instance.IsSingleNormal())
					||
					(t == PreloadType.TYPE_CRACK && JDConfig.Instance.IsCrack())
					||
					(t == PreloadType.TYPE_DAILY && JDConfig.Instance.IsDailyDungeon())
					||
					t == PreloadType.TYPE_ALWAYS
					){
					return true;
				}
			}
			return false;
		}
		
		/// <summary>
		/// The asset is recorded even when it is null or there is no parent; a copy is made only
		/// when InstantiateParent is set, and true means a copy exists.
		/// </summary>
		public bool TryInstantiate(GameObject prefab){
			loadedPrefab = prefab;
			if(loadedPrefab != null && InstantiateParent != null){
				var go = Instantiate(prefab) as GameObject;
				if(go != null && InstantiateParent != null){
					Transform tr = go.transform;
					
    				tr.parent = InstantiateParent;
    				tr.localPosition = InstantiatePos;
				}
				return go != null;
			}
			return false;
		}
	}

	public PrefabInfo[] _prefabInfos;
	private Dictionary<string, PrefabInfo> _nameToInfo = new Dictionary<string, PrefabInfo>();
	private static PrefabPreloader _inst = null;
	
	void OnLevelWasLoaded(int level) {
		// After the first level load, the loading code won't execute again.
		if(_inst == null){
    		string currScene = Application.loadedLevelName;
			bool hasLoadAsync = false;
			
			foreach(var info in _prefabInfos){
				// PrefabName must be unique, because Dictionary.Add throws on a repeated key,
				// which ends this pass before _inst is set.
				_nameToInfo.Add(info.PrefabName, info);
    			// check load type
				if(info.LoadAsync){
					hasLoadAsync = true;
				}else if(info.CanLoad()){
					info.TryInstantiate(Resources.Load(info.PrefabName) as GameObject);
				}
    		}

			// The instance is registered before the async loads start, so lookups work meanwhile
			// and return null for async entries that have not finished.
			_inst = this;

			if(hasLoadAsync){
				StartCoroutine(processLoadPrefabAsync());
			}
		}
	}
	
	IEnumerator processLoadPrefabAsync(){
		string currScene = Application.loadedLevelName;
		yield return null;
		foreach(var info in _prefabInfos){
			if(!info.LoadAsync)
				continue;
			if(!info.CanLoad())
				continue;
			ResourceRequest r = Resources.LoadAsync(info.PrefabName);
			// Each request is awaited before the next one starts, so async prefabs load one at a
			// time in array order.
			yield return r;
			info.TryInstantiate(r.asset as GameObject);
		}
	}
	
	/// <summary>
	/// Returns null when no instance is registered, when the name is unknown, or when the entry was
	/// skipped or has not loaded yet.
	/// </summary>
	public static GameObject GetPreloadedPrefab(string name){
		PrefabInfo v = null;
		if(_inst != null && _inst._nameToInfo.TryGetValue(name, out v)){
			return v.LoadedPrefab;
		}else{
			return null;
		}
	}
}
