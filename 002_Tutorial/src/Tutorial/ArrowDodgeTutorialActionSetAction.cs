/*
 * Runs a scripted dodge lesson. Start spawns one mob of type 1202 on the ground 8 units from the
 * local PC, gives it level 1, makes the PC its target and blocks input. Update then moves through
 * three phases: it waits for the mob to go idle and orders an attack, waits 1.3 seconds before
 * unblocking input, and finally runs actionList one entry after another. End unblocks input, ends
 * any child action still Doing and destroys the spawned mob.
 */
using UnityEngine;
using System.Collections.Generic;

namespace Tutorial
{
	public class ArrowDodgeTutorialActionSetAction : ActionBase
	{
		private TorchMobAIController _mobCtrl;
		
		/// <summary>
		/// 1 waits for the mob to reach Idle, 2 counts 1.3 seconds, 3 steps through actionList;
		/// Start sets it to 1.
		/// </summary>
		private uint phase;
		private float _accumTime;
		
		private Transform mob;
		public List<ActionBase> actionList = new List<ActionBase>();
		
		// 동적으로 생성해야 하기 때문에 그냥 요래해둡니다.
		public SayAction sayAction;
		public SelectByNameAction selectAction;
		
		int idx;
		
		public ArrowDodgeTutorialActionSetAction()
		{ }

		public override void Start ()
		{
			base.Start ();
			uint TargetMobType = 1202;
			
			float radius = 8.0f;   // 원의 반지름 거리.
			int numOfBots = 36;
			Vector3 curPos = _localPCCtrl.transform.position;
			float curAngleY = _localPCCtrl.transform.rotation.eulerAngles.y;
			
			Vector3 spawnPoint = curPos;	// 어차피 루프에서 계산하므로 이 정도의 정보는 그냥 무시하도록.
			
			RaycastHit hitInfo;
			Quaternion rotationToPut = Quaternion.identity;
			Vector3 vRotationToPut = Vector3.zero;
			for (int i = 0; i < numOfBots; ++i) {
				// 360/numOfBots is integer division, 360/36 = 10, so attempt i looks i*10 degrees
				// clockwise from the PC's facing; a count that does not divide 360 evenly would
				// give a truncated step.
				vRotationToPut = new Vector3(0f, curAngleY + 360/numOfBots * i, 0);
				
				Vector3 tempDir = Quaternion.Euler(vRotationToPut) * Vector3.forward;
				spawnPoint = curPos + tempDir * radius;
				// The ray starts 10 units above the candidate point and reaches 13 units down, so
				// ground from 10 above to 3 below the PC's height counts; the first hit spawns the
				// mob and ends the loop, and if every direction misses, mob stays null.
				if (Physics.Raycast(spawnPoint + 10f * Vector3.up, Vector3.down, out hitInfo, 13f, TorchCharacterController.bgLayerMask)) {
					mob = ObjectManager.Instance.SpawnObject(TargetMobType, hitInfo.point, Quaternion.Euler(-vRotationToPut), 0, 0);
					
					break;
				}
			}
			
			if (null != mob) {
				_mobCtrl = mob.GetComponent<TorchMobAIController>();
				if (null != _mobCtrl) {
					_mobCtrl.Level = 1;
					_mobCtrl.SetTargetForcely(_localPCCtrl.transform);
				}
			}
			
			// Input stays blocked through phases 1 and 2; phase 2 or End hides the block.
			phase = 1;
			InputBlockDialogController.Instance.Block();
		}
		
		/*
		 * 추가설명;
		 * Idle 상태에서 공격하도록 유도하여 
		 * 최초 1회 단순 攻撃 + 추적의 목표에 등록.
		 */
		public override bool Update ()
		{
			switch(phase) {
				case 1:		// 타겟 몹이 Idle 상태가 되는걸까지~
					// Phase 1 goes straight to phase 2 when Start did not get a mob with a
					// TorchMobAIController.
					if (null == _mobCtrl) {
						phase = 2;
					} else if (_mobCtrl.aiState == TorchMobAIController.AIState.Idle) {
						_mobCtrl.AttackTarget(0, false, 0, false, -1f);
						phase = 2;	// 바로 튕겨서 공격을 시작시키고자.
					}
					break;
				case 2:		// Idle -> 공격 전환까지 시간을 둡니다.
					_accumTime += Time.deltaTime;
					if (_accumTime > 1.3f) {
						InputBlockDialogController.Instance.Hide();
						// idx is still 0 here, so this starts the first child; phase 3 then drives
						// the list from that entry.
						ActionBase action = actionList[idx];
						action.Start();
						
						phase = 3;
					}
					break;
				case 3:
					ActionBase actionBase = actionList[idx];
					// Phase 3 takes at most one step per frame: a Ready child is started, a Doing
					// child updated, and a Done child only moves idx on, so the next child starts
					// on the following frame; the set ends after the last child is Done.
					switch(actionBase.state)
					{
					case ActionState.Ready:
						actionBase.Start();
						break;
					case ActionState.Doing:
						actionBase.Update();
						break;
					case ActionState.Done:
						++idx;
						if (this.idx >= this.actionList.Count) {
							End();
							return true;
						}
						break;
					}
					break;
			}
			
			return base.Update();
		}
		
		public override void End ()
		{
			InputBlockDialogController.Instance.Hide();
			
			// Only children still Doing are ended; Ready and Done children are left untouched.
			foreach (ActionBase action in actionList) {
				if (action.state == ActionState.Doing) {
					action.End();
				}
			}
			
			if (null != this.mob) {
				Object.Destroy(this.mob.gameObject);
			}
			
			base.End();
		}
	}
}
