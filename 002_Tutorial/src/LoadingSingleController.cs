/*
 * Single-player loading screen. Before the base Show, it sets the background for the current
 * theme. In single stage, short error stage and daily dungeon rooms, it shows a random mob
 * portrait and name for that theme; in other rooms it hides them. Normal single play also gets a
 * story line.
 */
using System;
using UnityEngine;
using obritia.Game;

public class LoadingSingleController : LoadingController
{
	[Serializable]
	public class SpriteMaterialInfo
	{
		public string MaterialPath;
		public int TileIndex;
	}

	[Serializable]
	public class MobPortraitInfo : SpriteMaterialInfo
	{
		public string NameKey;
	}

	public AutoSimpleSprite _npcPortrait;
	public SpriteText _npcName;
	public SpriteText _storyDesc;

	public SpriteMaterialInfo[] _backgroundInfo;

	public MobPortraitInfo[] _theme1Mobs;
	public MobPortraitInfo[] _theme2Mobs;
	public MobPortraitInfo[] _theme3Mobs;
	public MobPortraitInfo[] _theme4Mobs;

	/// <summary>
	/// 今マップに出てくるMOBの一匹を選択する
	/// </summary>
	/// <returns></returns>
	MobPortraitInfo getMobPortraitInfo()
	{
		switch (JDConfig.Instance._roomType)
		{
		case RoomType.RT_SINGLE_STAGE:
		case RoomType.RT_SINGLE_ERROR_SHORT:
		case RoomType.RT_DAILY_DUNGEON:
			{
				switch (JDConfig.Instance.GetTheme())
				{
					case (int)SingleStageTheme.AZURE:
						// A random mob is picked from the array that belongs to the theme.
						return _theme1Mobs[UnityEngine.Random.Range(0, _theme1Mobs.Length)];
					case (int)SingleStageTheme.CRIMSON:
						return _theme2Mobs[UnityEngine.Random.Range(0, _theme2Mobs.Length)];
					case (int)SingleStageTheme.GOLDEN:
						return _theme3Mobs[UnityEngine.Random.Range(0, _theme3Mobs.Length)];
					case (int)SingleStageTheme.VIOLET:
						return _theme4Mobs[UnityEngine.Random.Range(0, _theme4Mobs.Length)];
				}
			}
			break;
		}

		// Other rooms and unlisted themes get null, which hides the portrait and name.
		return null;
	}

	/// <summary>
	/// ロード画面に表示するストーリー文
	/// </summary>
	/// <returns></returns>
	string getStoryDesc()
	{
		if (JDConfig.Instance.IsSingleNormal())
		{
			// With levelIndex 305 and stageNo 17, the key is "STD_3_2", because (17-1)%15+1 is 2.
			// Stage numbers 1 to 15 map to themselves.
			return TorchStringTable.Instance.GetString(string.Format("STD_{0}_{1}", JDConfig.Instance._levelIndex / 100, (JDConfig.Instance._stageNo - 1) % 15 + 1));
		}
		else
		{
			return string.Empty;
		}
	}

	void apply(AutoSimpleSprite s, SpriteMaterialInfo info)
	{
		// If the material is not found, the sprite is left unchanged.
		Material mat = Resources.Load(info.MaterialPath, typeof(Material)) as Material;
		if(null != mat)
		{
			s.transform.GetComponent<Renderer>().material = mat;
			s.TileIndex = info.TileIndex;
		}
	}

	public override void Show(bool isIntro = false)
	{
		// 背景
		SpriteMaterialInfo curInfo = _backgroundInfo[Math.Min(JDConfig.Instance.GetTheme(), 4)];
		// The theme is capped at 4 to index the background entries, so themes above 4 share entry
		// 4.
		Material mat = AssetBundleManager.Instance.getMaterial(curInfo.MaterialPath);
		_background.GetComponent<Renderer>().material = mat;
		_background.TileIndex = curInfo.TileIndex;

		// モブの写真
		MobPortraitInfo curMobInfo = getMobPortraitInfo();
		if (null != curMobInfo)
		{
			_npcName.gameObject.SetActive(true);
			_npcPortrait.gameObject.SetActive(true);

			_npcName.Text = TorchStringTable.Instance.GetString(curMobInfo.NameKey);
			apply(_npcPortrait, curMobInfo);
		}
		else
		{
			_npcName.gameObject.SetActive(false);
			_npcPortrait.gameObject.SetActive(false);
		}

		// ストーリー文
		_storyDesc.Text = getStoryDesc();

		// ベース
		base.Show(isIntro);
	}
}
