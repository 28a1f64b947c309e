/*
 * Base for bottom-menu screens on the UI stack: subclasses override the flags to say which top-bar
 * parts they need, implement Show, and by default hide once a nearby content is shown.
 */
using UnityEngine;

public abstract class BottomMenuController: UIStackContent
{
	public virtual bool NeedTicketCount
	{
		get	{ return	false; }
	}
	
	public virtual bool NeedTopAtFront
	{
		get	{ return	false; }
	}
	
	public virtual bool NeedTopBackground
	{
		get	{ return	true; }
	}

	public virtual bool NeedTopMenu
	{
		get	{ return	false; }
	}
	
	public virtual bool NeedTopValuables
	{
		get	{ return	true; }
	}
	
	public virtual bool ShowRecentPartyChat
	{
		get	{ return	true; }
	}

	public virtual bool ShowTopBack
	{
		get	{ return	true; }
	}

	public virtual bool NeedEmpty
	{
		get	{ return	false; }
	}

	public abstract void Show(bool show, bool withAnim = false);
	
	public virtual void OnAfterNearContentShown()
	{
		// Default hides this menu; override to keep it active.
		this.gameObject.SetActive(false);
	}

	public override bool OnUIStackManagerBack()
	{
		// Back always pops the bottom menu, then returns true.
		TopMenuController.PopBottomMenu();
		
		return true;
	}
}
