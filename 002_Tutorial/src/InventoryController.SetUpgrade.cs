/*
 * Runs the item set-upgrade and unique-option-change flows of the inventory screen, and holds the
 * small serializable view helpers those screens bind to. Each flow is a coroutine that sets
 * _inTransaction and shows a spinner, waits for an RPC with AutoReconnect off, then clears both
 * before checking transport, user and answer errors in turn. On success it replaces the local
 * item's options, sets gem or ticket counts from the answer, and recalculates stats when the item
 * is equipped. The unique-option change has two steps: processChangeUniqueOptionInfo fetches
 * prices and candidates and shows a dialog whose buttons start processChangeUniqueOption.
 * cur_option_change_type is rolled back to prev_option_change_type when an answer fails, and prev
 * catches up to cur when it succeeds.
 */
using UnityEngine;
using System;
using System.Collections;
using System.Collections.Generic;
using obritia.Common;
using obritia.Game;

public partial class InventoryController : BottomMenuController
{
#region "세트 강화 관련"

	/// <summary>
	/// Sends a set-upgrade request for itemInfo, paid with gems when useGem is true and with
	/// tickets otherwise. It plays the change effect, then shows either the evolve comparison or
	/// the unchanged item's detail, and then writes the answer into local game data.
	/// </summary>
	private IEnumerator processSetUpgrade(ItemInfo itemInfo, bool useGem)
	{
		// Cleared right after the RPC returns and before any error branch, so every exit from the
		// error handling below leaves the flag false.
		_inTransaction				= true;

		// 현재 표시중인 옵션 UI를 날리지 않고 trasition할 때까지 화면을 덮어버림.
		TorchSpinner.Instance.ShowSpinner(true);

		RPCContext rpc				= new RPCContext();
		rpc.AutoReconnect			= false;

		// Yields until the network coroutine has filled rpc with its transport code, user code,
		// raw answer and reconnect flag.
		yield return StartCoroutine(Network.Instance.RPC_SetUpgradeReq(rpc, itemInfo.iid, useGem));

		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction				= false;

		// Only these three transport codes are matched; any other value falls through to
		// deserialization just as OK does.
		switch (rpc._errorCode) {
		case RPCContext.RPCError.OK:
			// The transport succeeded but the server returned a user error, so a common error is
			// shown while the player stays in this scene. Socket and timeout errors instead pass
			// moveToCharScene as the dialog callback.
			if (rpc._userErrorCode != (UInt32)ErrorCode.ERR_OK) {
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
				yield break;
			}
			break;

		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
			yield break;

		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError(ErrorCode.ERR_MESSAGE_TIMEOUT, SceneManager.Instance.moveToCharScene);
			yield break;
		}
				 
		// An error at the answer level also rolls back the option tab type. This keeps
		// cur_option_change_type matching the last type that succeeded.
		var ans						= Network.Instance.Deserialize<SetUpgradeAns>(rpc._ans);
		if (ans.errorCode != (UInt32)ErrorCode.ERR_OK) {

			ErrorDialog.ShowCommonError(ans.errorCode);

			cur_option_change_type	= prev_option_change_type;
			yield break;
		}


		// Commits the tab type only after the server has accepted the upgrade.
		prev_option_change_type		= cur_option_change_type;

		// The effect enumerator is pumped by hand instead of through StartCoroutine. Each value it
		// yields is passed up, so nested waits still work, and the steps below run only after the
		// effect finishes.
		var waiter 					= showItemChangeEffect("set_upgrade_process", itemInfo);
		while( waiter.MoveNext() )
			yield return waiter.Current;

		_optionDialogContent.Hide();


		// On success, each set item info returned is stored first, so the evolve dialog can
		// compare the new item (ans.itemInfo) with the old local copy (itemInfo).
		if( ans.success )
		{
			foreach( SetItemInfo new_set_item_info in ans.setItemInfos )
			{
				PridaRix.JDGameData.SetSetItemInfo( new_set_item_info );
			}

			ItemDetailDialogController.ShowDetailForEvolve(ans.itemInfo, itemInfo, null);
		}
		else
		{
			// On failure the unchanged item is shown, and closing it rebuilds the option view and
			// then shows any pending sales.
			ItemDetailDialogController.ShowDetailForCharDetail(itemInfo, new DialogController.ResultDelegate( (ctrl, result) => {
				onButtonOptionImpl(true);
				InGameSalesManager.Instance.ShowPendingSales();
				return false;
			}));
		}

		// Hides the content of every row in the option result list.
		for( int row_index = 0; row_index < _optionResultToList.Count; ++row_index )
		{
			ItemDetailListItemContainer row = _optionResultToList.GetItem(row_index) as ItemDetailListItemContainer;
			row.ContentRoot.SetActive(false);
		}

		// After a reconnect the local inventory is reloaded and the item is fetched again by iid,
		// so the writes below go to the fresh object. If the item no longer exists, the answer is
		// not applied.
		if (rpc._reconnected)
		{
			reloadInven(true);

			itemInfo				= PridaRix.JDGameData.GetSelCharItem(itemInfo.iid);
			if ( itemInfo == null )
				yield break;
		}

		// Clears and refills the list instead of assigning a new one, so the List object held by
		// itemInfo stays the same instance.
		itemInfo.options.Clear();
		itemInfo.options.AddRange(ans.itemInfo.options);

		if (_selectedInvenPanel != null)
			_selectedInvenPanel.Refresh();

		// The balance that was spent is set from the server's remaining value rather than being
		// subtracted locally: gems when paying with gems, otherwise the count of item type
		// 4400101u.
		if (useGem) {
			PridaRix.JDGameData.Gem = ans.restGem;
			TopMenuController.UpdateStat();
		}
		else {
			PridaRix.JDGameData.SetItemCount(4400101u, ans.restTicket);
		}

		// 착용중인 아이템이라면 강화 이후의 스탯을 다시 계산한다.
		if (itemInfo.status == ItemStatus.Equipped) {
			PridaRix.JDGameData.RecalculateAllStats();
			updateInvenStat();
		}

		// Runs on both paths, so on the gem path the top bar is updated twice.
		TopMenuController.UpdateStat();

		TorchItemDef.ItemData data	= PridaRix.JDItemTable.GetItemData(itemInfo.itemType);

		if (ans.success) {
			int evolvedGs			= (int)(ans.itemInfo.itemLevel - itemInfo.itemLevel);
			
			// Only a successful upgrade replaces the whole stored item. A failed one changes only
			// its options and the balance above.
			PridaRix.JDGameData.UpdateSelCharItem(ans.itemInfo);

 			NoticeManager.Instance.QueueMessage(TorchStringTable.Instance.GetString("set_upgrade_success", true));
		}
		else {
 			NoticeManager.Instance.QueueMessage(TorchStringTable.Instance.GetString("set_upgrade_fail", true));
		}

		// Refreshes the selection by iid, not by object reference, since itemInfo may have been
		// replaced after a reconnect.
		refreshSelected(itemInfo.iid);
	}

	/// <summary>
	/// Binds the set_from_item and set_to_item panels to the children ItemFrom and ItemTo under
	/// root/set_upgrade_root. Both blocks look up the same child names. It must run before either
	/// panel's Show or Clear, because those methods use the fields set here.
	/// </summary>
	void SetUpgradeUIInit(GameObject root)
	{		
		// From Item
		{
			GameObject fromItem			= UnityExpand.FindChildWithHided( UnityExpand.FindChildWithHided(root.transform, "set_upgrade_root"), "ItemFrom").gameObject;

			// The grade background is taken from the ItemFrom object itself, not from a child.
			set_from_item.GradeBackground 	= UnityExpand.GetComponentInCache<MultiSimpleSprite>(fromItem, true);
			set_from_item.IconPlaceholder 	= UnityExpand.FindChildWithHided(fromItem.transform, "IconPlaceholder");
			set_from_item.ItemName 			= UnityExpand.GetComponentInCache<SpriteText>( UnityExpand.FindChildWithHided(fromItem.transform, "NameValue"), true );
			set_from_item.GSValue 			= UnityExpand.GetComponentInCache<SpriteText>( UnityExpand.FindChildWithHided(fromItem.transform, "GSValue"), true );
			set_from_item.EnchantValue 		= UnityExpand.GetComponentInCache<SpriteText>( UnityExpand.FindChildWithHided(fromItem.transform, "EnchantValue"), true );
			set_from_item.EnchantIcon       = UnityExpand.GetComponentInCache<AutoSimpleSprite>(UnityExpand.FindChildWithHided(fromItem.transform, "EnchantIcon"), true);

			// Three stone slots, filled in order by ItemInfoPanel.ApplyOption.
			set_from_item.Slots				= new AutoSimpleSprite[3];
			set_from_item.Slots[0]			= UnityExpand.GetComponentInCache<AutoSimpleSprite>(UnityExpand.FindChildWithHided(fromItem.transform, "StoneSlot1"), true);
			set_from_item.Slots[1]			= UnityExpand.GetComponentInCache<AutoSimpleSprite>(UnityExpand.FindChildWithHided(fromItem.transform, "StoneSlot2"), true);
			set_from_item.Slots[2]			= UnityExpand.GetComponentInCache<AutoSimpleSprite>(UnityExpand.FindChildWithHided(fromItem.transform, "StoneSlot3"), true);
		}

		// To Item
		{
			GameObject toItem				= UnityExpand.FindChildWithHided( UnityExpand.FindChildWithHided(root.transform, "set_upgrade_root"), "ItemTo").gameObject;
			
			set_to_item.GradeBackground 	= UnityExpand.GetComponentInCache<MultiSimpleSprite>(toItem, true);
			set_to_item.IconPlaceholder 	= UnityExpand.FindChildWithHided(toItem.transform, "IconPlaceholder");
			set_to_item.ItemName 			= UnityExpand.GetComponentInCache<SpriteText>( UnityExpand.FindChildWithHided(toItem.transform, "NameValue"), true );
			set_to_item.GSValue 			= UnityExpand.GetComponentInCache<SpriteText>( UnityExpand.FindChildWithHided(toItem.transform, "GSValue"), true );
			set_to_item.EnchantValue 		= UnityExpand.GetComponentInCache<SpriteText>( UnityExpand.FindChildWithHided(toItem.transform, "EnchantValue"), true );
			set_to_item.EnchantIcon         = UnityExpand.GetComponentInCache<AutoSimpleSprite>(UnityExpand.FindChildWithHided(toItem.transform, "EnchantIcon"), true);
			
			set_to_item.Slots				= new AutoSimpleSprite[3];
			set_to_item.Slots[0]			= UnityExpand.GetComponentInCache<AutoSimpleSprite>(UnityExpand.FindChildWithHided(toItem.transform, "StoneSlot1"), true);
			set_to_item.Slots[1]			= UnityExpand.GetComponentInCache<AutoSimpleSprite>(UnityExpand.FindChildWithHided(toItem.transform, "StoneSlot2"), true);
			set_to_item.Slots[2]			= UnityExpand.GetComponentInCache<AutoSimpleSprite>(UnityExpand.FindChildWithHided(toItem.transform, "StoneSlot3"), true);
		}
	}

	/// <summary>
	/// Grade-tinted icon: Show sets the background tile to the item grade and places the inventory
	/// icon under IconPlaceholder, and Clear puts back the NORMAL grade tile and removes the icon.
	/// </summary>
	[Serializable]
	public class ItemIcon
	{
		public AutoSimpleSprite				GradeBackground;
		public Transform					IconPlaceholder;		
		
		public virtual void Show(TorchItemDef.ItemData data)
		{
			GradeBackground.TileIndex		= (int)data.grade;
			CreateAndPlaceInvenIcon(IconPlaceholder, data);
		}
		
		public virtual void Clear()
		{
			GradeBackground.TileIndex		= (int)(TorchItemDef.ItemData.Grade.NORMAL);
			ClearPrevIcon(IconPlaceholder);
		}
	}

	/// <summary>
	/// Item icon that also remembers which ItemInfo it shows and has a repair badge.
	/// </summary>
	[Serializable]
	public class SlotInfo : ItemIcon
	{
		public MultiSimpleSprite			RepairIcon;
		public ItemInfo						Info;

		public enum RepairType
		{
			TYPE_NONE	= 0,
			TYPE_YELLOW	= 1,
			TYPE_RED	= 2
		}

		/// <summary>
		/// An overload, not an override: it records info and then reuses the base icon drawing.
		/// </summary>
		public void Show(ItemInfo info, TorchItemDef.ItemData data)
		{
			Info							= info;

			base.Show(data);
		}

		/// <summary>
		/// Also drops the item reference and hides the repair badge, so a cleared slot never shows
		/// an old badge.
		/// </summary>
		public override void Clear()
		{
			base.Clear();

			Info							= null;

			RepairIcon.gameObject.SetActive(false);
		}

		/// <summary>
		/// YELLOW shows badge tile 0 and RED shows tile 1. TYPE_NONE, or any other value, hides the
		/// badge.
		/// </summary>
		public void SetRepair(RepairType type)
		{
			switch( type )
			{
			case RepairType.TYPE_YELLOW:
				RepairIcon.gameObject.SetActive(true);
				RepairIcon.TileIndex		= 0;
				break;
			case RepairType.TYPE_RED:
				RepairIcon.gameObject.SetActive(true);
				RepairIcon.TileIndex		= 1;
				break;
			default:
				RepairIcon.gameObject.SetActive(false);
				break;
			}
		}
	}

	/// <summary>
	/// Three-piece button (left cap, stretchable center, right cap) whose center is resized by
	/// Apply to fill a width.
	/// </summary>
	[Serializable]
	public class ResizableButton
	{
		public SpriteRoot					ButtonLeft;
		public SpriteRoot					ButtonCenter;
		public SpriteRoot					ButtonRight;
		
		public TileButtonHandler			Button;

		/// <summary>
		/// Stretches the centers of the bottom row so the whole row fills viewableWidth, and lays
		/// the buttons out right to left. The top row is then resized with the same ratio. For
		/// example, two bottom buttons with 10+10 caps and centers of 40 and 60, with viewableWidth
		/// 200, give fixed 40, resizable 100 and interval 160. The centers become 64 and 96, and
		/// 64+96+40 = 200. When the caps alone are wider than viewableWidth, nothing is changed.
		/// </summary>
		public static void Apply(ResizableButton[] bottomButtons, ResizableButton[] topButtons, Transform rightmost, float viewableWidth)
		{
			float				bottomFixedWidth			= 0;
			float				bottomResizableWidth		= 0;
			
			// 버튼의 실제 크기는 JDBnS-1647의 요구사항에 따라 base와 허용되는 오리진의 차이만큼 축소되었다.
			// 정확한 원래의 기본 버튼 너비를 계산한다.
			foreach( ResizableButton button in bottomButtons ) {
				bottomFixedWidth						+= button.ButtonLeft.width + button.ButtonRight.width;
				bottomResizableWidth					+= button.ButtonCenter.width;
			}

			if( bottomFixedWidth > viewableWidth ) {
				return;
			}

			// Width left for all bottom centers once the caps are taken away. The centers share it
			// in proportion to their current widths.
			float					interval					= viewableWidth - bottomFixedWidth;

			// Running right boundary for the bottom row. Each button takes its full width away
			// from it, so the next button sits to its left.
			float					rightEdge					= viewableWidth;

			foreach( ResizableButton button in bottomButtons )
			{
				float					scaledWidth					= button.ButtonCenter.width * interval / bottomResizableWidth;

				// 왼쪽 버튼은 항상 중앙 버튼의 왼쪽 꼭지점을 기준으로 위치하므로 중앙 버튼의 크기가 달라짐에 따라
				// 좌우 위치를 조절해준다.
				Vector3					baseLocalPos				= button.ButtonLeft.transform.localPosition;
				button.ButtonLeft.transform.localPosition			= new Vector3(-scaledWidth / 2, baseLocalPos.y, baseLocalPos.z);

				// 먼저 중앙 버튼의 크기가 변경되어야 한다.
				button.ButtonCenter.width				= scaledWidth;
				// Sets both the width field and the sprite size, so later reads of width return
				// the new value.
				button.ButtonCenter.SetSize(scaledWidth, button.ButtonCenter.height);

				// 오른쪽 버튼은 항상 중앙 버튼의 오른쪽 꼭지점을 기준으로 위치하므로 중앙 버튼의 크기가 달라짐에 따라
				// 좌우 위치를 조절해준다.
				baseLocalPos							= button.ButtonRight.transform.localPosition;
				button.ButtonRight.transform.localPosition			= new Vector3(scaledWidth / 2, baseLocalPos.y, baseLocalPos.z);

				baseLocalPos							= button.ButtonCenter.transform.localPosition;
				button.ButtonCenter.transform.localPosition			= new Vector3( UIUtility.GetRelativeLocalPosition(rightmost, button.ButtonCenter.transform).x - rightEdge + button.ButtonLeft.width + scaledWidth / 2, baseLocalPos.y, baseLocalPos.z);
				// The collider is rebuilt after the resize so the touch area matches the new
				// width.
				button.Button.UpdateCollider();

				rightEdge							-= scaledWidth + button.ButtonLeft.width + button.ButtonRight.width;
			}

			// The top row starts from 0 and scales with the bottom row's
			// interval/bottomResizableWidth ratio, not with its own total. With the ratio 1.6 from
			// the example above, a top center of 50 becomes 80.
			rightEdge						= 0f;
			foreach( ResizableButton button in topButtons )
			{
				float					scaledWidth					= button.ButtonCenter.width * interval / bottomResizableWidth;

				// 오른쪽 버튼은 항상 중앙 버튼의 오른쪽 꼭지점을 기준으로 위치하므로 중앙 버튼의 크기가 달라짐에 따라
				// 좌우 위치를 조절해준다.
				Vector3					baseLocalPos				= button.ButtonRight.transform.localPosition;
				button.ButtonRight.transform.localPosition			= new Vector3(scaledWidth / 2, baseLocalPos.y, baseLocalPos.z);
	
				// 왼쪽 버튼은 항상 중앙 버튼의 왼쪽 꼭지점을 기준으로 위치하므로 중앙 버튼의 크기가 달라짐에 따라
				// 좌우 위치를 조절해준다.
				baseLocalPos							= button.ButtonLeft.transform.localPosition;
				button.ButtonLeft.transform.localPosition			= new Vector3(-scaledWidth / 2, baseLocalPos.y, baseLocalPos.z);

				// 먼저 중앙 버튼의 크기가 변경되어야 한다.
				button.ButtonCenter.width				= scaledWidth;
				button.ButtonCenter.SetSize(scaledWidth, button.ButtonCenter.height);

				baseLocalPos							= button.ButtonCenter.transform.localPosition;
				// Places the center so that its right cap ends at rightEdge. The first top button
				// ends at 0, and each next one ends where the previous one's left cap began.
				button.ButtonCenter.transform.localPosition			= new Vector3(rightEdge - button.ButtonRight.width - scaledWidth / 2, baseLocalPos.y, baseLocalPos.z);

				button.Button.UpdateCollider();

				rightEdge							-= scaledWidth + button.ButtonLeft.width + button.ButtonRight.width;
			}
		}
	}

	/// <summary>
	/// Item summary panel (grade, icon, name, item level, enchant marker and up to Slots.Length
	/// jewel indicators), bound by SetUpgradeUIInit.
	/// </summary>
	[Serializable]
	public class ItemInfoPanel
	{
		public MultiSimpleSprite			GradeBackground;
		public Transform					IconPlaceholder;
		public SpriteText					ItemName;
		public SpriteText					GSValue;
		public SpriteText					EnchantValue;
        public AutoSimpleSprite             EnchantIcon;
		public AutoSimpleSprite[]			Slots;

		public void Clear()
		{
			GradeBackground.TileIndex		= (int)(TorchItemDef.ItemData.Grade.NORMAL);
			ClearPrevIcon(IconPlaceholder);
		}

		public void Show(TorchItemDef.ItemData data, ItemInfo info)
		{
			GradeBackground.TileIndex		= (int)data.grade;
			CreateAndPlaceInvenIcon(IconPlaceholder, data);

			ItemName.Text					= TorchColorTag.PrefixedColoredItemName(data, info, true);
			GSValue.Text					= info.itemLevel.ToString();
            //강화 표시
            EnchantIcon.TileIndex			= info.evolveItem ? 1 : 0;
			if (info.enchantLevel > 0) {
				EnchantIcon.gameObject.SetActive(true);
				EnchantValue.Text           = string.Format("+{0}", info.enchantLevel);
				EnchantValue.gameObject.SetActive(true);
			} else {
				EnchantIcon.gameObject.SetActive(info.evolveItem);
				EnchantValue.gameObject.SetActive(false);
			}
			ApplyOption(info.options);
		}

		/// <summary>
		/// Maps options to slot tiles in order. A JEWEL_SOCKET option uses tile 0, and an option
		/// holding a jewel uses the tile of the jewel's category. A category that maps to 0 is
		/// skipped, so tile 0 stays for socket entries. Options with neither take no slot. Slots
		/// left unused are hidden.
		/// </summary>
		public void ApplyOption(List<obritia.Common.ItemOption> options)
		{
			int slotIndex					= 0;
			foreach( obritia.Common.ItemOption option in options )
			{
				int					uiIndex				= -1;
				if( option.index == (UInt32)TorchItemDef.ItemData.OptionName.JEWEL_SOCKET )
				{
					uiIndex							= 0;
				}
				else if( option.jewelItemType != 0 )
				{
					TorchItemDef.ItemData	jewelItemData	= PridaRix.JDItemTable.GetItemData(option.jewelItemType);
					
					uiIndex							= (int)UIConst.Menu.GetJewelCategoryToIcon(jewelItemData.category);
					if( uiIndex == 0 )
						uiIndex						= -1;
				}

				if( uiIndex >= 0 )
				{
					AutoSimpleSprite		slot		= Slots[slotIndex++];
					slot.TileIndex						= uiIndex;
					slot.gameObject.SetActive(true);
				}
			}

			// Continues from the first slot that was not filled and hides the rest, so a panel
			// reused for an item with fewer jewels shows no old indicators.
			for( ; slotIndex < Slots.Length; ++slotIndex ) {
				Slots[slotIndex].gameObject.SetActive(false);
			}
		}
	}

	[Serializable]
	public class PerClassInfo
	{
		public float ClassScale;
	}

	/// <summary>
	/// Sort entry pairing an item with its table data and an optional list panel. The display value
	/// is cached in Reset, so sorting does not recompute it.
	/// </summary>
	class InvenItemForSort
	{
		public ItemInfo							itemInfo;
		public TorchItemDef.ItemData			itemData;
		public InvenItemListItemContainer.InvenItemInfo
												panel;
		
		public InvenItemForSort(ItemInfo info, TorchItemDef.ItemData data) 
		{ 
			panel							= null;
			
			Reset(info, data);
		}

		private float						_displayValue;

		public float DisplayValue
		{
			get { return _displayValue; }
		}

		public void Reset(ItemInfo info, TorchItemDef.ItemData data)
		{
			itemInfo				= info;
			itemData				= data;
			
			// Falls back to 0 when either the item or its table data is null.
			_displayValue			= itemData != null && itemInfo != null ? itemData.GetDisplayValue(itemInfo) : 0;
		}
	}

	/// <summary>
	/// Material slot for a required item type. Assigned and ItemData say whether Show found the
	/// type in the item table.
	/// </summary>
	[Serializable]
	public class MaterialInfo
	{
		public TileButtonHandler				MaterialButton;
		public GameObject						SelectOverlay;
		public Transform						IconPlaceholder;
		public SpriteText						CountValue;
		public SpriteText						CurrCount;

		private bool							_assigned;
		public TorchItemDef.ItemData			_itemData;
		
		public bool Assigned
		{
			get { return _assigned; }
		}

		public TorchItemDef.ItemData ItemData
		{
			get { return _itemData; }
		}

		/// <summary>
		/// A type missing from the item table clears the slot instead of leaving the previous
		/// material.
		/// </summary>
		public void Show(UInt32 type)
		{
			TorchItemDef.ItemData	itemData			= PridaRix.JDItemTable.GetItemData(type);
			if( itemData != null )
			{				
				_assigned							= true;
				_itemData							= itemData;
				CreateAndPlaceInvenIcon(IconPlaceholder, itemData);

				CurrCount.gameObject.SetActive(true);
				CurrCount.Text						= PridaRix.JDGameData.GetItemCount(type).ToString();
				
				SelectOverlay.SetActive(false);				
			}
			else
			{
				Clear();
			}
		}
		
		/// <summary>
		/// A shortfall shows owned/needed in insufficientColor. Otherwise the owned count is capped
		/// at needed: 7 owned for 5 needed shows "5/5".
		/// </summary>
		public void SetCount(int currCount, int needed, Color sufficientColor, Color insufficientColor)
		{
			if( currCount < needed ) {
				CountValue.Color						= insufficientColor;
				CountValue.Text							= String.Format("{0}/{1}", currCount, needed);
			} else {
				CountValue.Color						= sufficientColor;
				CountValue.Text							= String.Format("{0}/{1}", needed, needed);
			}
		}

		/// <summary>
		/// Resets to the unassigned state, with "--/--" as the count and the current count hidden.
		/// </summary>
		public void Clear()
		{
			_assigned							= false;
			_itemData							= null;
			ClearPrevIcon(IconPlaceholder);

			CountValue.Text							= "--/--";
			CurrCount.gameObject.SetActive(false);
			SelectOverlay.SetActive(false);
		}
	}

	/// <summary>
	/// Before-and-after line: a title on both sides, left and right values, and an arrow whose tile
	/// and the right value's color mark an improvement.
	/// </summary>
	[Serializable]
	public class EvolveDescription
	{	
		public GameObject						DescRoot;
		public SpriteText						LeftTitle;
		public SpriteText						LeftValue;
		public AutoSimpleSprite					Arrow;
		public SpriteText						RightValue;
		public SpriteText						RightTitle;
		
		/// <summary>
		/// Turns the root and all five controls back on, undoing a previous HideControl or Hide,
		/// before writing the values.
		/// </summary>
		public void Show(string title, object leftValue, object rightValue, bool better, Color sameColor, Color betterColor)
		{
			if( DescRoot != null )
			{
				DescRoot.SetActive(true);
			}

			ShowControl();

			LeftTitle.Text							= title;
			RightTitle.Text							= title;

			LeftValue.Text							= leftValue.ToString();
			RightValue.Color						= better ? betterColor : sameColor;
			RightValue.Text							= rightValue.ToString();

			Arrow.TileIndex							= better ? 1 : 0;
		}
		
		/// <summary>
		/// Toggles only the root and leaves the children's own active states as they are.
		/// </summary>
		public void Hide()
		{
			if( DescRoot != null )
			{
				DescRoot.SetActive(false);
			}
		}
		
		public void HideControl()
		{
			LeftTitle.gameObject.SetActive(false);
			LeftValue.gameObject.SetActive(false);
			Arrow.gameObject.SetActive(false);
			RightValue.gameObject.SetActive(false);
			RightTitle.gameObject.SetActive(false);
		}
		
		public void ShowControl()
		{
			LeftTitle.gameObject.SetActive(true);
			LeftValue.gameObject.SetActive(true);
			Arrow.gameObject.SetActive(true);
			RightValue.gameObject.SetActive(true);
			RightTitle.gameObject.SetActive(true);
		}
	}

	// 유니크 옵션 개편
	void ancient_option_tab_click()
	{
		// Does nothing when the unique tab is already selected. Otherwise it switches the type and
		// rebuilds the option view. prev_option_change_type is left as it was, so a failing info
		// request can roll back to the earlier tab.
		if (cur_option_change_type == OPTION_CHANGE_TYPE.unique_option) return;

		cur_option_change_type = OPTION_CHANGE_TYPE.unique_option;
		
		onButtonOptionImpl (true);
	}

	/// <summary>
	/// Shown instead of switching tabs when the unique option tab is disabled.
	/// </summary>
	void ancient_option_tab_click_disable()
	{
		DialogBackground.ShowOKDialog("notice", "unique_option_change_fail_message");
	}

	/// <summary>
	/// Shows both option titles, hides the tip, and sets the left and right titles from the string
	/// table.
	/// </summary>
	void UniqueOptionUIReset()
	{
		left_option_title.gameObject.SetActive (true);
		_optionToTitle.gameObject.SetActive (true);
		tip_text.gameObject.SetActive(false);
		
		left_option_title.Text = TorchStringTable.Instance.GetString("option_change_grade_legend", true);
		_optionToTitle.Text = TorchStringTable.Instance.GetString("option_change_grade_ancient");
	}


	/// <summary>
	/// Fetches the change info for the item's unique options (prices and candidate options) and
	/// shows them in the option dialog with close, ticket and gem buttons. Unlike the set upgrade,
	/// it checks for a reconnect before the answer's error code.
	/// </summary>
	private IEnumerator processChangeUniqueOptionInfo(ItemInfo itemInfo)
	{
		_inTransaction				= true;

		// 현재 표시중인 옵션 UI를 날리지 않고 trasition할 때까지 화면을 덮어버림.
		TorchSpinner.Instance.ShowSpinner(true);

		RPCContext rpc				= new RPCContext();
		rpc.AutoReconnect			= false;
		
		yield return StartCoroutine(Network.Instance.RPC_ChangeItemOptionInfoReq(rpc, itemInfo.iid, true));

		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction				= false;

		switch (rpc._errorCode) {
		case RPCContext.RPCError.OK:
			if (rpc._userErrorCode != (UInt32)ErrorCode.ERR_OK) {
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
				yield break;
			}
			break;

		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
			yield break;

		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError(ErrorCode.ERR_MESSAGE_TIMEOUT, SceneManager.Instance.moveToCharScene);
			yield break;
		}

		var ans						= Network.Instance.Deserialize<ChangeItemOptionInfoAns>(rpc._ans);

		if (rpc._reconnected)
		{
			reloadInven(true);

			itemInfo				= PridaRix.JDGameData.GetSelCharItem(itemInfo.iid);
			if ( itemInfo == null )
				yield break;
		}

		if (ans.errorCode != (UInt32)ErrorCode.ERR_OK) {
			ErrorDialog.ShowCommonError(ans.errorCode);
			
			cur_option_change_type	= prev_option_change_type;
			yield break;
		}

		// The request was accepted, so the unique tab becomes the type to roll back to.
		prev_option_change_type	= cur_option_change_type;

		ResetUI();
		
		// Stops after ResetUI when the item has no table data, so the dialog is not opened.
		TorchItemDef.ItemData itemData	= PridaRix.JDItemTable.GetItemData(itemInfo.itemType);
		if (itemData == null)
			yield break;

		TorchStringTable st				= TorchStringTable.Instance;

		_optionFromItem.Show(itemData, itemInfo);

		// The count this returns chooses the layout. When it is nonzero, the answer's candidate
		// unique options are added to the right list and finished there, and the left list is
		// filled with arguments 2, 0. When it is zero, the right list is neither extended nor
		// finished, and the left list is filled with 0, 1.
		int optionCount = ItemDetailDialogController.DetailPanel.FillOptionList( _optionItemPrefab, _optionToList, itemInfo.options, null, false, 1, 0, true );

		if( optionCount != 0 )
		{
			ItemDetailDialogController.DetailPanel.FillUniqueOptionList( _optionItemPrefab, _optionToList, ans.options, 2 );
			ItemDetailDialogController.DetailPanel.FinishOptionList( _optionToList );
		}

		if( optionCount == 0 )
		{
			ItemDetailDialogController.DetailPanel.FillOptionList( _optionItemPrefab, _optionFromList, itemInfo.options, null, false, 0, 1, true );
			ItemDetailDialogController.DetailPanel.FillUniqueOptionList( _optionItemPrefab, _optionFromList, ans.options, 1 );
			ItemDetailDialogController.DetailPanel.FinishOptionList( _optionFromList );
		}
		else
		{
			ItemDetailDialogController.DetailPanel.FillOptionList( _optionItemPrefab, _optionFromList, itemInfo.options, null, false, 2, 0, true );
			ItemDetailDialogController.DetailPanel.FillUniqueOptionList( _optionItemPrefab, _optionFromList,  ans.options, 1 );
			ItemDetailDialogController.DetailPanel.FinishOptionList( _optionFromList );
		}

		_optionDialogContent.gameObject.SetActive(true);
		// The ticket button (NO) shows owned tickets of type 4500101u against the price, and the
		// gem button (YES) shows the gem price.
		_optionDialogContent.Show(new DialogBackground.ButtonInfo[] {
				new DialogBackground.ButtonInfo(st.GetString("close"), "DIALOG_BACKGROUND_BACK", true, 0f, DialogBackground.InfoIconType.TYPE_NONE, null, DialogBackground.InfoIconType.TYPE_NONE, null),
				new DialogBackground.ButtonInfo(st.GetString("change"), "DIALOG_BACKGROUND_NO", true, 0f ,DialogBackground.InfoIconType.TYPE_UNIQUE_OPTION, String.Format("{0}/{1}", PridaRix.JDGameData.GetItemCount(4500101u), ans.priceTicke), DialogBackground.InfoIconType.TYPE_NONE, null),  //유니크 옵션 변환권을 사용하여 유니크 옵션만 변환
				new DialogBackground.ButtonInfo(st.GetString("change"), "DIALOG_BACKGROUND_YES",  true, 0f ,DialogBackground.InfoIconType.TYPE_GEM, ans.priceGem.ToString(), DialogBackground.InfoIconType.TYPE_NONE, null) //보석을 사용하여 유니크 옵션만 변환
		}, new DialogBackground.DialogCallback( (db) => {
			string result				= db.Result;
			
			// The gem path checks the balance locally and then asks for confirmation. Both of its
			// returns leave the option dialog open, so the player can choose again or the
			// processing can run over it.
			if (result.Equals("DIALOG_BACKGROUND_YES"))
			{
				// 옵션창을 닫지 말고 처리해야 한다.
				if( PridaRix.JDGameData.Gem < ans.priceGem )
				{
					ErrorDialog.ShowNotEnoughGem();
					return;
				}

				confirmYesNo( "sub_tab_unique_option", "option_change_sol_confirm", ans.priceGem, new DialogBackground.DialogCallback( ( tdb ) => {
					string tresult				= tdb.Result;
					
					DialogBackground.DEFAULT_CALLBACK(tdb);			
					
					if (tresult.Equals("DIALOG_BACKGROUND_YES"))
					{
						StartCoroutine( processChangeUniqueOption( itemInfo, true ) );
					}
				}));
				return;
			}
			else if (result.Equals("DIALOG_BACKGROUND_NO"))
			{
				// When tickets are short, the player is offered the shop's event tab and the
				// dialog stays open. With enough tickets, processing starts with no confirmation
				// and the dialog is then hidden below.
				if( PridaRix.JDGameData.GetItemCount(4500101u) < ans.priceTicke )
				{
					confirmYesNo( "unique_option_change", "unique_option_change_more_ticket", 0u, new DialogBackground.DialogCallback( ( tdb ) => {
						string tresult				= tdb.Result;
						
						DialogBackground.DEFAULT_CALLBACK(tdb);			
						
						if (tresult.Equals("DIALOG_BACKGROUND_YES"))
						{								
							ShopController.ShowShop(ShopController.TabType.TYPE_EVENT);
						}
					}));							
					return;
				}
				else
				{
					StartCoroutine( processChangeUniqueOption( itemInfo, false ) );	
				}
			}
			
			// Reached by the close button and by a ticket change that has started. The gem path
			// never gets here.
			_optionDialogContent.Hide();			
			_optionDialogContent.gameObject.SetActive(false);
		}), true);
	}

	/// <summary>
	/// Commits the unique-option change paid with gems or tickets, plays the effect, shows an
	/// old-versus-new result dialog, and writes the new options and balance locally. A failed
	/// answer here does not roll back the option tab type.
	/// </summary>
	private IEnumerator processChangeUniqueOption(ItemInfo itemInfo, bool useGem)
	{
		_inTransaction				= true;
		// 현재 표시중인 옵션 UI를 날리지 않고 trasition할 때까지 화면을 덮어버림.
		TorchSpinner.Instance.ShowSpinner(true);

		RPCContext rpc				= new RPCContext();
		rpc.AutoReconnect			= false;

		yield return StartCoroutine(Network.Instance.RPC_ChangeItemOptionReq(rpc, itemInfo.iid, useGem, true));

		TorchSpinner.Instance.ShowSpinner(false);
		_inTransaction				= false;

		switch (rpc._errorCode) {
		case RPCContext.RPCError.OK:
			if (rpc._userErrorCode != (UInt32)ErrorCode.ERR_OK) {
				ErrorDialog.ShowCommonError((ErrorCode)rpc._userErrorCode);
				yield break;
			}
			break;
			
		case RPCContext.RPCError.SOCKET_ERROR:
			ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
			yield break;
			
		case RPCContext.RPCError.TIMEOUT:
			ErrorDialog.ShowCommonError(ErrorCode.ERR_MESSAGE_TIMEOUT, SceneManager.Instance.moveToCharScene);
			yield break;
		}

		var ans						= Network.Instance.Deserialize<ChangeItemOptionAns>(rpc._ans);

		if (ans.errorCode != (UInt32)ErrorCode.ERR_OK) {
			ErrorDialog.ShowCommonError(ans.errorCode);
			yield break;
		}
		var waiter 					= showItemChangeEffect("sub_tab_unique_option", itemInfo);
		while( waiter.MoveNext() )
			yield return waiter.Current;

		// Both result lists are filled before itemInfo's options are replaced below. That order is
		// why the left list shows the old options and the right list can compare against them.
		ItemDetailDialogController.DetailPanel.FillOptionList( _optionItemPrefab, _optionResultFromList, itemInfo.options, null, false, 0, 0, true );

		ItemDetailDialogController.DetailPanel.FinishOptionList( _optionResultFromList );

		ItemDetailDialogController.DetailPanel.FillOptionList( _optionItemPrefab, _optionResultToList, ans.itemInfo.options, itemInfo.options, false, 0, 0, true );

		ItemDetailDialogController.DetailPanel.FinishOptionList( _optionResultToList );
		// Rows start hidden, and the per-row batch animations run at the end of this coroutine.
		for( int row_index = 0; row_index < _optionResultToList.Count; ++row_index )
		{
			ItemDetailListItemContainer row = _optionResultToList.GetItem(row_index) as ItemDetailListItemContainer;
			row.ContentRoot.SetActive(false);
		}

		if (rpc._reconnected)
		{
			reloadInven(true);

			itemInfo				= PridaRix.JDGameData.GetSelCharItem(itemInfo.iid);
			if ( itemInfo == null )
				yield break;
		}

		itemInfo.options.Clear();
		itemInfo.options.AddRange(ans.itemInfo.options);

		if (_selectedInvenPanel != null)
			_selectedInvenPanel.Refresh();

		// Uses the server's ans.useGem, not the useGem argument, to choose which balance to
		// overwrite.
		if (ans.useGem) {
			PridaRix.JDGameData.Gem			= ans.restGem;
			TopMenuController.UpdateStat();
		} else {
			PridaRix.JDGameData.SetItemCount(4500101u, ans.restTicket);
		}

		// 착용중인 아이템이라면 강화 이후의 스탯을 다시 계산한다.
		if (itemInfo.status == ItemStatus.Equipped) {
			PridaRix.JDGameData.RecalculateAllStats();
			updateInvenStat();
		}

		// Closing the result stops its batch animation if one is present and rebuilds the option
		// view.
		_optionResultContent.Show(new DialogBackground.DialogCallback( (db) => {
			BatchAnimationController resultAnim = db.GetComponent<BatchAnimationController>();
			if (resultAnim != null)
			{
				resultAnim.BatchStop();
			}

			_optionResultContent.Hide();
			onButtonOptionImpl(true);
		}), true);

		// Both list cameras are updated after the dialog is shown.
		_optionResultFromList.UpdateCamera();
		_optionResultToList.UpdateCamera();

		// The dialog's animation plays to the end first, then each row's animation in list order,
		// one after another.
		BatchAnimationController anim = _optionResultContent.DB.GetComponent<BatchAnimationController>();
		if (anim != null)
		{
			yield return StartCoroutine( anim.ProcessBatchPlay() );
		}

		for( int list_index = 0; list_index < _optionResultToList.Count; ++list_index )
		{
			BatchAnimationController itemAnim = _optionResultToList.GetItem(list_index).gameObject.GetComponent<BatchAnimationController>();
			if( itemAnim != null )
			{
				yield return StartCoroutine( itemAnim.ProcessBatchPlay() );
			}
		}
	}

#endregion
}
