/*
 * Keeps a registry that maps numeric object IDs to the Transforms of spawned characters, the local
 * player character, remote player characters and other objects, and answers nearest-target queries
 * over it. Spawning paths try a parked background object, then a pooled instance, then a fresh
 * prefab instance. They set type, ID and status on the character controller and record the
 * Transform in the table. Destroying paths remove the entry and either hand the object back to its
 * pool or destroy it. Spawns raise the shared _maxObjectId past the IDs they record, so locally
 * issued IDs skip those already in use. Nearest-target searches filter lazy enumerators and
 * measure from the local player character, so it must be set before they are called.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using SecureTypeForUnity;

/// <summary>
/// A MonoBehaviour so it can survive scene loads and run coroutines; the registry fields below live
/// on the instance that Instance resolves to.
/// </summary>
public class ObjectManager : MonoBehaviour {
	
	#region singleton
	/// <summary>
	/// Cached singleton; Awake overwrites it with the most recently awakened instance, and the
	/// getter fills it lazily while it is still null.
	/// </summary>
	private static ObjectManager _instance = null;
	
	/// <summary>
	/// Looks for an existing ObjectManager in the scene first; only when none exists does it create
	/// a GameObject named ObjectManager, add the component and look it up again.
	/// </summary>
	public static ObjectManager Instance{
		get {
			if (_instance == null) {
				_instance = FindObjectOfType(typeof(ObjectManager)) as ObjectManager;
				if (_instance == null) {
					GameObject go = new GameObject();
					go.AddComponent<ObjectManager>();
					go.name = "ObjectManager";
					_instance = FindObjectOfType(typeof(ObjectManager)) as ObjectManager;
				}
			}
			return _instance;
		}
	}
	
	/// <summary>
	/// Claims the singleton slot and marks the GameObject to survive scene loads, which keeps the
	/// object table across scenes until Clear is called.
	/// </summary>
	void Awake () {
		_instance = this;
		DontDestroyOnLoad(transform.gameObject);
		DontDestroyOnLoad (this);
	}
	#endregion

	/// <summary>
	/// Transform of the local player character; null until SpawnLocalPC or FindLocalPCWithTag sets
	/// it, and every distance query measures from it.
	/// </summary>
	private Transform _localPC = null;
	/// <summary>
	/// Table key of the local player character; starts at 0 and Clear puts it back to 0.
	/// </summary>
	private uint _localPCObjectId = 0;
	
	/// <summary>
	/// Live mob count: raised when a spawn finds a TorchMobAIController, lowered by the pooled and
	/// special-race paths of destroyObject, and zeroed by Clear.
	/// </summary>
	private int _mobCount = 0;
	
	/// <summary>
	/// Maps uint object ID to Transform. The spawn methods, ShowBgObject and RegistObject add
	/// entries; DestroyObject, ReplaceLocalPCObjectId and DestroyAllObjects remove them.
	/// </summary>
	private Hashtable _objectTable = new Hashtable();
	/// <summary>
	/// Next locally issued ID; starts at 1, and Clear puts it back to 1.
	/// </summary>
	private uint _maxObjectId = 1;
	
	/// <summary>
	/// Background objects parked inactive by HideBgObject, waiting for ShowBgObject to reuse one at
	/// the same spot.
	/// </summary>
	private List<GameObject> _bgObjects = new List<GameObject>();	
	
	
	
	/// <summary>
	/// Returns the live table itself, so changes a caller makes to it affect every query here.
	/// </summary>
	public Hashtable GetObjectTable(){ return _objectTable; }
	
	/// <summary>
	/// Lazily yields registered characters of type T that are alive, on a different team from the
	/// local player character, not waiting for ring-out and not carrying a TorchMobTransporter. The
	/// filters run as the caller iterates, so the table must not change during the loop; a
	/// Hashtable enumerator throws once its table is modified. Each entry with a controller calls
	/// GetLocalPCController().GetTeamID(), so a local player character must exist.
	/// </summary>
	public IEnumerable<T> CharacterEnumarator<T>(float dist_check = float.MaxValue) where T : TorchCharacterController
	{
		// Squares the limit once so it can be compared with sqrMagnitude without a square root;
		// float.MaxValue is left as is and means no limit. Example: 5 becomes 25, and a target
		// offset by (3, 0, 4) has sqrMagnitude 25, which is not greater, so it is kept.
		if( dist_check != float.MaxValue )
			dist_check *= dist_check;
	
		foreach( DictionaryEntry entry in _objectTable )
		{
			Transform character = entry.Value as Transform;
			if( null == character )
				continue;
		
			TorchCharacterController charController =
				character.GetComponentInCache<TorchCharacterController>(recursivelyFind: true);
		
			if( null == charController )
				continue;
			//죽은 몬스터는 처리하지 않는다.
			if( charController.IsDeadReserved() )
				continue;
			//같은 파티에 속한 내 PC는 처리하지 않는다.
			if( charController.GetTeamID() == GetLocalPCController().GetTeamID() )
				continue;
			
			//돌풍 가랏 중이면 검사하지 않는다.
			if( charController._isWaitForRingOut )
				continue;
		
			if( false == charController is T)
				continue;

			//소환수는 처리하지 않는다.
			if( null != charController.GetComponentInCache<TorchMobTransporter>(recursivelyFind: true) )
				continue;
		
			if( dist_check != float.MaxValue )
			{
				Vector3 vec = GetLocalPCController().transform.position - character.transform.position;
				if( vec.sqrMagnitude > dist_check )
					continue;
			}
			
			yield return (T)charController;
		}
	}
	
	/// <summary>
	/// Yields breakable objects from two sources without repeats: first those in the object table
	/// via CharacterEnumarator, then those from BreakObjectManager that were not already yielded.
	/// </summary>
	public IEnumerable<BgBreakableBehaviour> BreakableEnumator( float dist_check = float.MaxValue )
	{
		Dictionary<BgBreakableBehaviour, bool> already_checked = new Dictionary<BgBreakableBehaviour, bool>();
		
		foreach( BgBreakableBehaviour it in CharacterEnumarator<BgBreakableBehaviour>(dist_check) )
		{
			yield return it;
			// The mark is recorded when the caller asks for the next item; the second loop only
			// starts after the first is exhausted, so every object from the first loop is marked
			// by then.
			already_checked[ it ] = true;
		}
		
		foreach( BgBreakableBehaviour it in MonobehaviourSingleton<BreakObjectManager>.Instance.Enumarator(dist_check) )
		{
			//이미 체크 된 오브젝트면 넘어가자
			if( already_checked.ContainsKey(it) )
				continue;
				
			yield return it;
		}
	}
	
	/// <summary>
	/// Returns the unbroken breakable nearest to the local player character, or null when none
	/// passes the filters. Ties keep the one seen first because the comparison is strict.
	/// </summary>
	public BgBreakableBehaviour GetNearByBreakableObj(
		float dist_check = float.MaxValue,
		bool except_ring_out_obj = true
	)
	{
		float minDist = float.MaxValue;
		BgBreakableBehaviour minObj = null;
		
		// 파괴한 오브젝트는 검사에서 제외 시키지 위해서 & 서버에서 브로드 캐스팅해주는 오브젝트들만 검사하게 하기 위해서.
		foreach( var breakableBehaviour in BreakableEnumator( dist_check ) )
		{
			BgBreakableBehaviour findedBgBehaviour
				= breakableBehaviour.GetComponentInCache<BgBreakableBehaviour>(recursivelyFind: true);
			if( findedBgBehaviour == null )
				continue;
				
			if( findedBgBehaviour._isBreaked )
				continue;
			
			if( except_ring_out_obj )
			{
				//돌풍같은 속성의 오브젝트는 검사에서 제외시킨다.
				if( breakableBehaviour.GetComponentInCache<RingOutObjBehaviour>(recursivelyFind: true) != null )
					continue;
			}

			Vector3 vec = GetLocalPCController().transform.position - breakableBehaviour.transform.position;
			if (vec.sqrMagnitude < minDist) {
				minDist = vec.sqrMagnitude;
				minObj = breakableBehaviour;
			}
		}
		
		return minObj;
	}
	
	/// <summary>
	/// Returns the nearest unused background object from BgObjectManager. It skips shrines when
	/// ignore_shrine is set and skips any Transform present as a key in ignore_list; the values of
	/// ignore_list are not read here.
	/// </summary>
	public BgObjBehaviour GetNearbyBackgroundObj(
		float dist_check = float.MaxValue,
		bool ignore_shrine = true,
		Dictionary<Transform, IgnoreTargetInfo> ignore_list = null
	)
	{
		float minDist = float.MaxValue;
		BgObjBehaviour minObj = null;
		
		foreach(BgObjBehaviour enumObj in MonobehaviourSingleton<BgObjectManager>.Instance.BgObjectEnumator(dist_check) )
		{		
			BgObjBehaviour bgObj = enumObj.GetComponentInCache<BgObjBehaviour>(recursivelyFind: true);
			
			if( bgObj == null ) 
				continue;
				
			if( bgObj.IsUsed() )
				continue;
			
			if( ignore_shrine )
			{
				if( enumObj.GetComponentInCache<ShrineBehaviour>(recursivelyFind: true) != null )
					continue;
			}
			
			if( ignore_list != null )
			{
				if( ignore_list.ContainsKey( enumObj.transform ) ) 
					continue;
			}
			
			Vector3 vec = GetLocalPCController().transform.position - enumObj.transform.position;
			if (vec.sqrMagnitude < minDist) {
				minDist = vec.sqrMagnitude;
				minObj = enumObj;
			}
		}
		
		return minObj;
	}
	
	/// <summary>
	/// Scans every chest in the object table with no distance limit, skips used ones, and returns
	/// the nearest as a BgObjBehaviour, or null when none remains.
	/// </summary>
	public BgObjBehaviour GetNearByChestObj()
	{
		float minDist = float.MaxValue;
		ChestBehaviour minObj = null;

		foreach(ChestBehaviour chest in CharacterEnumarator<ChestBehaviour>() )
		{	
			ChestBehaviour chestController = chest.GetComponentInCache<ChestBehaviour>(recursivelyFind: true);
			if (chestController.IsUsed()) {
				continue;
			}

			Vector3 vec = GetLocalPCController().transform.position - chest.transform.position;
			if (vec.sqrMagnitude < minDist) {
				minDist = vec.sqrMagnitude;
				minObj = chest;
			}
		}
		
		return minObj;
	}
		
	/// <summary>
	/// Returns the mob the local player character should target. check_range filters by
	/// straight-line distance before any priority is applied. Mobs that ObjectFinder reports as
	/// attack-disabled are skipped, as are Transforms in ignore_list.
	/// </summary>
	public TorchMobAIController GetNearByMob(
		bool include_spawning = false,
		bool check_priority = false,
		float check_range = float.MaxValue,
		Dictionary<Transform, IgnoreTargetInfo> ignore_list = null
	) 
	{
		float minDist = float.MaxValue;
		TorchMobAIController minMob = null;
		
		foreach (TorchMobAIController charController in CharacterEnumarator<TorchMobAIController>(check_range))
		{		
			TorchMobAIController mobController =
				charController.GetComponentInCache<TorchMobAIController>(recursivelyFind: true);
		
			if( mobController == null )
				continue;
		
			if( ObjectFinder.IsMobAttackDisabled(mobController, include_spawning) )
				continue;
			
			if( ignore_list != null )
			{
				if( ignore_list.ContainsKey( charController.transform ) ) 
					continue;
			}
			
			float dist = 0f;
			
			// With check_priority, each priority point takes 10 units off the distance. Example: a
			// mob 8 units away with priority 1 scores 8 - 10 = -2, which squares to -4, so it
			// beats a priority-0 mob 3 units away that scores 9.
			if( check_priority )
			{
				//어택 우선도를 자체 높여 거리를 체크.
				dist = (GetLocalPCController().transform.position - charController.transform.position).magnitude 
					- (ObjectFinder.GetAttackPriority(mobController) * 10f);
					
				// The sign is kept when squaring, so a negative adjusted distance still ranks
				// nearest.
				dist *= Mathf.Abs(dist);
			}
			else
			{
				Vector3 vec = GetLocalPCController().transform.position - charController.transform.position;
				dist = vec.sqrMagnitude;
			}

			if( dist < minDist ) 
			{
				minDist = dist;
				minMob = charController;
			}
		}
		
		return minMob;
	}
	
	
	/// <summary>
	/// Returns null and logs a warning for an unknown ID, so callers must handle null rather than
	/// expect an exception.
	/// </summary>
	public Transform FindObject(uint objectId)
	{
		if( _objectTable.ContainsKey(objectId) == true )
			return (Transform)_objectTable[ objectId ];
		
		DebugConsole.LogWarning("Can`t Find Object id:" + objectId);
		return null;
	}
	
	/// <summary>
	/// Compares only the stored ID; before any local player character is set the stored ID is 0, so
	/// IsLocalPC(0) returns true then.
	/// </summary>
	public bool IsLocalPC( uint objectId )
	{
		return (_localPCObjectId == objectId ); 
	}
	
	public Transform GetLocalPC()
	{
		return _localPC;
	}

	/// <summary>
	/// Uses the cached Transform when it is set; otherwise it finds the GameObject tagged localPC
	/// and caches it. The ID is taken only if a TorchPCLocalController is found, so the Transform
	/// can be cached while the ID keeps its old value.
	/// </summary>
	public Transform FindLocalPCWithTag()
	{
		if( null == _localPC ) 
		{
			GameObject localPC = GameObject.FindGameObjectWithTag("localPC");
			if(null != localPC)
			{
				_localPC = localPC.transform;
				TorchPCLocalController charController =
					_localPC.GetComponentInCache<TorchPCLocalController>(recursivelyFind: true);
				if(null != charController)
				{
					_localPCObjectId = charController.GetObjectId();
				}
			}
		}
		
		return _localPC;
	}
	
	/// <summary>
	/// Returns null when no local player character is cached; it does not search by tag, so call
	/// FindLocalPCWithTag first if the character was not spawned here.
	/// </summary>
	public TorchPCLocalController GetLocalPCController()
	{
		if( null == _localPC)
			return null;
		
		return _localPC.GetComponentInCache<TorchPCLocalController>(recursivelyFind: true);
	}
	
	/// <summary>
	/// Removes the local player character's table entry by its controller's ID, destroys the
	/// object, then clears the cached Transform; _localPCObjectId is left unchanged. Returns false
	/// when no local player character is cached.
	/// </summary>
	public bool DestroyLocalPC(){
		if(null != _localPC )
		{
			TorchPCLocalController pc = _localPC.GetComponentInCache<TorchPCLocalController>(recursivelyFind: true);
			DestroyObject( pc.GetObjectId() );
			_localPC = null;
			return true;
		}
		return false;
	}

	/// <summary>
	/// Disposes of one object without touching the table; callers remove the entry themselves. With
	/// forceDestroyPermanently the object is destroyed at once, with no OnPreDestroy and no change
	/// to the mob count. Otherwise OnPreDestroy runs, the object goes back to its race's pool when
	/// the pool accepts it, and Destroy is used only when it was not pooled.
	/// </summary>
	void destroyObject(Transform charToDelete, bool forceDestroyPermanently = false){
		if( null == charToDelete )
			return;
		
		TorchCharacterController character =
			charToDelete.GetComponentInCache<TorchCharacterController>(recursivelyFind: true);

		//이 몬스터는 예외적으로 항상 즉시 파괴한다.
		if( character != null && character._objectType == TorchRaceContext.eRaceID.e_Ruin_Hall_Thanatus_2 && !forceDestroyPermanently )
		{
			// Destroyed by its id, it still gets the cleanup and the mob count drop of the pooled path below.
			character.OnPreDestroy();
			if( null != charToDelete.GetComponentInCache<TorchMobAIController>(recursivelyFind: true) )
				_mobCount --;
			forceDestroyPermanently = true;
		}
		
		if( forceDestroyPermanently )
		{
			// DestroyImmediate removes the object during this call, unlike the deferred Destroy
			// further down.
			DestroyImmediate( charToDelete.gameObject );
			return;
		}
		
		
		// Stays true for objects without a TorchCharacterController, so such objects are always
		// destroyed instead of pooled.
		bool needDestroy = true;
		if(null != character)
		{
			character.OnPreDestroy();
			
			if(null != GameObjectPoolManager.Instance )
			{
				GameObjectPool pool = GameObjectPoolManager.Instance.GetMobPool( character.GetObjectType() );
				if(null != pool)
				{
					// A pool that declines the object leaves needDestroy true, so the object is
					// destroyed instead.
					if( pool.Destroy(charToDelete.gameObject) )
						needDestroy = false;
				}
			}

			// The mob count drops whether the object was pooled or destroyed.
			TorchMobAIController mob = charToDelete.GetComponentInCache<TorchMobAIController>(recursivelyFind: true);
			if( null != mob )
				_mobCount --;
		}
		
		// Destroy with a zero delay is still deferred by Unity to the end of the current frame, so
		// the object stays reachable until then.
		if( needDestroy )
			Destroy( charToDelete.gameObject, 0f);
	}

	/// <summary>
	/// Schedules an A* graph rescan after delayTime seconds. Stopping the pending coroutine first
	/// means only the latest request fires: calls at t=0 and t=1, each with delay 2, give one scan
	/// at t=3.
	/// </summary>
	public void RescanPathCollision( float delayTime = 0f )
	{
		StopCoroutine( "Process_DelayPathGen" );
		StartCoroutine( "Process_DelayPathGen", delayTime );
	}
	
	/// <summary>
	/// A non-positive delay runs the scan during the StartCoroutine call itself; no scan happens
	/// when there is no active AstarPath.
	/// </summary>
	IEnumerator Process_DelayPathGen(float delayTime)
	{
		if( 0 < delayTime )
		{
			yield return new WaitForSeconds( delayTime );
		}
		
		if( null != AstarPath.active )
			AstarPath.active.Scan();
	}
	
	/// <summary>
	/// Removes the entry before disposing of the object, so the ID is free even while a deferred
	/// Destroy is pending. Returns false for an unknown ID without side effects.
	/// </summary>
	public bool DestroyObject(uint objectId)
	{
		Transform charToDelete = null;
		if( _objectTable.ContainsKey(objectId) == true )
		{
			charToDelete = (Transform)_objectTable[ objectId ];
			_objectTable.Remove( objectId ) ;
		}
		else//테이블에 없으면 false 리턴~
			return false;
		destroyObject(charToDelete);

		return true;
	}
	
	//모든 object들을 eliminate한다.
	public void Clear() {
		// Destroys every registered object permanently, then resets the local player character,
		// the ID counter, the mob count and the parked background list.
		DestroyAllObjects(false);
		
		_localPC = null;
		_localPCObjectId = 0;
		// IDs restart at 1 after a Clear, so the same numbers are handed out again.
		_maxObjectId = 1;
		_mobCount = 0;
		
		_bgObjects.Clear();
	}
	
	//exceptLocalPC=true이면 destroy되지 않고 살아 남음
	public void DestroyAllObjects(bool exceptLocalPC = false)
	{
		// destroyObject does not touch the table, so iterating it here is allowed; the table is
		// cleared only after the loop. Objects are destroyed permanently, which bypasses pools and
		// OnPreDestroy and leaves _mobCount alone.
		foreach( DictionaryEntry entry in _objectTable )
		{
			Transform tr = (Transform)entry.Value;
			
			if(exceptLocalPC && (null != _localPC) && (tr == _localPC))
			{
				//로컬 PC를 제외한 모든 클라이언트를 리스폰 시킬 때는 꼭 필요한 처리.
				_localPC.GetComponentInCache<TorchPCLocalController>(recursivelyFind: true).ResetPCState();
				continue;
			}
			
			destroyObject(tr, true);
		}
		
		_objectTable.Clear();
		
		// The local player character is put back under _localPCObjectId and is the only entry that
		// survives.
		if(exceptLocalPC){
			_objectTable.Add(_localPCObjectId, _localPC);
		}
	}
	
	/// <summary>
	/// Instantiates the local player character prefab for the race and registers it; objectId 0
	/// takes the next local ID. Returns null when the race has no prefab or no local prefab, or
	/// when the instance has no TorchPCLocalController.
	/// </summary>
	public Transform SpawnLocalPC(uint objectType, uint objectId, Vector3 pos, Quaternion rotation)
	{
		if( objectId == 0 )
			objectId = _maxObjectId ++;

		TorchRaceContext.RacePrefab racePrefab = TorchRaceContext.Instance.GetRacePrefab(objectType);
		if( null == racePrefab )
			return null;
		
		//로컬pc를 생성함			
		if(null == racePrefab.racePrefab_Local)
			return null;
		
		// The cached Transform is replaced before the controller check, so it points at the new
		// instance even when null is returned below.
		_localPC = Instantiate(racePrefab.racePrefab_Local, pos, rotation) as Transform;
			
		//컨트롤러에 ID를 세팅
		_localPCObjectId = objectId;		
		TorchPCLocalController pcController = _localPC.GetComponentInCache<TorchPCLocalController>(recursivelyFind: true);
		if(pcController)
		{
			pcController.SetPositionForcely(pos);
			pcController.SetObjectType( (TorchRaceContext.eRaceID)objectType );
			pcController.SetObjectId(objectId);
			pcController.InitStatus(0, 0);
			
			// Example: with _maxObjectId 5 and a server ID of 9, the counter becomes 10, so the
			// next local ID will not collide with 9.
			_maxObjectId = System.Math.Max(_maxObjectId, objectId + 1); 
		
			// An existing entry under the same ID is overwritten rather than added, since
			// Hashtable.Add throws on a duplicate key.
			if(_objectTable.ContainsKey(objectId)){
				_objectTable[objectId] = _localPC;
			}
			else
			{
				_objectTable.Add(objectId, _localPC);
			}
			
			return _localPC;
		}
		
		return null;
	}
	
	/// <summary>
	/// Creates a remote player character from a CharacterTotalInfo, placed and turned about Y from
	/// its move data. It registers the character under the ID the info carries, overwriting any
	/// entry with that ID.
	/// </summary>
	public Transform SpawnSimulatedPC( obritia.Game.CharacterTotalInfo info )
	{
		uint objectType = info.simpleInfo.objectType;
		uint objectId = info.instanceInfo.objectId;
		Vector3 pos = Network.ToVector(info.instanceInfo.move.curPos);
		float rot_y = info.instanceInfo.move.rot_y;
		
		TorchRaceContext.RacePrefab racePrefab = TorchRaceContext.Instance.GetRacePrefab(objectType);
		Transform pcObject = Instantiate(racePrefab.racePrefab_Simulated, pos, Quaternion.Euler(0, rot_y, 0)) as Transform;
		
		TorchPCSimulatedController controller = pcObject.GetComponentInCache<TorchPCSimulatedController>(recursivelyFind: true);
		if(controller)
		{
			// This subscription lets the character's destroy event remove its table entry through
			// OnNotifySimPCDestroy.
			controller.EvtCharDestroy += this.OnNotifySimPCDestroy;
			controller.Init(info);
		
			_maxObjectId = System.Math.Max(_maxObjectId, objectId + 1); 
		
			if(_objectTable.ContainsKey(objectId)){
				_objectTable[objectId] = pcObject.transform;
			}
			else
			{
				_objectTable.Add(objectId, pcObject.transform);
			}
			
			// In tower mode the spawned player's name is also passed to TowerContext.
			if( JDConfig.Instance.IsTower() )
			{
				MonobehaviourSingleton<TowerContext>.Instance.user_name = info.simpleInfo.name;
			}
			
			return pcObject.transform;
		}
		
		return null;
	}
	
	/// <summary>
	/// Spawns with zero hp and mp, spawn type 0 and enchant type 0.
	/// </summary>
	public Transform SpawnObject(uint objectType, uint objectId, Vector3 position, float rot_y)
	{
		return SpawnObject(objectType, objectId, position, rot_y,0,0,0,0);
	}
	
	/// <summary>
	/// Spawns one object and registers it. The caller's ID is kept only under server control and
	/// when nonzero; otherwise the next local ID is used. Sources are tried in order: a parked
	/// background object of the same race near the position, a free instance from the race's mob
	/// pool, then the race's simulated prefab. Returns null only when no object could be produced;
	/// an object without a TorchCharacterController is returned unregistered.
	/// </summary>
	public Transform SpawnObject(uint objectType, uint objectId, Vector3 position, float rot_y, 
									uint hp, uint mp, int spawnType, int enchantType = 0
	)
	{
		if( !JDConfig.Instance.IsServerControl()|| objectId == 0 )
			objectId = _maxObjectId ++;
			
		
		//먼저 BG오브젝트인지 확인함
		//BG오브젝트면 BG오브젝트 먼저가 리턴됨. 아니면 null
			
		GameObject pooledObject = ShowBgObject((TorchRaceContext.eRaceID)objectType, objectId, position);
		// A reused background object was already registered by ShowBgObject, so only the destroy
		// event is hooked; mob count and status are left alone.
		if(null != pooledObject)
		{
			_maxObjectId = System.Math.Max(_maxObjectId, objectId + 1); 
		
			//디스트로이 굿굿~ 용용~
			var charController = pooledObject.GetComponentInCache<TorchCharacterController>(recursivelyFind: true);
			if(null != charController)
				charController.EvtCharDestroy += TorchAIManager_Single.Instance.OnNotifyMobCharDestroy;
		
			return pooledObject.transform;
		}
		
		
		
		
		Quaternion rotation = Quaternion.Euler(0, rot_y, 0); 
		
		Transform obj = null;
		bool needInit = false;
		//우선 풀에서 달라~해본다
		GameObjectPool pool = GameObjectPoolManager.Instance.GetMobPool((TorchRaceContext.eRaceID)objectType);
		if(null != pool){
			if(0 < pool.numAvailable){
				obj = pool.Spawn(position, rotation).transform;
				needInit = true;
			}
		}
		
		if(null == obj)
		{
			//설마 이소리일까..? 안될리가 없겠지~ 설마~~ 유령오브젝트? 안될리가 없어어어!
			TorchRaceContext.RacePrefab racePrefab = TorchRaceContext.Instance.GetRacePrefab(objectType);
			if(null == racePrefab)
				return null;
				
			obj = Instantiate(racePrefab.racePrefab_Simulated, position, rotation) as Transform;
		}

		
		if(null == obj)	//에그~ null이네~
			return null;
			
		TorchCharacterController character = obj.GetComponentInCache<TorchCharacterController>(recursivelyFind: true);
		if(null != character){
			
			character.SetOnDestroy(TorchAIManager_Single.Instance.OnNotifyMobCharDestroy);
			
			character.SetObjectType((TorchRaceContext.eRaceID)objectType); 
			TorchMobAIController mob = obj.GetComponentInCache<TorchMobAIController>(recursivelyFind: true);
			if(null != mob)
			{
				// Damage type and debuff info are replaced only in daily dungeons and in labyrinth
				// or tower rooms.
				if(JDConfig.Instance.IsDailyDungeon() || JDConfig.Instance.IsLabyrinthOrTowerRoom())
				{
					MobTable.Instance.ReplaceMobDamageTypeAndDebuffInfo(mob);
				}
				
				_mobCount ++;
				mob.SetCurrSpawnType(spawnType);
				mob.SetCurrEnchantType( enchantType );
			}
			
			
			character.InitStatus(hp, mp);
			character.SetObjectId(objectId);

			if(needInit)
				character.Recycle();

			_maxObjectId = System.Math.Max(_maxObjectId, objectId + 1);

			// The table entry is overwritten when the ID already exists, so a server ID already in
			// the table does not make this spawn fail after the object has been created.
			_objectTable[objectId] = obj;
		}

		return obj;
	}

	/// <summary>
	/// Spawns by race at a given rotation and always takes the next local ID, whatever the
	/// server-control setting. Unlike the other overload, it uses Hashtable.Add, which throws if
	/// the ID is already present. It also detects a mob by casting the character controller rather
	/// than by a component search.
	/// </summary>
	public Transform SpawnObject(uint objectType, Vector3 position, Quaternion rot, int spawnType = -1, int enchantType = 0)
	{
		Transform obj = null;
		bool needInit = false;
		//우선 풀에서 달라~해본다
		GameObjectPool pool = GameObjectPoolManager.Instance.GetMobPool((TorchRaceContext.eRaceID)objectType);
		if(null != pool){
			if(0 < pool.numAvailable){
				obj = pool.Spawn(position, rot).transform;
				needInit = true;
			}
		}
		
		if(null == obj)
		{
			//설마 이소리일까..? 안될리가 없겠지~ 설마~~ 유령오브젝트? 안될리가 없어어어!
			TorchRaceContext.RacePrefab racePrefab = TorchRaceContext.Instance.GetRacePrefab(objectType);
			if( null == racePrefab )
				return null;

            if (null == racePrefab.racePrefab_Simulated)
                return null;

			obj = Instantiate(racePrefab.racePrefab_Simulated, position, rot) as Transform;
		}

		
		if(null == obj)	//에그~ null이네~
			return null;

		TorchCharacterController character = obj.GetComponentInCache<TorchCharacterController>(recursivelyFind: true);
		if(null != character){
			character.SetOnDestroy(TorchAIManager_Single.Instance.OnNotifyMobCharDestroy);
			character.SetObjectType((TorchRaceContext.eRaceID)objectType);
			
			TorchMobAIController mob = character as TorchMobAIController;
			if(null != mob)
			{
				// -1 leaves the spawn type unchanged.
				if(spawnType != -1)
				{
					//초기에는 스파운 타입을 강제하도록 (ice mine)
					mob.SetCurrSpawnType(spawnType);
				}

				mob.SetCurrEnchantType(enchantType);
				
				_mobCount ++;
				// only during play time
				if( Application.isPlaying )
					MobTable.Instance.ReplaceMobDamageTypeAndDebuffInfo( mob );
			}
			
			
			character.InitStatus( 0, 0 );
			character.SetObjectId( this._maxObjectId ++ );
			
			if(needInit)
				character.Recycle();

			// The key is read back from the controller, so the table key and the controller's ID
			// match.
			_objectTable.Add( character.GetObjectId(), obj );
        }

		return obj;
	}

	/// <summary>
	/// Handles a remote player character's destroy event by removing its entry by ID through the
	/// singleton; nothing happens if the Transform has no TorchPCSimulatedController.
	/// </summary>
	public void OnNotifySimPCDestroy( Transform sim ){
		
		TorchPCSimulatedController simController = sim.GetComponentInCache<TorchPCSimulatedController>(recursivelyFind: true);
		if( null != simController )
		{
			ObjectManager.Instance.DestroyObject( simController.GetObjectId() );
		}
	}
	
	/// <summary>
	/// Moves the local player character's entry from prevId to newId and updates the controller,
	/// the stored local ID and the counter; equal IDs do nothing.
	/// </summary>
	public void ReplaceLocalPCObjectId(uint prevId, uint newId){
		if(prevId != newId){
			// Adding first means a newId already in the table throws before prevId is removed,
			// leaving the table unchanged.
			_objectTable.Add(newId, _localPC);
			_objectTable.Remove(prevId);
			
			//	localPC 아이디를 새로 할당받은 아이디로 변경함
			TorchPCLocalController pcController = _localPC.GetComponentInCache<TorchPCLocalController>(recursivelyFind: true);
			pcController.SetObjectId(newId);
			
			_localPCObjectId = newId;
			// Example: moving to ID 12 while the counter is 7 raises the counter to 13.
			_maxObjectId = System.Math.Max(_localPCObjectId + 1, _maxObjectId);
		}
	}

	public uint GetLocalPCObjectId() { return _localPCObjectId; }
	
	public int GetMobCount(){ return _mobCount; }
	
	
	#region messages
	
	/// <summary>
	/// Sends func by SendMessage to every registered object that has a TorchMobAIController on it
	/// or below it. The message goes to the registered Transform's own GameObject even when the
	/// controller sits on a child.
	/// </summary>
	public void BroadcastToAllMob(string func){
		foreach( DictionaryEntry entry in Instance.GetObjectTable() )
		{
			Transform character = entry.Value as Transform;
			if( null == character )
				continue;
		
			TorchMobAIController mobController = character.GetComponentInCache<TorchMobAIController>(recursivelyFind: true);
		
			if( null == mobController )
				continue;
			
			character.SendMessage(func);
		}
	}
	
	#endregion
	
	#region bg Object	
	
	/// <summary>
	/// Forgets the parked objects without activating or destroying them.
	/// </summary>
	public void ClearBgObjects(){
		_bgObjects.Clear();
	}
	
	/// <summary>
	/// Deactivates obj and parks it for ShowBgObject; no duplicate check is made, so the same
	/// object can be parked more than once.
	/// </summary>
	public void HideBgObject(GameObject obj) 
	{
		obj.SetActive(false);
		_bgObjects.Add(obj);
	}
	
	/// <summary>
	/// Reactivates the first parked object of the given race that lies within one unit of pos on
	/// the XZ plane, gives it objectId and registers it. Example: an object parked at (10, 5, 10)
	/// and a request for (10.5, 0, 10.5) give a flattened offset with sqrMagnitude 0.5, below 1, so
	/// they match. Returns null when nothing matches.
	/// </summary>
	public GameObject ShowBgObject(TorchRaceContext.eRaceID objectType, uint objectId, Vector3 pos)
	{
		foreach(GameObject it in _bgObjects){
			if( null == it )
				continue;
			
			TorchCharacterController pr = it.GetComponentInCache<TorchCharacterController>();
			if( null == pr)
				continue;
			
			if(pr.GetObjectType() == objectType){
				
				Vector3 vec = it.transform.position - pos;
				//y축 무시되서 비교
				vec.y = 0;
				if(vec.sqrMagnitude < 1.0f){
					// Removing from the list inside the foreach works here only because the method
					// returns right after, before the enumerator moves again.
					_bgObjects.Remove(it);
					it.SetActiveRecursively(true);
					pr.SetObjectId(objectId);
			
					// An object already registered under this ID is destroyed and replaced by the
					// reused one.
					if(_objectTable.ContainsKey(objectId)){
						Transform oldObj = (Transform)_objectTable[objectId];
						if( null != oldObj )
						{
							Destroy( oldObj.gameObject );
						}
				
						_objectTable[objectId] = it.transform;
					}
					else
					{
						_objectTable.Add(objectId, it.transform);
					}
					return it;
				}	
			}
		}
		
		return null;
	}
	
	//spawn에서 생성된게 아닌 object를 넣어주면 ObjectId를 생성함
	public uint RegistObject(GameObject obj){
		
		// Under server control no ID is issued: 0 is returned and obj stays unregistered.
		// Otherwise obj takes the next local ID.
		if( JDConfig.Instance.IsServerControl() )
			return 0;
		
		uint nextId = _maxObjectId ++;
		_objectTable.Add(nextId, obj.transform);
		return nextId;
	}
	
	#endregion
	
	
	/// <summary>
	/// Sets up the intro's local player character offline. It spawns race 1 with a local ID,
	/// disables its controller and builds a level 30 CharacterTotalInfo with fixed items and
	/// skills. It then stores that info as the selected character in JDGameData, equips its parts
	/// and sets regeneration rates.
	/// </summary>
	public Transform SpawnLocalPC_Intro()
	{
		Transform localPC = SpawnLocalPC(1 /* warrior */, 0, Vector3.zero, Quaternion.identity);
		TorchPCLocalController localController =
			localPC.GetComponentInCache<TorchPCLocalController>(recursivelyFind: true);
		
		localController.enabled = false;
		
		// 데이터 만들어 두고
		
		obritia.Game.CharacterTotalInfo totalInfo = new obritia.Game.CharacterTotalInfo();
		
		uint curr_lv = /* level up tutorial */30;
		uint curr_exp = 0, last_exp = 0;
		// Fills curr_exp and last_exp from the level table; only curr_exp is used below.
		PridaRix.JDLevelUpTable.GetExp( curr_lv, ref curr_exp, ref last_exp );
		
		// simple info
		totalInfo.simpleInfo = new obritia.Game.CharacterSimpleInfo();
		totalInfo.simpleInfo.level = curr_lv;
		totalInfo.simpleInfo.exp = curr_exp;
		totalInfo.simpleInfo.name = "warrior";
		totalInfo.simpleInfo.objectType = (uint)localController._objectType;
		totalInfo.simpleInfo.slotNo = 0;
		
		// instance info
		totalInfo.instanceInfo = new obritia.Game.CharacterInstanceInfo();
		totalInfo.instanceInfo.objectId = (uint)localController._objectId;
		
		//도끼 주요 공격 착용
		obritia.Common.ItemInfo hardCodeItem = null;
		TorchItemDef.ItemData itemData = null;
		hardCodeItem = new obritia.Common.ItemInfo();
		
		hardCodeItem.itemType = 10141199;
		itemData = PridaRix.JDItemTable.GetItemData( hardCodeItem.itemType );
		hardCodeItem.stackCount = 1;
		hardCodeItem.enchantLevel = 0;
		hardCodeItem.status = obritia.Common.ItemStatus.Normal;
		
		// The attack item gets both bounds from the item table; the armour items below set only
		// minVal.
		hardCodeItem.minVal = itemData.GetMinVal( 39 /* item_main_atk_point */ );
		hardCodeItem.maxVal = itemData.GetMaxVal( 39 /* item_main_atk_point */ );
		
		
		totalInfo.items.Add( hardCodeItem );
		
		//shield equip
		obritia.Common.ItemOption option = new obritia.Common.ItemOption();
		option.index = 42;
		option.val = 20;
		// The option is added after the item is already in totalInfo.items; ItemInfo is a
		// reference type, so the listed item receives the option.
		hardCodeItem.options.Add( option );
		
		
		//방어구 착용
		hardCodeItem = new obritia.Common.ItemInfo();
		hardCodeItem.itemType = 10240999;
		itemData = PridaRix.JDItemTable.GetItemData( hardCodeItem.itemType );
		hardCodeItem.stackCount = 1;
		hardCodeItem.enchantLevel = 0;
		hardCodeItem.status = obritia.Common.ItemStatus.Normal;
		hardCodeItem.minVal = itemData.GetMinVal( 30 /* item_main_def_point */ );
		totalInfo.items.Add( hardCodeItem );
		
		hardCodeItem = new obritia.Common.ItemInfo();
		hardCodeItem.itemType = 10340999;
		itemData = PridaRix.JDItemTable.GetItemData( hardCodeItem.itemType );
		hardCodeItem.stackCount = 1;
		hardCodeItem.enchantLevel = 0;
		hardCodeItem.status = obritia.Common.ItemStatus.Normal;
		hardCodeItem.minVal = itemData.GetMinVal( 30 /* item_main_def_point */ );
		totalInfo.items.Add( hardCodeItem );
		
		hardCodeItem = new obritia.Common.ItemInfo();
		hardCodeItem.itemType = 10440999;
		itemData = PridaRix.JDItemTable.GetItemData( hardCodeItem.itemType );
		hardCodeItem.stackCount = 1;
		hardCodeItem.enchantLevel = 0;
		hardCodeItem.status = obritia.Common.ItemStatus.Normal;
		hardCodeItem.minVal = itemData.GetMinVal( 30 /* item_main_def_point */ );
		totalInfo.items.Add( hardCodeItem );
		
		hardCodeItem = new obritia.Common.ItemInfo();
		hardCodeItem.itemType = 10540999;
		itemData = PridaRix.JDItemTable.GetItemData( hardCodeItem.itemType );
		hardCodeItem.stackCount = 1;
		hardCodeItem.enchantLevel = 0;
		hardCodeItem.status = obritia.Common.ItemStatus.Normal;
		hardCodeItem.minVal = itemData.GetMinVal( 30 /* item_main_def_point */ );
		totalInfo.items.Add( hardCodeItem );

		
		
		
		// Five skills follow, each at level 1 with status Normal.
		obritia.Common.SkillInfo skill_data;
		// singleTap
		skill_data = new obritia.Common.SkillInfo();
		skill_data.skillIndex = 0;
		skill_data.skillLevel = 1;
		skill_data.status = obritia.Common.SkillStatus.Normal;
		totalInfo.skills.Add( skill_data );
		
		// doubleTap
		skill_data = new obritia.Common.SkillInfo();
		skill_data.skillIndex = 20;
		skill_data.skillLevel = 1;
		skill_data.status = obritia.Common.SkillStatus.Normal;
		totalInfo.skills.Add( skill_data );
		
		// swipe // dash 
		skill_data = new obritia.Common.SkillInfo();
		skill_data.skillIndex = 31;
		skill_data.skillLevel = 1;
		skill_data.status = obritia.Common.SkillStatus.Normal;
		totalInfo.skills.Add( skill_data );
		
		// long press
		skill_data = new obritia.Common.SkillInfo();
		skill_data.skillIndex = 41;
		skill_data.skillLevel = 1;
		skill_data.status = obritia.Common.SkillStatus.Normal;
		totalInfo.skills.Add( skill_data );
		
		// twohandswing
		skill_data = new obritia.Common.SkillInfo();
		skill_data.skillIndex = 92;
		skill_data.skillLevel = 1;
		skill_data.status = obritia.Common.SkillStatus.Normal;
		totalInfo.skills.Add( skill_data );
		
		// The controller keeps the same CharacterTotalInfo object that is copied into save data
		// next.
		localController._info = totalInfo;

		
		
		obritia.Game.JDSaveData_v1.PerCharData charData = new obritia.Game.JDSaveData_v1.PerCharData();
		// Converts the built info into per-character save data; its slotNo drives the delete and
		// add below.
		AccountManager.CopyCharData( totalInfo, charData );
		
		PridaRix.JDGameData.DeleteChar( charData.slotNo );		// 중복되어 붙었을지도 모르니까 지워준다.
		PridaRix.JDGameData.AddChar( charData );
		PridaRix.JDGameData.SelectChar_Intro( charData );

		// Parts are equipped from the save data copy, not from totalInfo.
		SceneManager.EquipAllParts( charData, localPC );
		
		localController._hpRegenRate = 0.2f;
		localController._manaRegenRate = 0.2f;
		
		return localPC;
	}
}
