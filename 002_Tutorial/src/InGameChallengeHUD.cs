/*
 * Shows the stage challenge and its progress during play. Init runs lazily on the first UpdateUI
 * and hides the HUD when the challenge is already cleared or the stage record is missing. Each
 * UpdateUI then hides the HUD when the stage has no challenge type. Otherwise it shows per-type
 * progress while the challenge still counts as successful, or a greyed title with a fail mark once
 * it does not.
 */
using UnityEngine;

public class InGameChallengeHUD : MonoBehaviour
{
	public SpriteText		_txtTitle;
	public SpriteText		_txtDesc;
	public AutoSimpleSprite	_btnCheckbox;
	
	/// <summary>
	/// The enum values 0, 1 and 2 are used directly as checkbox tile indices.
	/// </summary>
	enum CheckState
	{ STATE_TRYING, STATE_DONE, STATE_FAIL	}
	
	bool					_inited = false;
	obritia.Common.StageInfo		_stageInfo;
	obritia.Client.TableStageData.Record	_stageContext;
	
	bool Init()
	{
		_stageInfo = PridaRix.JDGameData.GetSelCharStage(JDConfig.Instance._stageNo, (uint)Network.Instance._roomContext.sectionType_);
		if(_stageInfo == null || !_stageInfo.challengeCleared)
		{
			_stageContext	= StageTable.Instance.GetStageContextByStageIndex(JDConfig.Instance._levelIndex);
			if(_stageContext != null)
			{
				_txtTitle.Text = CampaignManager.Instance.GetChallengeDesc(_stageContext, true);
				_inited = true;
				return true;
			}
		}
		
		gameObject.SetActive(false);
		return false;
	}
	
	public void UpdateUI()
	{
		// Because _inited stays false after a failed Init, the lookup is retried on every call.
		if(!_inited && !Init()) { return; }

		if(_stageContext.chalInfo == null ||
			_stageContext.chalInfo.chalType == 0)
		{
			if(gameObject.activeSelf)
			{ gameObject.SetActive(false); }
			return;
		}
		if(!gameObject.activeSelf) { gameObject.SetActive(true); }

		if(CampaignManager.Instance.IsSuccessChallenge(_stageContext))
		{
			switch((StageTable.ChallengeType)_stageContext.chalInfo.chalType)
			{
			case StageTable.ChallengeType.TimeAttack:
				if(CampaignManager.Instance.IsEndGame)
				{
					_txtDesc.Text = string.Empty;
					_btnCheckbox.TileIndex = (int)CheckState.STATE_DONE;
				}
				else
				{
					// Remaining seconds are rounded to nearest. For example, chalVal 60 and
					// PlayTime 12.3 give 47.7 + 0.5 = 48.2, shown as 48.
					uint rest = (uint)(_stageContext.chalInfo.chalVal - CampaignManager.Instance.PlayTime + 0.5f);
					_txtDesc.Text = string.Format(TorchStringTable.Instance.GetString("rest_n_sec", true), rest);
					_btnCheckbox.TileIndex = (int)CheckState.STATE_TRYING;
				}
				break;
			case StageTable.ChallengeType.DamageAttack:
				// When the game ends the description is cleared and the box is ticked; before that
				// the damage taken so far is shown.
				_txtDesc.Text = CampaignManager.Instance.IsEndGame ?
					string.Empty :
					string.Format(TorchStringTable.Instance.GetString("damge_from_n", true), CampaignManager.Instance.TotalDamageFrom);
				_btnCheckbox.TileIndex = CampaignManager.Instance.IsEndGame ? (int)CheckState.STATE_DONE : (int)CheckState.STATE_TRYING;
				break;
			case StageTable.ChallengeType.NoPotion:
				_txtDesc.Text = string.Empty;
				_btnCheckbox.TileIndex = CampaignManager.Instance.IsEndGame ? (int)CheckState.STATE_DONE : (int)CheckState.STATE_TRYING;
				break;
			}
		}
		else if(_stageContext.chalInfo != null &&
                _stageContext.chalInfo.chalType != 0)
		{
			// Prefixes a colour tag so the title text renders grey for the failed challenge.
			_txtTitle.Text = "[#a9a9a9]" + CampaignManager.Instance.GetChallengeDesc(_stageContext, true);
			_txtDesc.Text = string.Empty;
			_btnCheckbox.TileIndex = (int)CheckState.STATE_FAIL;
		}
	}
}
