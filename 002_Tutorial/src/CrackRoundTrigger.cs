/*
 * When triggered, either starts the shared time-attack countdown with the tower or normal limit
 * chosen by JDConfig, or stops a running one when _startTimer is off.
 */
using UnityEngine;
using obritia.Common;

/// <summary>
///  TimerControl 기능을 처리하는 트리거 
/// </summary>
public class CrackRoundTrigger : TorchTrigger
{
	public bool _startTimer = true;
	public int _setTime = 120;
	public int _setTimeTower = 180;
	
	void OnTriggered( object triggerObject )
	{
		if( _startTimer )
		{
			// 레벨 시퀀스 돌때 두번 call 됨.. 버그인가본데 여기서 걸러줌.
			if( TimeAttackContext.Instance.IsStarted() )
			{	
				TimeAttackContext.Instance.StopTimer(false);
				// A timer already running is stopped, reset to the limit, then resumed, so a
				// repeated trigger only refreshes the remaining time.
				TimeAttackContext.Instance.SyncTime( JDConfig.Instance.IsTower() ? _setTimeTower : _setTime );
				TimeAttackContext.Instance.ResumeTimer();
			}
			else
			{
				if(JDConfig.Instance.IsTower())
				{
					TimeAttackContext.Instance.StartTimeAttack(_setTimeTower,_setTimeTower);
				}
				else
				{
					TimeAttackContext.Instance.StartTimeAttack(_setTime, _setTime);
				}
			}
		}
		else
		{
			if( TimeAttackContext.Instance.IsStarted() )
			{	
				TimeAttackContext.Instance.StopTimer(false);
			}
		}
	}
}
