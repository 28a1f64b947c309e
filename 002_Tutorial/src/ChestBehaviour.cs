/*
 * Controls a chest that drops an item box when used. In single normal mode, with the golden-chest
 * option on, a non-golden chest replaces itself in Awake with a golden prefab that keeps its drop
 * box id.
 */
using UnityEngine;

public static class ChestCountHelper
{
	public static int chest_count = 0;
}

public class ChestBehaviour : BgObjBehaviour
{
	public int _dropBoxId;
	public bool _golden;
	public GameObject _goldenChestPrefab;

	public Transform _idleEffect;
	public Transform _openEffect;

	protected override void Awake()
	{
		base.Awake();

		
        if (JDConfig.Instance.IsSingleNormal() && !_golden && CampaignManager.Instance.GoldenChest)
		{
		    if (_goldenChestPrefab != null)
			{
			    // The copy takes the same parent, local rotation and local position, so it stands
			    // exactly where this chest was.
			    GameObject goldenObj = Object.Instantiate(_goldenChestPrefab) as GameObject;
			    goldenObj.transform.parent = transform.parent;
			    goldenObj.transform.localRotation = transform.localRotation;
			    goldenObj.transform.localPosition = transform.localPosition;

			    ChestBehaviour chest_behaviour = goldenObj.GetComponent<ChestBehaviour>();
			    if (chest_behaviour != null)
				    chest_behaviour._dropBoxId = _dropBoxId;

			    // The original is destroyed only when a prefab was set; otherwise the normal chest
			    // stays.
			    Destroy(gameObject);
			}
		}
	}

	protected override void Start()
	{
		base.Start();
	}

	public override bool Use (Transform pcChar)
	{
		// The base Use returns false for a chest that is already used, so effects and drops happen
		// once per use.
		if (!base.Use (pcChar))
			return false;

		if (_openEffect != null)
		{
			if (_idleEffect != null)
				Destroy(_idleEffect.gameObject);

			Instantiate(_openEffect, transform.position, transform.rotation);
		}

        // A drop box id of -1 drops nothing, and 0 falls back to the level's drop box at grade
        // index 0.
        if (_dropBoxId != -1)
        {
            int dropBoxId = _dropBoxId;
            if(dropBoxId == 0)
                dropBoxId = ProtoLevelSceneHandler.Instance._levelConfig._dropBoxIdByMobGrade[0];

            TorchItemManager.Instance.DropItemToStage(dropBoxId, transform.position);
        }
        return true;
	}
}
