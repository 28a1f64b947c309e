/*
 * Base component for items dropped in the world, covering the drop animation, ground placement,
 * pickup and use. A drop starts with SetDroppedItemMesh, whose coroutine hides the item, moves it
 * along a random clip on _itemDropper, snaps it to the ground and then re-enables its collider. A
 * disabled collider marks the item as not pickable. Trigger contact goes through
 * ForcelyTriggerEnter, which either picks the item up locally or sends a request to the server.
 * PickedUp parents the item to the picker, applies immediate-use items, and returns the object to
 * its pool or destroys it.
 */
using UnityEngine;
using System.Collections;
using obritia.Common;
using obritia.Client;

namespace TorchItemDef
{
    [System.Serializable]
    public class ItemDropContext
    {
        public uint itemType;
        public float dropProb;
        public bool serverDrop;
        public int levelCap = 0;  // 1이상일 경우, 그 레벨 이상이면 드랍하지 않도록 하기 위한 설정
    }
}

// Base Item Behaviour
public class TorchItemBehaviour : MonoBehaviour
{
    [System.Serializable]
    public class ItemClientContext
    {
        public int itemId;
        public AudioClip itemFlySound;
        public AudioClip itemDropSound;
        public float itemDropSpeed;
    }
    /// <summary>
    /// itemId is the key Awake uses to fetch _itemData, and Use uses it to find the inventory
    /// entry.
    /// </summary>
    public ItemClientContext _clientContext = new ItemClientContext();

    public TorchItemDef.ItemData _itemData = null;
    /// <summary>
    /// Stack amount; the gold subclass uses it as the gold value.
    /// </summary>
    public int _stackCount = 1;
    /// <summary>
    /// Transform moved by the dropper's Animation clips. ProcessSpawn turns its local position into
    /// the item's world position each frame.
    /// </summary>
    public Transform _itemDropper;
    
    /// <summary>
    /// Degrees per second that the item spins about its local X axis while dropping.
    /// </summary>
    public float _dropSpinSpeed = 2400f;

    /// <summary>
    /// True only from the start of the flight until the ground snap in ProcessSpawn, and Update
    /// spins the item while it is set.
    /// </summary>
    private bool _isDroppingToGround = false;
    /// <summary>
    /// Set by SetOwner; when present, DestroyItem unparents the item first.
    /// </summary>
    private Transform _itemOwner = null;

    /// <summary>
    /// Ground position used when the downward raycast hits nothing; it stays zero unless
    /// SetDropFailSafePos was called.
    /// </summary>
    private Vector3 _itemDropFailSafePos = Vector3.zero;

    // 서버에 보내줄 ItemId (packet)
    private int _serverItemId = -1;
    // server가 관리 item인지 여부 flag
    private bool _publicItem = false;

    #region Unity Framework Methods    
    /// <summary>
    /// Shared by all items. The first Start that finds it null resolves it from the first UI
    /// camera, and later items reuse it.
    /// </summary>
    protected static UIRootController _uiController = null;
    protected virtual void Awake()
    {
        // Subclasses that override Awake must call this base method, or _itemData stays null.
        _itemData = TorchItemManager.Instance.GetItemData((uint)_clientContext.itemId);
    }

    protected virtual void Start()
    {
        if (null == _uiController)
        {
            Camera itemCam = UIManager.instance.uiCameras[0].camera;
            if (null == itemCam)
            {
                DebugConsole.LogError("invalid ui camera setting");
                return;
            }
            _uiController = itemCam.GetComponent<UIRootController>();
        }
    }
    #endregion

    public void SetDropFailSafePos(Vector3 pos)
    {
        _itemDropFailSafePos = pos;
    }

    /// <summary>
    /// A negative id such as the default -1 means no server id, and the server-controlled pickup
    /// path then sends nothing.
    /// </summary>
    public void SetServerItemId(int serverItemId, bool publicItem)
    {
        _serverItemId = serverItemId;
        _publicItem = publicItem;
    }
    public int GetServerItemId()
    {
        return _serverItemId;
    }

    public void SetOwner(Transform ownerChar)
    {
        _itemOwner = ownerChar;
        // Parenting makes the item follow the owner, and DestroyItem undoes it.
        transform.parent = ownerChar;

    }

    public void SetDroppedItemMesh(Quaternion localRot, int spawnIndex)
    {
        StartCoroutine(ProcessSpawn(localRot, spawnIndex));
    }

    /// <summary>
    /// A part found here is re-enabled later only if it exists, so items without a particle
    /// renderer, light or mesh still finish the drop. The collider, however, must exist.
    /// </summary>
    IEnumerator ProcessSpawn(Quaternion localRot, int spawnIndex)
    {
        // Disbale collider during process
        transform.GetComponent<Collider>().enabled = false;
      
        ParticleRenderer particleRenderer = transform.GetComponentInChildren<ParticleRenderer>();
        if (particleRenderer != null) particleRenderer.enabled = false;

        Light shiningLight = transform.GetComponentInChildren<Light>();
        if (shiningLight != null) shiningLight.enabled = false;

        MeshRenderer renderer = transform.GetComponentInChildren<MeshRenderer>();
        if (renderer != null) renderer.enabled = false;

        if (spawnIndex != 0)
        {
            // Staggers several drops by 0.1 s per index; e.g. index 3 waits 0.3 s before
            // appearing.
            yield return new WaitForSeconds(spawnIndex * 0.1f);
        }

        if (renderer != null) renderer.enabled = true;
        PlaySound(_clientContext.itemFlySound, 1.5f);
        if (_itemDropper == null)
        {
            // Without a dropper the coroutine stops here, with the mesh shown and the collider
            // still disabled.
            DebugConsole.LogWarning("you should attach item dropper");
            yield break;
        }

        // Picks a random clip index and walks the Animation's states to the matching one. The
        // flight lasts the clip length divided by the drop speed; e.g. a 1.2 s clip at speed 2
        // takes 0.6 s.
        int animIndex = Random.Range(0, _itemDropper.GetComponent<Animation>().GetClipCount());
        int index = 0;
        float animDuration = 0;
        float animSpeed = _clientContext.itemDropSpeed;
        foreach (AnimationState anim in _itemDropper.GetComponent<Animation>())
        {
            if (index == animIndex)
            {
                anim.speed = animSpeed;
                animDuration = anim.length / animSpeed;
                _itemDropper.GetComponent<Animation>().Play(anim.name);
                break;
            }
            index++;
        }

        // Backup rot before throwing
        Quaternion originalRot = localRot;

        _isDroppingToGround = true;
        {
            Vector3 originalPos = transform.position;
            Vector3 offsetVec = _itemDropper.localPosition;
            // Only the item's yaw is used, so the drop path follows its facing but is not tilted.
            Quaternion dropDirQuat = Quaternion.Euler(0, transform.rotation.eulerAngles.y, 0);

            float accumTime = 0;
            while (accumTime < animDuration)
            {
                yield return null;
                accumTime += Time.deltaTime;

                offsetVec = _itemDropper.localPosition;
                // Each frame the dropper's local offset, with Z negated and rotated by the yaw, is
                // added to the start point, so the item traces the clip's path mirrored along Z.
                offsetVec.z *= -1;
                transform.position = originalPos + dropDirQuat * offsetVec;
            }
        }
        _itemDropper.GetComponent<Animation>().Stop();

        PlaySound(_clientContext.itemDropSound, 1f);

        // emits a raycast downward on the item and removes it from the ground
        RaycastHit hit;

        // Casts straight down from 2 units above the item, up to 10 units, against the background
        // layers, then places the item 0.1 above the hit.
        if (Physics.Raycast(transform.position + 2f * Vector3.up, Vector3.down, out hit, 10f, TorchCharacterController.bgLayerMask))
        {
            transform.position = hit.point + 0.1f * Vector3.up;
        }
        else
        {
            // If the fallback height is more than 10 away from the local player's height, the
            // player's height is used instead; e.g. a zero fallback with the player at y 25
            // becomes y 25.
            if (Mathf.Abs(_itemDropFailSafePos.y - ObjectManager.Instance.GetLocalPC().position.y) > 10)
            {
                _itemDropFailSafePos.y = ObjectManager.Instance.GetLocalPC().position.y;                
            }
            transform.position = _itemDropFailSafePos + 0.1f * Vector3.up;
        }

        // Restores the rotation passed in, which undoes the spin that Update applied during the
        // flight.
        transform.localRotation = originalRot;        
        _isDroppingToGround = false;        

        // Activate again after process
        if (particleRenderer != null) particleRenderer.enabled = true;
        if (shiningLight != null) shiningLight.enabled = true;        

        DisplayItemName();

        // The collider, and with it pickup, comes back 0.15 s after landing.
        yield return new WaitForSeconds(0.15f);

        // 드롭 애니메이션이 종료되고 잠깐 후에 픽업이 가능한다. Trigger 의 경우는 별도로 OnTriggerEnter 가 동작함.
        transform.GetComponent<Collider>().enabled = true;
    }

    virtual public void DisplayItemName()
    {        
    }

    /// <summary>
    /// True whenever the collider is disabled: during the drop, after a pickup, or after a server
    /// pickup request.
    /// </summary>
    public bool IsEated()
    {
        return (!transform.GetComponent<Collider>().enabled);
    }

    /// <summary>
    /// The collider is disabled before Use and DestroyItem run, so IsEated reports true and no
    /// further trigger pickups start for this item.
    /// </summary>
    public void PickedUp(Transform pickUpChar, ItemInfo itemInfo)
    {
        // Linked as child
        SetOwner(pickUpChar);

        // Disable picking
        transform.GetComponent<Collider>().enabled = false;

        // Removes the floating name label toward the character that picked the item up.
        _uiController.DisappearItemName(transform, pickUpChar);

        // Join UI
        if (pickUpChar == ObjectManager.Instance.GetLocalPC())
        {
            if (JDConfig.Instance.IsSingleNormal() == true)
            {
                TorchPCLocalController local = pickUpChar.GetComponent<TorchPCLocalController>();
                if (null != local && null != local._callBack_PickUpItem)
                {
                    // The pickup callback fires only for the local player in single normal mode,
                    // and receives the category and grade.
                    local._callBack_PickUpItem(_itemData.category, _itemData.grade);
                }
            }

            // 골드 획득은 Point 획득으로 대체됨.
            if(_itemData.category != TorchItemDef.ItemCategory.Gold)
            {
                _uiController.ShowItemPickUpMsg(_itemData, itemInfo);
            }
        }

        // Use immediate
        if (_itemData.useImmediate)
        {
            // Subclasses override Use, so the effect depends on the concrete item type.
            Use(pickUpChar.GetComponent<TorchCharacterController>());
        }

        DestroyItem();
    }

    /// <summary>
    /// Plays the clip at the item's position with a random pitch between 0.98 and 1.02, and ignores
    /// a null clip.
    /// </summary>
    protected void PlaySound(AudioClip sound, float volumeScale)
    {
        if (null == sound)
        {
            return;
        }
        AudioManager.Instance.Play3DSound(sound, transform.position, volumeScale, Random.Range(0.98f, 1.02f), -1f, -1f);
    }

    /// <summary>
    /// Shared pickup entry for trigger contacts and other callers. Without server control only the
    /// local player counts: single normal mode picks up at once through CampaignManager, and other
    /// modes send a request with object id 0. Under server control any character with a controller
    /// can send a request, except that a juggernaut in juggernaut PvP mode skips buff balls.
    /// </summary>
    public void ForcelyTriggerEnter(Transform obj)
    {
        if (!JDConfig.Instance.IsServerControl())
        {
            // Local 에 대한 연산만 수행함
            if (obj != ObjectManager.Instance.GetLocalPC()) return;

            // Instead of collision, perform this stuff via Item Manager.
            if (JDConfig.Instance.IsSingleNormal() == true)
            {
                ItemInfo info = CampaignManager.Instance.PickUp(GetServerItemId());
                if (info != null)
                {
                    PickedUp(obj, info);
                }
            }
            else
            {
                Network.Instance.SendPickUpItemReq((uint)GetServerItemId(), _itemData.id, 0);                    
            }
        }
        else
        {
            TorchCharacterController controller = obj.GetComponent<TorchCharacterController>();
            if (null == controller) return;

            if (JDConfig.Instance.IsPVP_JuggernautMode())
            {
                if (controller.IsJuggernautState()) // jugernaut 획득 불가 ball 처리
                {
                    if (_itemData.category == TorchItemDef.ItemCategory.BuffBall)
                        return;
                }
            }

            // packet 도착 훨씬 전에 중복으로 item을 먹어서(client에서 item을 먹으면 item script가 다른오브젝트 ref를 가지고 있지 않아서) 
            // item Owner도 설정해주지 않아서 item이 산재함.
            // 아이템 주우면 서버에 보내줄때 offline disable 처리해준다.
            if (GetServerItemId() >= 0)
            {
                Network.Instance.SendPickUpItemReq((uint)GetServerItemId(), _itemData.id, controller.GetObjectId());

                GetComponent<Collider>().enabled = false;
            }
        }   
    }

    void OnTriggerEnter(Collider other)
    {
        Transform localPC = ObjectManager.Instance.GetLocalPC();

        // 원격제어 오브젝트가 아이템을 먹었다.
        bool bItemPickup = other.gameObject.transform == localPC;
        // Remote characters count only in avatar mode, and they are recognised by a simulated
        // controller component.
        if (!bItemPickup && JDConfig.Instance.IsAvatarMode())
        {
            TorchPCSimulatedController remote = other.gameObject.GetComponent<TorchPCSimulatedController>();
            bItemPickup = (null != remote);
        }

        // 게임이 끝나고도 레디어 콜라이더에 소모품이 있다면 보상을 덤으로 받게 되는 버그 수정
        if (JDConfig.Instance.IsSingleNormal() == true && GameSingleResultDialogController.Showing())
        {
            bItemPickup = false;
        }

        if (bItemPickup == true)
        {
            ForcelyTriggerEnter(other.transform);
        }
    }

    /// <summary>
    /// Base effect: lowers the inventory stack for this item id and refreshes the item UI, and
    /// removes the entry from a local player once the stack reaches zero. Does nothing when there
    /// is no inventory entry.
    /// </summary>
    public virtual void Use(TorchCharacterController charController)
    {
        ItemInfo info = PridaRix.JDGameData.GetSelCharItem((uint)_clientContext.itemId);
        if (null == info)
        {
            return;
        }

        // Update item count.
        if (info.stackCount > 0)
        {
            info.stackCount--;

            // 물약이 아닌경우 현재 수량 == 아이템 갯수
            int curItemCount = (int)info.stackCount;
            // For item types 1700000 and 1800000, the UI count comes from the campaign's current
            // potion counts instead of the stack.
            if (info.itemType == 1700000)
            {
                curItemCount = CampaignManager.Instance.CurHpPotion;
            }
            else if (info.itemType == 1800000)
            {
                curItemCount = CampaignManager.Instance.CurMpPotion;
            }

            charController.Update_ItemUI(info.itemType, curItemCount, true);
        }

        // Check item count
        if (info.stackCount == 0)
        {
            // The 'as' cast gives null for controllers that are not local, so only a local
            // player's inventory loses the entry.
            TorchPCLocalController pc = charController as TorchPCLocalController;
            if (pc)
            {
                pc.RemoveItem(info.itemType);
            }
        }
    }

    virtual public void DestroyItem()
    {
        // Unlink
        if (_itemOwner)
        {
            transform.parent = null;
            _itemOwner = null;
        }

        // Items whose id has a pool go back to that pool for reuse, and all others are destroyed.
        GameObjectPool itemPool = TorchItemManager.Instance.GetItemPool(_itemData.id);
        if (itemPool != null)
        {
            itemPool.Destroy(transform.gameObject);
        }
        else
        {
            Object.Destroy(transform.gameObject);
        }
    }
    virtual public void SetRandomOption()
    {
    }

    void Update()
    {
        if (_isDroppingToGround)
        {
            // Spin speed is in degrees per second; e.g. 2400 turns the item 40 degrees in a 1/60 s
            // frame.
            transform.Rotate(_dropSpinSpeed * Time.deltaTime, 0, 0, Space.Self);
        }
    }
}
