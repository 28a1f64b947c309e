/*
 * Defines the tutorial condition types and a factory that builds one from a type keyword and a
 * string argument. Each condition keeps the raw argument, and Meet answers by polling current game
 * state: the loaded scene, the local PC's level, rage, class or death, stage grades, nearby
 * projectiles, menus on the UI stack, or saved tutorial progress. Some conditions parse their
 * argument once in the constructor, so a malformed number throws when the condition is created;
 * others parse it on every Meet call.
 */
using System;
using UnityEngine;
using PridaRix;
using obritia.Common;

namespace Tutorial
{
	/// <summary>
	/// Base of every condition; _arg holds the unparsed argument, and Meet is polled by
	/// Trigger.Meets and IfAction.Start, possibly many times.
	/// </summary>
	public abstract class ConditionBase
	{
		protected string _arg;

		public abstract bool Meet();

		public ConditionBase(string arg)
		{
			_arg = arg;
		}
	}

	public class TutorialCompleteCondition : ConditionBase
	{
		public TutorialCompleteCondition(string arg) : base(arg)
		{
		}

		public override bool Meet()
		{
			// Parsed on each call; the answer comes from the static Tutorial.IsCleared for that
			// sequence number.
			return Tutorial.IsCleared(uint.Parse(this._arg));
		}
	}

	public class RoomLevelCondition : ConditionBase
	{
		private uint level_;
		
		public RoomLevelCondition(string arg) : base(arg)
		{
			level_ = uint.Parse(this._arg);
		}

		public override bool Meet()
		{
			// The argument is compared as text, so only the exact string "9" picks the frost
			// village scene; "09" parses to 9 but falls through to the common game scene. Both
			// branches also require JDConfig's level index to equal the parsed value.
			if ("9" == this._arg) {
				return Application.loadedLevelName == "DA2_village_frost" && JDConfig.Instance._levelIndex == level_;
			} else {
				return Application.loadedLevelName == "JawDropper_GameCommon" && JDConfig.Instance._levelIndex == level_;
			}
		}
	}
	
	public class InBattleAreaCondition : ConditionBase
	{
		public InBattleAreaCondition(string arg): base(arg)
		{ }
		public override bool Meet ()
		{
			return Application.loadedLevelName == "JawDropper_GameCommon";
		}
	}
	
	public class LevelCondition : ConditionBase
	{
		public LevelCondition(string arg) : base(arg)
		{
		}

		public override bool Meet()
		{
			TorchPCLocalController localPCCtrl;

			localPCCtrl = ObjectManager.Instance.GetLocalPCController();
			if( null != localPCCtrl )
			{
				// Exact match against the PC's level, parsed each call; false when no local PC
				// controller exists.
				return localPCCtrl.Level == UInt32.Parse(this._arg);
			}

			return false;
		}
	}

	public class MaxLevelCondition : ConditionBase
	{
		public MaxLevelCondition(string arg) : base(arg)
		{
		}

		public override bool Meet()
		{
			TorchPCLocalController localPCCtrl;
			
			localPCCtrl = ObjectManager.Instance.GetLocalPCController();
			if( null != localPCCtrl )
			{
				// Inclusive upper bound: an argument of "10" holds for any level up to and
				// including 10.
				return localPCCtrl.Level <= UInt32.Parse(this._arg);
			}

			return false;
		}
	}

	public class RageReadyCondition : ConditionBase
	{
		public RageReadyCondition(string arg) : base(arg)
		{
		}

		public override bool Meet()
		{			
			TorchPCLocalController localPCCtrl;
			
			localPCCtrl = ObjectManager.Instance.GetLocalPCController();
			if( null != localPCCtrl )
			{
				return localPCCtrl.IsRageModeReady;
			}

			return false;
		}
	}

	public class StageClearCondition : ConditionBase
	{
		private uint _stageIndex;
		public StageClearCondition(string arg) : base(arg)
		{
			_stageIndex = uint.Parse( arg );
		}

		public override bool Meet()
		{
			StageInfo info = JDGameData.GetSelCharStage( _stageIndex );
			// A stage counts as cleared when its info exists and its grade is nonzero.
			return null != info && 0 != info.grade;
		}
	}

	public class ProjectTileApproachCondition : ConditionBase
	{
		private TorchPCLocalController localPCCtrl;
		
		/// <summary>
		/// The constructor overwrites this with the square of the parsed argument, e.g. "3" becomes
		/// 9, so Meet compares squared distances without a square root.
		/// </summary>
		private float sqrRadius = 3f;  // 미터. 남은 부분은 들어올 당시에 계산.
		
		public ProjectTileApproachCondition(string arg) : base(arg) {
			this.sqrRadius = float.Parse(arg);
			this.sqrRadius *= this.sqrRadius;
		}
		
		public override bool Meet ()
		{
			// The controller is cached after the first successful lookup; a failed lookup is
			// retried on the next call.
			if (null == localPCCtrl) {
				localPCCtrl = ObjectManager.Instance.GetLocalPCController();
				if( null == localPCCtrl )
				{
					return false;
				}
			}
			
			// Distances are taken on the horizontal x/z plane, so a projectile's height above or
			// below the PC is ignored.
			Vector2 pcPos = new Vector2(localPCCtrl.transform.position.x, localPCCtrl.transform.position.z);
			// Every ProjectileBase in the scene is scanned on each call, stopping at the first one
			// strictly inside the radius.
			var testedObjs = GameObject.FindObjectsOfType(typeof(ProjectileBase)) as ProjectileBase[];
			foreach (ProjectileBase tracedObj in testedObjs) {
				Vector2 tracedPos = new Vector2(tracedObj.transform.position.x, tracedObj.transform.position.z);
				
				if ( (tracedPos - pcPos).sqrMagnitude < this.sqrRadius ) {
					return true;
				}
			}
			
			return false;
		}
	}

	public class DeadAndCanResurrectCondition : ConditionBase
	{
		private TorchPCLocalController localPCCtrl;
		
		public DeadAndCanResurrectCondition(string arg) : base(arg)
		{ 
		}
		
		public override bool Meet ()
		{
			if (null == localPCCtrl) {
				localPCCtrl = ObjectManager.Instance.GetLocalPCController();
				if( null == localPCCtrl )
				{
					return false;
				}
			}
			
			if (CampaignManager.Instance.IsEndGame) {
				return false;
			}
			
			// False while CampaignManager reports the game ended; otherwise true only in
			// single-normal mode once the PC's death animation has finished.
			return JDConfig.Instance.IsSingleNormal() && localPCCtrl.IsDeadAnimEnd;
		}
	}

	public class NotTriggeredCondition : ConditionBase
	{
		public NotTriggeredCondition(string arg) : base(arg)
		{ }
		
		public override bool Meet ()
		{
			// Negates TutorialManager.IsTriggeredTutorial, which falls back to the saved cleared
			// flag for a sequence no longer in its main table.
			return !TutorialManager.Instance.IsTriggeredTutorial( uint.Parse(this._arg) );
		}
	}

	public class InModifyCondition : ConditionBase
	{
		public InModifyCondition(string arg) : base(arg)
		{
		}

		public override bool Meet()
		{
			GameObject modifyMenu = UIStackManager.Instance.ObjectByTag("UISTACK_MODIFY");
			
			return ( null != modifyMenu );
		}
	}

	public class TopMenuEnabledCondition : ConditionBase
	{
		public TopMenuEnabledCondition(string arg) : base(arg)
		{
		}

		public override bool Meet()
		{
			return TopMenuController.TopMenuEnabled();
		}
	}

	public class Theme1HardStageClearCondition : ConditionBase
	{
		public Theme1HardStageClearCondition(string arg) : base(arg)
		{
		}

		public override bool Meet()
		{
			foreach( var pair in JDGameData.GetSelCharStageInfos() )
			{	

				System.UInt32 stageIndex;				
				StageInfo info = null;
				info = pair.Value;
				stageIndex = info.stageIndex;				
				
				// Worked example: indices up to 117 are skipped, 118–199 give levelType 1 and are
				// checked, and 200 and above give 2 or more and are skipped, so only stages 118 to
				// 199 with a nonzero grade return true.
				if (stageIndex <= 117) {
					continue;
				}
				
				System.UInt32 levelType = stageIndex / 100;
				if( levelType != 1 ) { //돈키호테 
					continue;
				}

				
				if (info.grade != 0) {
					return true;
				}
			}
			
			return false;
		}
	}

	public class StageEnterableCondition : ConditionBase
	{
		public StageEnterableCondition(string arg) : base(arg)
		{
		}

		public override bool Meet()
		{
			// Needs free inventory room and at least 2 energy; then the top UI stack entry must
			// not be a DialogBackground, and an empty stack counts as enterable.
			if( JDGameData.CurInvenSize < JDGameData.MaxInvenSize
			   &&
			   JDGameData.Energy >= 2
			)
			{
				UIStackManager mgr = UIStackManager.Instance;
				UIStackContent content = mgr.TopContent();
				if( null != content )
				{
					return !(content is DialogBackground);
				}


				return true;
			}

			return false;
		}
	}

	public class CrackOpenCondition : ConditionBase
	{
		public CrackOpenCondition(string arg) : base(arg)
		{
		}

		public override bool Meet ()
		{
			UIStackManager mgr = UIStackManager.Instance;
			if( null != mgr )
			{
				GameObject stageMenu = mgr.ObjectByTag("UISTACK_STAGE");
				if( null != stageMenu )
				{
					StageController cntrl = stageMenu.GetComponent<StageController>();
					// Only reached while a menu tagged UISTACK_STAGE is on the UI stack.
					return cntrl.IsCrackOpened();
				}
			}
			
			return false;
		}
	}
	
	public class PCClassCondition : ConditionBase
	{
		private TorchRaceContext.eRaceID raceID;

		public PCClassCondition(string arg) : base(arg)
		{
			// The argument is the race ID's integer value, parsed once here and compared with the
			// PC's object type.
			raceID = (TorchRaceContext.eRaceID)int.Parse(arg);
		}
		
		public override bool Meet()
		{			
			TorchPCLocalController localPCCtrl;
			
			localPCCtrl = ObjectManager.Instance.GetLocalPCController();
			if( null == localPCCtrl )
			{
				return false;
			}
			
			return raceID == localPCCtrl._objectType;
		}
	}

	public class ConditionFactory
	{
		public static ConditionBase Create(string type, string arg)
		{
			// Keywords match case-insensitively and an unknown keyword yields null; roomenter,
			// stageclear, projectileapproach and pcclass parse arg at construction, so a
			// non-numeric argument throws here.
			switch(type.ToLower())
			{
			case "tutorialend":
				return new TutorialCompleteCondition(arg);
			case "roomenter":
				return new RoomLevelCondition(arg);
			case "level":
				return new LevelCondition(arg);
			case "maxlevel":
				return new MaxLevelCondition(arg);
			case "rageready":
				// rageready ignores its argument and receives null.
				return new RageReadyCondition(null);
			case "stageclear":
				return new StageClearCondition(arg);
			case "projectileapproach":
				return new ProjectTileApproachCondition(arg);
			case "dead":
				return new DeadAndCanResurrectCondition(arg);
			case "tutorialnottriggered":
				return new NotTriggeredCondition(arg);
			case "inmodify":
				return new InModifyCondition(arg);
			case "topmenuenabled":
				return new TopMenuEnabledCondition(arg);
			case "theme1hardstageclear":
				return new Theme1HardStageClearCondition(arg);
			case "stageenterable":
				return new StageEnterableCondition(arg);
			case "inbattlearea":
				return new InBattleAreaCondition(arg);
			case "crackopened":
				return new CrackOpenCondition(arg);
			case "pcclass":
				return new PCClassCondition(arg);

			default:
				return null;
			}
		}
	}
}
