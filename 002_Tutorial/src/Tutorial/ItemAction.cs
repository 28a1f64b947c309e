/*
 * Asks the server for a tutorial reward box through a coroutine on a helper GameObject, with the
 * spinner shown. onHandle adds any returned items to the character, optionally shows a receive
 * dialog whose close calls End, and opens a retry popup on INVALID_REQUEST. The coroutine also
 * opens the retry popup on a socket error or timeout. Start and End do not call the
 * NetworkActionBase versions, so the answer arrives only through the coroutine. End refreshes the
 * inventory views and tears down the helper object and popup.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using obritia.Common;
using obritia.Game;

namespace Tutorial
{
	public class ItemAction : NetworkActionBase
	{
		/// <summary>
		/// The box id is sent with the request, together with tutorialSeq and tutorialTriggerNum.
		/// </summary>
		public uint box;
		/// <summary>
		/// When true, the first item is shown in a receive dialog, and End is deferred until that
		/// dialog closes.
		/// </summary>
		public bool popuped = true;

		private RPCBehavior rpcBehavior;
		private DialogBackground _tempDB;

		public ItemAction()
		{
		}

		public override void Start ()
		{
			// change the state of this action
			_state = ActionState.Doing;

			// A temporary object hosts RPCBehavior so the request can run as a coroutine. End
			// destroys it.
			GameObject go = new GameObject();

			rpcBehavior = go.AddComponent<RPCBehavior>();
			rpcBehavior.gameObject.SetActive(true);
			rpcBehavior.itemAction = this;

			sendTutorialReq();
		}

		private void sendTutorialReq()
		{
			TorchSpinner spinner = TorchSpinner.Instance;
			spinner.ShowSpinner(true);

			rpcBehavior.RPC_TutorialReq();
		}
		
		private void showRetryPopUp()
		{
			TorchSpinner.Instance.ShowSpinner(false);

			// The popup is built once and then only reactivated on later failures. Retry hides it
			// and sends the request again.
			if (null == _tempDB)
			{
				_tempDB = DialogBackground.CreateClassicDialogBackground();
				
				string content = TorchStringTable.Instance.GetString("request_failed");
				
				_tempDB._TitleText.Text = TorchStringTable.Instance.GetString("notice");
				_tempDB._ContentText.Text = content;
				_tempDB._ContentHeight = 300;
				_tempDB._ButtonInfos = new DialogBackground.ButtonInfo[]
				{
					new DialogBackground.ButtonInfo(TorchStringTable.Instance.GetString("retry"), "retry", true, 0f)
				};
				_tempDB._Callback = callbackRetry;
				
				_tempDB.Apply();
				_tempDB.Show(false);
			}
			else
			{
				_tempDB.gameObject.SetActive(true);
			}
		}

		private void callbackRetry(DialogBackground db)
		{
			_tempDB.gameObject.SetActive(false);
			
			sendTutorialReq();
		}

		protected override void onHandle(TutorialAns ans)
		{
			// Ignores answers that arrive after the step is already Done.
			if (state == ActionState.Done) return;
			TorchSpinner.Instance.ShowSpinner(false);
			
			switch (ans.errorCode)
			{
			case ErrorCode.OK:
				// An OK answer with no items ends at once, with no dialog.
				if (ans.items.Count < 1)
				{
					End ();
					return;
				}
				foreach (ItemInfo ii in ans.items) 
				{
					PridaRix.JDGameData.AddSelCharItem(ii,true);
				}
				
				if (popuped)
				{
					// Only items[0] is displayed, although every item was added. End is the close
					// callback.
					ItemReceiveDialogController.ShowItemReceiveForTutorial("tutorial_result_title",ans.items[0], this.End);
					return;
				}
				break;
			// Maintenance and kick codes are not retried. They fall through to End.
			case ErrorCode.MAINTENANCE:
			case ErrorCode.MAINTENANCE_WHITE:
			case ErrorCode.KIC_BY_OPTION:
				break;
			case ErrorCode.INVALID_REQUEST:	// doesn't update item inven when this return
				showRetryPopUp();
				return;
			default:
				break;
			}
			
			End ();
		}

		public override void End()
		{
			
			// update inven
			try
			{
				// Each refresh has its own try block, so a missing screen throws and is swallowed
				// without skipping the other refresh.
				GameObject inventoryObj = UIStackManager.Instance.ObjectByTag("UISTACK_INVEN");
				InventoryController inventoryController = inventoryObj.GetComponent<InventoryController>();

				inventoryController.reloadInven(true, true);
			}
			catch (Exception)
			{
			}

			try
			{
				GameObject modifyObj = UIStackManager.Instance.ObjectByTag("UISTACK_MODIFY");
				ModifyController modifyController = modifyObj.GetComponent<ModifyController>();
				
				if (null != modifyController)
				{
					modifyController.reloadInvenForEnchant();
				}
			}
			catch (Exception)
			{
			}

			if (null != _tempDB)
			{
				// Closes the retry popup through the dialog's default handler if one was ever
				// created.
				DialogBackground.DEFAULT_CALLBACK(_tempDB);
			}
			if (null != rpcBehavior)
			{
				GameObject.Destroy(rpcBehavior.gameObject);
			}
			TopMenuController.UpdateStat(false);
			_state = ActionState.Done;
		}	
			
		private class RPCBehavior : MonoBehaviour
		{
			public ItemAction itemAction;
			
			public void RPC_TutorialReq()
			{
				StartCoroutine("process");
			}
			
			private System.Collections.IEnumerator process()
			{
				#region set
				RPCContext rpc = new RPCContext();
				// Waits for the network coroutine to finish. rpc then carries the error code and
				// the raw answer.
				yield return (StartCoroutine(Network.Instance.RPC_TutorialReq(rpc, itemAction.tutorialSeq, itemAction.tutorialTriggerNum, itemAction.box)));
				
				switch (rpc._errorCode)
				{
				case RPCContext.RPCError.OK:
					itemAction.onHandle(Network.Instance.Deserialize<TutorialAns>(rpc._ans));
					break;
					
				// Network failures reuse the same retry popup as INVALID_REQUEST.
				case RPCContext.RPCError.SOCKET_ERROR:
				case RPCContext.RPCError.TIMEOUT:
					itemAction.showRetryPopUp();
					break;
				}
				#endregion
			}
		}
	}
}
