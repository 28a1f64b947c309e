/*
 * Points the player at an inventory entry of itemType. It uses the modify screen's list if
 * present, otherwise the inventory list. Start scrolls to the first matching entry and freezes
 * scrolling. After 0.5 seconds of game time, Update blocks everything except that entry's panel,
 * and a tap ends the step. If there is no list or no match, the step ends at once.
 */
using UnityEngine;
using obritia.Common;
using PridaRix;

namespace Tutorial
{
	public class SelectItemAction : ActionBase
	{
		public uint itemType;

		/// <summary>
		/// Built from Time.deltaTime, so a slowed time scale lengthens the delay.
		/// </summary>
		private float accumTime = 0;
		private bool started = false;
		private UIScrollList list;

		public SelectItemAction()
		{
		}

		public override void Start ()
		{
			// change the state of this action
			_state = ActionState.Doing;

			// find target object - modify first then inventory controller
			GameObject modifyInvenControllerObject = UIStackManager.Instance.ObjectByTag("UISTACK_MODIFY");
			if (null != modifyInvenControllerObject)
			{
				ModifyController controller = modifyInvenControllerObject.GetComponent<ModifyController>();
				list = controller._invenList;
			}
			else
			{
				GameObject scrollObject = UIStackManager.Instance.ObjectByTag("UISTACK_INVEN");
				if (null != scrollObject)
				{
					InventoryController controller = scrollObject.GetComponent<InventoryController>();
					list = controller._invenList;
				}
				else
				{
					End ();
					return;
				}
			}

			// block input
			InputBlockDialogController.Instance.Block();

			Vector3 v = Vector3.zero;
			// Passing true includes inactive containers, so entries that are off-screen can still
			// be found and scrolled to.
			foreach (InvenItemListItemContainer ce in list.GetComponentsInChildren<InvenItemListItemContainer>(true))
			{
			    InvenItemListItemContainer.InvenItemInfo inventoryItemInfo = ce.Top;
			    if (null != inventoryItemInfo && null != inventoryItemInfo.ItemInfo)
			    {
			    	if (inventoryItemInfo.ItemInfo.itemType == itemType)
			    	{
			            if (!ce.gameObject.activeSelf)
			            {
			                list.ScrollToItem(ce, 0.5f);
			            }
			            // Scrolling is frozen so the entry stays in place under the opening. End
			            // re-enables it.
			            list.controlIsEnabled = false;
			            return;
			        }
			    }

			    inventoryItemInfo = ce.Bottom;
			    if (null != inventoryItemInfo && null != inventoryItemInfo.ItemInfo)
			    {
			        if (inventoryItemInfo.ItemInfo.itemType == itemType)
			        {
			        	if (!ce.gameObject.activeSelf)
			            {
			                list.ScrollToItem(ce, 0.5f);
			            }
			            list.controlIsEnabled = false;
			            return;
			        }
			    }
			}

			End ();
		}

		public override bool Update()
		{
			// The 0.5 second wait matches the duration given to ScrollToItem.
			if (accumTime < 0.5f)
			{
				accumTime += Time.deltaTime;
				return true;
			}
			if (!started)
			{
				started = true;
				// The search runs again after scrolling to get the panel object. If nothing
				// matches, selectedObj stays null when it is passed to the block.
				GameObject selectedObj = null;
				foreach (InvenItemListItemContainer ce in list.GetComponentsInChildren<InvenItemListItemContainer>(true))
				{
				    InvenItemListItemContainer.InvenItemInfo inventoryItemInfo = ce.Top;
				    if (null != inventoryItemInfo && null != inventoryItemInfo.ItemInfo)
				    {
				    	if (inventoryItemInfo.ItemInfo.itemType == itemType)
				    	{
				            selectedObj = inventoryItemInfo.Panel.gameObject;
				            break;
				        }
				    }

				    inventoryItemInfo = ce.Bottom;
				    if (null != inventoryItemInfo && null != inventoryItemInfo.ItemInfo)
				    {
				        if (inventoryItemInfo.ItemInfo.itemType == itemType)
				        {
				            selectedObj = inventoryItemInfo.Panel.gameObject;
				            break;
				        }
				    }
				}

			    InputBlockDialogController.Instance.BlockWithoutObject(selectedObj, UnityEngine.Vector2.zero, OnSelect, null, POINTER_INFO.INPUT_EVENT.TAP);
				// base.Start is called here, after the delay, rather than in Start, which set
				// Doing directly.
				base.Start();
				return true;
			}

			return base.Update();
		}

		protected virtual void OnSelect()
		{
			End();
		}

		public override void End ()
		{
			// list is still null when End runs from Start because no list screen was found.
			if (null != list)
			{
				list.controlIsEnabled = true;
			}

			// revert input block
			InputBlockDialogController.Instance.Hide();

			// change current state
			base.End();
		}
	}
}
