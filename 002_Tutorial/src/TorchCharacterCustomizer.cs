/*
 * Equips visual items on a character: it resolves an item name to an "_EquipMesh" prefab and loads
 * it from AssetBundleManager (directly or in a coroutine), or from Resources in the editor helper.
 * It instantiates the prefab and rebinds its skinned meshes onto the character with
 * SkinnedMeshTools.ProcessBonedObject. Weapons and wings are re-skinned onto sockets and stored in
 * fields of the sibling TorchCharacterController. Armour and costume meshes are bound to _rootBone
 * under a holder object tracked in _customizingParts. Awake must run before any load call, because
 * every create path reads the cached controller. Each async variant yields on its request and then
 * calls the same create helper as its synchronous twin.
 */
using UnityEngine;
using System.Collections;

public class TorchCharacterCustomizer : MonoBehaviour {
	// Variables.
	public Transform _rootBone;
	
	private TorchCharacterController _charController;
	
	/// <summary>
	/// Pairs an item category with the holder object created for it, so a later part of the same
	/// category can find and replace it.
	/// </summary>
	public class CustomizingData
	{
		public TorchItemDef.ItemCategory	partType;
		public GameObject					partObj;
	}
	/// <summary>
	/// Non-generic list of CustomizingData, so reads need the `as` cast. createPartObj keeps one
	/// entry per category by replacing a match in place, and the costume path reduces it to a
	/// single entry.
	/// </summary>
	private ArrayList 					_customizingParts = new ArrayList();
	
	// Functions.
	void Awake ()
	{
		// Cached once here and never refreshed, so the controller must sit on the same GameObject
		// as this component.
		_charController = transform.GetComponent<TorchCharacterController>();
	}
	
	/// <summary>
	/// Destroys the old weapon in the target socket, then re-skins the new one onto it. For each
	/// skinned renderer whose root bone has the socket's name, the mesh is rebuilt on the socket
	/// and reset to the socket origin at unit scale. It is then stored as the controller's left or
	/// right weapon, and the source instance is destroyed. Character classes outside the open range
	/// Unknown..Max return before anything is destroyed or attached.
	/// </summary>
	private void AttachWeapon(GameObject weapon, bool isLeftSocket)
	{
		 // The controller's object type is cast to CharClass here so that it can be range-checked
		 // and compared with Kunoichi.
		 TorchItemDef.CharClass charClass = (TorchItemDef.CharClass)_charController.GetObjectType();
		 if(TorchItemDef.CharClass.Unknown < charClass && charClass < TorchItemDef.CharClass.Max)
		 {
			 if(isLeftSocket)
			 {
				 if(null != _charController._leftWeapon)
				 {
					 Destroy(_charController._leftWeapon.gameObject);
				 }
			 }
			 else
			 {
				 if(null != _charController._rightWeapon)
				 {
					 Destroy(_charController._rightWeapon.gameObject);
				 }
			 }
			 // 쿠노이치 일 경우에는 양쪽다 장착 시켜보자.
			 if( TorchItemDef.CharClass.Kunoichi == charClass )
			 {
				 // For a Kunoichi both existing weapons are destroyed, whichever socket was asked
				 // for.
				 if(null != _charController._leftWeapon)
				 {
					 Destroy(_charController._leftWeapon.gameObject);
				 }
				 if(null != _charController._rightWeapon)
				 {
					 Destroy(_charController._rightWeapon.gameObject);
				 }
			 }
			
			 // The socket is picked only after the old weapon is gone, so the new mesh is the only
			 // weapon object recorded for that side.
			 Transform weaponSocket = (isLeftSocket)?_charController._leftWeaponSocket:_charController._rightWeaponSocket;
			
			 // 무기에 달린 SkinedMeshRenderer를 찾아서 캐릭터에 장착시키도록 한다.
			 SkinnedMeshRenderer[] weaponSMRList = weapon.GetComponentsInChildren<SkinnedMeshRenderer>();
			 foreach(SkinnedMeshRenderer weaponSMR in weaponSMRList)
			 {
				 // Matching is by bone name alone. If no renderer's root bone matches, nothing is
				 // attached and the weapon instance stays in the scene unparented.
				 if(weaponSMR.rootBone.name == weaponSocket.name)
				 {
					 // 무기 소켓에 attach한다.
					 GameObject attachedObject = SkinnedMeshTools.ProcessBonedObject(weaponSMR, weaponSocket, weaponSocket);
					 attachedObject.transform.localPosition = Vector3.zero;
					 // The source instance's world rotation becomes the local rotation under the
					 // socket, which keeps the orientation authored in the prefab.
					 attachedObject.transform.localRotation = weapon.transform.rotation;
					 attachedObject.transform.localScale = Vector3.one;
					 attachedObject.layer = TorchCharacterController.charPCLayer;				 
					
					 if(isLeftSocket)
					 {					 	
						 _charController._leftWeapon = attachedObject.transform;
					 }
					 else
					 {
						 _charController._rightWeapon = attachedObject.transform;
					 }
					
					 Destroy(weapon);
				 }
			 }		 
		 }	
		 else
			 return;
		
		 // 해당 장착 파츠의 Material을 저장해 둡니다.
		 Material mat = weapon.transform.GetComponentInChildren<Renderer>().material;
		 // The weapon was handed to Destroy above, but Unity destroys objects only at the end of
		 // the frame, so its renderer is still readable here. Renderer.material returns a
		 // per-renderer material instance.
		 _charController._weaponMat = mat;
	}
	
	// [GDTable/TorchItem] 무기 장착
	public void LoadWeapon(string weaponName, TorchItemDef.ItemData.OptionName elementalOption)
	{	
		// 이름이 1 2 식으로 나온다.
		string weaponDisplayName = TorchItemManager.ExtractDisplayItemName(weaponName);	
		// 해당 이름의 무기 이름을 가져온다.
		string weaponPrefabName = TorchItemManager.GetItemPrefabName_FromDisplayName(weaponDisplayName);
		// Prefab names are always the item's prefab name plus "_EquipMesh". That suffix must match
		// the asset names in the bundle, or the lookup returns null.
		string prefabName = weaponPrefabName + "_EquipMesh";
		
		// 로드할 무기를 결정한다.
		GameObject tempPrefab = null;
		tempPrefab = AssetBundleManager.Instance.getGameObject(prefabName);
		// A missing asset silently aborts, and the current weapons stay equipped.
		if(null == tempPrefab)
			return;
		
		createWeapon(tempPrefab, weaponDisplayName, elementalOption);
	}
	/// <summary>
	/// Builds two instances from one prefab, one per socket, because AttachWeapon destroys the
	/// instance it is given. Each instance gets its colour-mask material before it is attached. The
	/// elemental option and the weapon effect are applied afterwards, even when the race check
	/// fails and nothing was attached.
	/// </summary>
	private void createWeapon(GameObject weaponPrefab, string weaponDisplayName, TorchItemDef.ItemData.OptionName elementalOption)
	{
		// 무기 파츠를 생성한다.
		GameObject weaponPart = Instantiate(weaponPrefab, weaponPrefab.transform.position, weaponPrefab.transform.rotation) as GameObject;
		if(null == weaponPart)
			return;
		
		TorchItemManager.ReplaceItemMaterial_ForColorMasking(weaponDisplayName, weaponPart.GetComponentInChildren<Renderer>());
		
		TorchRaceContext.eRaceID race = _charController.GetObjectType();
		// Both bounds are exclusive, so RACE_MIN and RACE_MAX themselves get no weapon.
		if(TorchRaceContext.eRaceID.RACE_MIN < race && race < TorchRaceContext.eRaceID.RACE_MAX)
		{
			AttachWeapon(weaponPart, true);
				
			GameObject weaponPart2 = Instantiate(weaponPrefab, weaponPrefab.transform.position, weaponPrefab.transform.rotation) as GameObject;
			if(null != weaponPart2)
			{				
				TorchItemManager.ReplaceItemMaterial_ForColorMasking(weaponDisplayName, weaponPart2.GetComponentInChildren<Renderer>());
				AttachWeapon(weaponPart2, false);
			}
		}
		
		// PC, Mob 모두.
		TorchCharacterController tchar = transform.GetComponent<TorchCharacterController>();
		if(null != tchar)
		{
			// True only for the local player controller while the inventory or avatar UI is the
			// top content. The result is passed to ShowWeaponEffect.
			bool bHideStory = (null != (tchar as TorchPCLocalController) && (InventoryController.IsTopContent () || AvatarController.IsTopContent ()));
			tchar.SetWeaponElementalOption(elementalOption);
			tchar.ShowWeaponEffect (bHideStory);
		}
	}
	
	// [GDTable/TorchItem] 무기 장착(Async)
	public IEnumerator LoadWeaponAsync(string weaponName, TorchItemDef.ItemData.OptionName elementalOption)
	{	
		// 이름이 1 2 식으로 나온다.
		string weaponDisplayName = TorchItemManager.ExtractDisplayItemName(weaponName);	
		// 해당 이름의 무기 이름을 가져온다.
		string weaponPrefabName = TorchItemManager.GetItemPrefabName_FromDisplayName(weaponDisplayName);
		string prefabName = weaponPrefabName + "_EquipMesh";
		
		// 로드할 무기를 결정한다.
		GameObject prefab = null;
		// The coroutine yields on the request, so it resumes once the bundle load finishes. It
		// must be started with StartCoroutine for the load to proceed.
		AssetBundleRequest request = AssetBundleManager.Instance.getGameObjectAsync(prefabName, null);
		yield return request;
		// The asset is null if it was not found or is not a GameObject, and the coroutine then
		// ends without equipping anything.
		prefab = request.asset as GameObject;
		if(null == prefab)
			yield break;
		
		createWeapon(prefab, weaponDisplayName, elementalOption);
	}
	
	// [GDTable/TorchItem] 날개 장착
	public void LoadWing(string wingName)
	{	
		// 이름이 1 2 식으로 나온다.
		string wingDisplayName = TorchItemManager.ExtractDisplayItemName(wingName);	
		// 해당 이름의 날개 이름을 가져온다.
		string wingPrefabName = TorchItemManager.GetItemPrefabName_FromDisplayName(wingDisplayName);
		string prefabName = wingPrefabName + "_EquipMesh";
		
		GameObject tempPrefab = null;
		tempPrefab = AssetBundleManager.Instance.getGameObject(prefabName);
		if(null == tempPrefab)
			return;
		
		createWing(tempPrefab);
	}
	
	// [GDTable/TorchItem] 날개 장착(Async)
	public IEnumerator LoadWingAsync(string wingName)
	{
		// 이름이 1 2 식으로 나온다.
		string wingDisplayName = TorchItemManager.ExtractDisplayItemName(wingName);	
		// 해당 이름의 날개 이름을 가져온다.
		string wingPrefabName = TorchItemManager.GetItemPrefabName_FromDisplayName(wingDisplayName);
		string prefabName = wingPrefabName + "_EquipMesh";
		
		GameObject prefab = null;
		AssetBundleRequest request = AssetBundleManager.Instance.getGameObjectAsync(prefabName, null);
		yield return request;
		prefab = request.asset as GameObject;
		if(null == prefab)
			yield break;
		
		createWing(prefab);
	}
	
	/// <summary>
	/// Clearing the reference as well as destroying the object lets createWing and other readers
	/// treat the wing slot as empty straight away.
	/// </summary>
	public void UnloadWing()
	{
		if(null != _charController._attachedWing)
		{
			Destroy(_charController._attachedWing.gameObject);
			_charController._attachedWing = null;
		}		
	}
	
	/// <summary>
	/// Unlike weapons, a wing uses a single socket, and the previous wing is removed only after the
	/// new instance is created successfully. Renderers are matched to the socket by bone name, as
	/// in AttachWeapon.
	/// </summary>
	private void createWing(GameObject wingPrefab)
	{
		GameObject wingPart = Instantiate(wingPrefab, wingPrefab.transform.position, wingPrefab.transform.rotation) as GameObject;
		if(null == wingPart)
			return;
	
		// The old wing is removed before attaching, so the controller references at most one wing.
		UnloadWing();							
		
		Transform wingSocket = _charController._wingSocket;
		 // 날개에 달린 SkinedMeshRenderer를 찾아서 캐릭터에 장착시키도록 한다.
		SkinnedMeshRenderer[] wingSMRList = wingPart.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach(SkinnedMeshRenderer wingSMR in wingSMRList)
		{
			if(wingSMR.rootBone.name == wingSocket.name)
			{
				// 날개 소켓에 attach한다.
				GameObject attachedObject = SkinnedMeshTools.ProcessBonedObject(wingSMR, wingSocket, wingSocket);
				attachedObject.transform.localPosition = Vector3.zero;
				attachedObject.transform.localRotation = wingPart.transform.rotation;
				attachedObject.transform.localScale = Vector3.one;
				attachedObject.layer = TorchCharacterController.charPCLayer;	
				_charController._attachedWing = attachedObject.transform;
				Destroy(wingPart);
			}
		}		
	}

#region "-------- For Editor Utility --------"
	/// <summary>
	/// Loads from Resources instead of asset bundles. Cloth categories share the "Clothes" folder,
	/// and other categories use their enum name. For example, pcClass "P" with a cloth item whose
	/// prefab name is X resolves to "P/Clothes/X_EquipMesh".
	/// </summary>
	public void EditorLoadCustomizingPart(TorchItemDef.ItemCategory itemCategory, string pcClass, string displayItemName)
	{
		// 어떤 장비인지 확인하여 그 파일명을 구한다. 예 : TypeA_Helmet_용머리투구_EquipMesh
		string itemPrefabName = TorchItemManager.GetItemPrefabName_FromDisplayName(displayItemName);
		string itemPath = (TorchItemDef.ItemData.IsCloth(itemCategory))?"Clothes":itemCategory.ToString();
		string prefabName = itemPrefabName + "_EquipMesh";
		
		// 로드할 파츠를 결정한다.
		string prefabPath = pcClass + "/" + itemPath + "/" + prefabName;
		GameObject tempPrefab = Resources.Load(prefabPath) as GameObject;
		
		if(null == tempPrefab)
			return;
		
		createPartObj(tempPrefab, itemCategory, itemPath, displayItemName);
	}
#endregion	

	/// <summary>
	/// Instantiates a temporary copy at the origin and creates an empty holder under this
	/// character. Each skinned mesh gets its colour-mask material, then is rebuilt under the holder
	/// against _rootBone. The temporary copy is then discarded. Finally the holder is swapped into
	/// the category's list entry, and any holder it replaces is destroyed.
	/// </summary>
	private void createPartObj(GameObject partPrefab, TorchItemDef.ItemCategory itemCategory, 
								string itemPath, string itemDisplayName)
	{
		GameObject tempObj = Instantiate(partPrefab, Vector3.zero, partPrefab.transform.rotation) as GameObject;
		// The holder name joins the path folder and display name, for example "Clothes_" plus the
		// item name.
		GameObject partObj = new GameObject(itemPath + "_" + itemDisplayName);
		partObj.transform.parent = transform;

		SkinnedMeshRenderer[] tempList = tempObj.transform.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach(SkinnedMeshRenderer tempSMR in tempList)
		{
			TorchItemManager.ReplaceItemMaterial_ForColorMasking(itemDisplayName, tempSMR);
			
			GameObject partInstant = SkinnedMeshTools.ProcessBonedObject(tempSMR
				, partObj.transform, _rootBone);
			partInstant.layer = TorchCharacterController.charPCLayer;
		}
		
		// The temporary instance only supplied mesh data, which ProcessBonedObject has already
		// rebuilt under the holder, so it can go.
		Destroy(tempObj);
		tempObj = null;
		partPrefab = null;			
		
		// ItemCategory와 매칭되는 오브젝트를 찾는다.
		GameObject copied_old_partObj = null;
		// Takes the first entry with the same category, skipping null slots, and swaps in the new
		// holder while keeping the old one for deletion.
		for(int i=0; i<_customizingParts.Count; i++)
		{
			if(null != _customizingParts[i])
			{
				CustomizingData cdata = _customizingParts[i] as CustomizingData;
				if(cdata.partType == itemCategory)
				{
					copied_old_partObj = cdata.partObj;
					cdata.partObj = partObj;
					break;
				}
			}				
		}		
		// 해당 Category에 해당하는 아이템을 찾지 못했다면 CustomizingParts에 붙여넣는다.
		if(null == copied_old_partObj)
		{
			CustomizingData cdata = new CustomizingData();
			cdata.partType = itemCategory;
			cdata.partObj = partObj;
			
			_customizingParts.Add(cdata);
		}
		// 해당 Category에 기존 파츠가 있었다면 삭제한다.
		if(null != copied_old_partObj)
		{			
			// Unparenting first detaches the old part from the character at once, since Destroy
			// itself takes effect only at the end of the frame.
			copied_old_partObj.transform.parent = null;
			Destroy(copied_old_partObj);
			copied_old_partObj = null;
		}
	}	
	
	// Asynchorousely
	// [GDTable/TorchItem] 파츠(전신갑주, 부분갑옷, 코스튬) 장착
	public IEnumerator LoadAsyncCustomizingPart(TorchItemDef.ItemData itemData)
	{
		// 어떤 장비인지 확인하여 그 파일명을 구한다. 예 : TypeA_Helmet_용머리투구_EquipMesh
		string itemDisplayName = TorchItemManager.ExtractDisplayItemName(itemData.name);
		string itemPrefabName = TorchItemManager.GetItemPrefabName_FromDisplayName(itemDisplayName);
		// In this bundle-based path, itemPath only feeds the holder object's name. It is not used
		// as a load path.
		string itemPath = (TorchItemDef.ItemData.IsCloth(itemData.category))?"Clothes":itemData.category.ToString();
		string prefabName = itemPrefabName + "_EquipMesh";
		GameObject prefab = null;
		AssetBundleRequest request = AssetBundleManager.Instance.getGameObjectAsync(prefabName, null);
		yield return request;
		prefab = request.asset as GameObject;
		if(null == prefab)
			yield break;
		createPartObj(prefab, itemData.category, itemPath, itemDisplayName);
		
		yield break;
	}
	
	// [GDTable/TorchItem] 파츠(전신갑주, 부분갑옷, 코스튬) 장착
	public void LoadCustomizingPart(TorchItemDef.ItemData itemData)
	{
		// 어떤 장비인지 확인하여 그 파일명을 구한다. 예 : TypeA_Helmet_용머리투구_EquipMesh
		string itemDisplayName = TorchItemManager.ExtractDisplayItemName(itemData.name);
		string itemPrefabName = TorchItemManager.GetItemPrefabName_FromDisplayName(itemDisplayName);
		string itemPath = (TorchItemDef.ItemData.IsCloth(itemData.category))?"Clothes":itemData.category.ToString();
		string prefabName = itemPrefabName + "_EquipMesh";
		
		GameObject prefab = null;
		prefab = AssetBundleManager.Instance.getGameObject(prefabName);
		if(null == prefab)
			return;
		
		createPartObj(prefab, itemData.category, itemPath, itemDisplayName);
	}
	
	// [Avatar] Weapon 착용
	public void LoadAvatarWeapon(TorchItemDef.ItemData itemData)
	{	
		// Avatar paths use itemData.name as the display name directly, without
		// ExtractDisplayItemName.
		string weaponDisplayName = itemData.name;	
		// 해당 이름의 무기 이름을 가져온다.
		string weaponPrefabName = TorchItemManager.GetItemPrefabName_FromDisplayName(weaponDisplayName);
		string prefabName = weaponPrefabName + "_EquipMesh";
		
		// 로드할 무기를 결정한다.
		GameObject tempPrefab = null;
		tempPrefab = AssetBundleManager.Instance.getGameObject(prefabName);
		if(null == tempPrefab)
			return;
		
		createAvatarWeapon(tempPrefab, weaponDisplayName);
	}
	/// <summary>
	/// For most races, one instance goes to the left socket and a fresh one to the right. For
	/// e_Kunoichi the single first instance goes to the right socket only. No elemental option is
	/// set here, unlike createWeapon.
	/// </summary>
	private void createAvatarWeapon(GameObject weaponPrefab, string weaponDisplayName)
	{
		// 무기 파츠를 생성한다.
		GameObject weaponPart = Instantiate(weaponPrefab, weaponPrefab.transform.position, weaponPrefab.transform.rotation) as GameObject;
		if(null == weaponPart)
			return;
		
		TorchItemManager.ReplaceItemMaterial_ForColorMasking(weaponDisplayName, weaponPart.GetComponentInChildren<Renderer>());
			
		TorchRaceContext.eRaceID race = _charController.GetObjectType();
		if(TorchRaceContext.eRaceID.RACE_MIN < race && race < TorchRaceContext.eRaceID.RACE_MAX)
		{
			if(race != TorchRaceContext.eRaceID.e_Kunoichi)
			{
				AttachWeapon(weaponPart, true);
			
				// AttachWeapon destroyed the previous instance, so a new one is needed for the
				// right socket.
				weaponPart = Instantiate(weaponPrefab, weaponPrefab.transform.position, weaponPrefab.transform.rotation) as GameObject;			
			}
			
			if(null != weaponPart)
			{
				TorchItemManager.ReplaceItemMaterial_ForColorMasking(weaponDisplayName, weaponPart.GetComponentInChildren<Renderer>());				
				AttachWeapon(weaponPart, false);
			}
		}	
		
		TorchCharacterController tchar = transform.GetComponent<TorchCharacterController>();
		if(null != tchar)
		{
			bool bHideStory = (null != (tchar as TorchPCLocalController) && (InventoryController.IsTopContent () || AvatarController.IsTopContent ()));
			tchar.ShowWeaponEffect (bHideStory);
		}
	}	
	
	// [Avatar] Costume 착용
	public void LoadAvatarCostume(TorchItemDef.ItemData itemData)
	{		
		string itemDisplayName = itemData.name;
		string itemPrefabName = TorchItemManager.GetItemPrefabName_FromDisplayName(itemDisplayName);		
		string prefabName = itemPrefabName + "_EquipMesh";
		
		GameObject tempPrefab = null;
		tempPrefab = AssetBundleManager.Instance.getGameObject(prefabName);
		if(null == tempPrefab)
			return;
		
		createAvatarCostumeObj(tempPrefab, itemDisplayName);
	}
	/// <summary>
	/// Builds the holder like createPartObj, but named only by the display name. It then destroys
	/// every tracked part regardless of category, so the costume replaces all armour parts.
	/// </summary>
	private void createAvatarCostumeObj(GameObject partPrefab, string itemDisplayName)
	{
		TorchItemDef.ItemCategory itemCategory = TorchItemDef.ItemCategory.AvatarCostume;
		
		GameObject tempObj = Instantiate(partPrefab, Vector3.zero, partPrefab.transform.rotation) as GameObject;
		GameObject partObj = new GameObject(itemDisplayName);
		partObj.transform.parent = transform;
		
		SkinnedMeshRenderer[] tempList = tempObj.transform.GetComponentsInChildren<SkinnedMeshRenderer>();
		foreach(SkinnedMeshRenderer tempSMR in tempList)
		{
			TorchItemManager.ReplaceItemMaterial_ForColorMasking(itemDisplayName, tempSMR);
			
			GameObject partInstant = SkinnedMeshTools.ProcessBonedObject(tempSMR
				, partObj.transform, _rootBone);
			partInstant.layer = TorchCharacterController.charPCLayer;
		}
		
		Destroy(tempObj);
		tempObj = null;
		partPrefab = null;			
		// 기존에 장착된 파츠를 모두 삭제한다.
		GameObject copied_old_partObj = null;
		for(int i=0; i<_customizingParts.Count; i++)
		{
			if(null != _customizingParts[i])
			{
				CustomizingData cdata = _customizingParts[i] as CustomizingData;
				copied_old_partObj = cdata.partObj;
				if(cdata.partObj != null)
				{
					copied_old_partObj.transform.parent = null;
					Destroy(copied_old_partObj);
					copied_old_partObj = null;
				}
			}				
		}		
		
		CustomizingData ndata = new CustomizingData();
		ndata.partType = itemCategory;
		ndata.partObj = partObj;
		// Cleared after the loop has destroyed every holder, so the list ends with exactly one
		// AvatarCostume entry.
		_customizingParts.Clear();
		_customizingParts.Add(ndata);
	}		
	
	// Loading with Async
	// [Avatar] Weapon 착용
	public IEnumerator LoadAvatarWeaponAsync(TorchItemDef.ItemData itemData)
	{	
		string weaponDisplayName = itemData.name;
		// 해당 이름의 무기 이름을 가져온다.
		string weaponPrefabName = TorchItemManager.GetItemPrefabName_FromDisplayName(weaponDisplayName);
		string prefabName = weaponPrefabName + "_EquipMesh";
		
		// 로드할 무기를 결정한다.
		GameObject prefab = null;
		AssetBundleRequest request = AssetBundleManager.Instance.getGameObjectAsync(prefabName, null);
		yield return request;
		prefab = request.asset as GameObject;
		if(null == prefab)
			yield break;
		createAvatarWeapon(prefab, weaponDisplayName);
		yield break;
	}
	
	// [Avatar] Costume 착용
	public IEnumerator LoadAvatarCostumeAsync(TorchItemDef.ItemData itemData)
	{		
		string itemDisplayName = itemData.name;
		string itemPrefabName = TorchItemManager.GetItemPrefabName_FromDisplayName(itemDisplayName);
		
		string prefabName = itemPrefabName + "_EquipMesh";
		GameObject prefab = null;
		AssetBundleRequest request = AssetBundleManager.Instance.getGameObjectAsync(prefabName, null);
		yield return request;
		prefab = request.asset as GameObject;
		if(null == prefab)
			yield break;		
		createAvatarCostumeObj(prefab, itemDisplayName);
	}
	
	public void EditorLoadAvatarWeapon(string displayName)
	{
		string weaponDisplayName = displayName;	
		// 해당 이름의 무기 이름을 가져온다.
		string weaponPrefabName = TorchItemManager.GetItemPrefabName_FromDisplayName(weaponDisplayName);
		string prefabName = weaponPrefabName + "_EquipMesh";
		
		// 로드할 무기를 결정한다.
		GameObject tempPrefab = null;
		tempPrefab = AssetBundleManager.Instance.getGameObject(prefabName);
		if(null == tempPrefab)
			return;
		
		createAvatarWeapon(tempPrefab, weaponDisplayName);
	}
	
	public void EditorLoadAvatarCostume(string displayName, string pcClass)
	{		
		string itemDisplayName = displayName;
		string itemPrefabName = TorchItemManager.GetItemPrefabName_FromDisplayName(itemDisplayName);
		
		string prefabName = itemPrefabName + "_EquipMesh";
		GameObject tempPrefab = null;
		tempPrefab = AssetBundleManager.Instance.getGameObject(prefabName);
		if(null == tempPrefab)
			return;
		
		createAvatarCostumeObj(tempPrefab, itemDisplayName);
	}
	
	// [Avatar] 코스튬 UnLoad
	public void UnloadAvatarCostume()
	{
		// Destroys the holder of AvatarCostume entries and removes them from the list. After
		// createAvatarCostumeObj the list holds a single such entry.
		for (int i = 0; i < _customizingParts.Count; i++)
		{
			if (null != _customizingParts[i])
			{
				CustomizingData cdata = _customizingParts[i] as CustomizingData;
				if (cdata.partType == TorchItemDef.ItemCategory.AvatarCostume)
				{
					Destroy(cdata.partObj);
					_customizingParts.RemoveAt(i);
				}
			}
		}
	}
};
