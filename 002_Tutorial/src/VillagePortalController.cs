/*
 * A village portal that, on enter, calls the RalraTialageController entry for its inspector-set
 * type; it never claims UI clicks, and deactivating only resets the state.
 */
using UnityEngine;

public class VillagePortalController : VillageNPCBase
{	
	public enum PortalType
	{
		TYPE_BOSSRAID,
		TYPE_VERSUS,
		TYPE_CAMPAIGN,
	}
	
	public PortalType _portalType;
	
	public override void MakeEnter()
	{
		switch(_portalType)
		{
		case PortalType.TYPE_BOSSRAID:
			RalraTialageController.EnterBossRaid();
			break;
		case PortalType.TYPE_VERSUS:
			RalraTialageController.EnterVersus();
			break;
		case PortalType.TYPE_CAMPAIGN:
			RalraTialageController.EnterCampaign();
			break;
		}
	}
	
	public override bool OnUIClick(GameObject hitObject)
	{
		return false;
	}
	
	public override void MakeInactive()
	{
		_state = State.STATE_INACTIVE;
	}
}
