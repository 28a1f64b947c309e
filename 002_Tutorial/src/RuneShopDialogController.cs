/*
 * Runs the rune shop. show(true) fetches the recipe list with processRuneCraftList, which fills a
 * ProductPanel per craft slot and starts processRefreshTimer to count down to the next list
 * refresh. Buy buttons pass a panel index to buyButtonImpl, which opens a gem confirmation or an
 * item confirmation panel. A confirmed purchase runs processRuneCraft, which updates local game
 * data and marks the panel bought. Paid refreshes go through a confirmation and
 * processRuneCraftList(true). _tempDB and _inTransaction block new actions while a confirmation is
 * open or a craft request is pending.
 */
using UnityEngine;
using System.Collections;
using System;
using PridaRix;
using obritia.Common;
using obritia.Game;

public class RuneShopDialogController : DialogBackgroundHelper {

		private const float LIST_UPDATE_INTERVAL = 5.0f;

		public SpriteText _remainingTime;
		public SpriteText _refreshPrice;
		public SpriteText _powderValue;
		public ProductPanel[] _productPanels;
		public Color[] _priceColors;

		public DialogBackgroundHelper _confirmDialogContent;
		public Transform _confirmDialogIconPlaceholder;
		public AutoSimpleSprite _confirmDialogItemGrade;
		public SpriteText _confirmDialogItemName;
		public GameObject _confirmDialogOptionPrefab;
		public UIScrollList _confirmDialogOptionList;

		/// <summary>
		/// Classic confirmation dialog that is currently open. It is set when created and cleared
		/// in its callback, so buy and refresh presses do nothing in between.
		/// </summary>
		private DialogBackground _tempDB;
		/// <summary>
		/// True from the start of a craft request until its reply arrives, whatever the outcome.
		/// </summary>
		private bool _inTransaction;

		private float _lastListUpdateTime;
		/// <summary>
		/// Time.time at which the listed recipes expire, taken from the last list reply.
		/// </summary>
		private float _nextRefreshTime;
		/// <summary>
		/// openTime from the last list reply, sent back with each craft request.
		/// </summary>
		private uint _craftOpenTime;

		/// <summary>
		/// The timer coroutine is started by name so that it can be stopped by name here.
		/// </summary>
		private void stopRefreshTimer() {
			_remainingTime.Text = "--:--";
			StopCoroutine("processRefreshTimer");
		}

		IEnumerator processRefreshTimer() {
			for (; ; ) {
				// Whole seconds left. For example, 125.7 s left gives 125, shown as 02:05. The
				// cast truncates toward zero, so the loop ends only once a full second has passed
				// beyond the refresh time.
				int restSec = (int)(_nextRefreshTime - Time.time);

				if (restSec < 0) {
					break;
				}

				_remainingTime.Text = string.Format("{0:00}:{1:00}", restSec / 60, restSec % 60);
				yield return new WaitForSeconds(1.0f);
			}

			_remainingTime.Text = "--:--";
			// Reloads the list without gems; on success that reload starts a new timer.
			yield return StartCoroutine(processRuneCraftList(false));
		}

		private void showRefreshConfirmDialog() {
			TorchStringTable stringTable = TorchStringTable.Instance;

			_tempDB = DialogBackground.CreateClassicDialogBackground();
			_tempDB._TitleText.Text = stringTable.GetString("craft_refresh_now");
			_tempDB._ContentText.Text = string.Format(stringTable.GetString("craft_refresh_dialog_content"),
					PriceTable.RuneListRefresh_Gem);
			_tempDB._ButtonInfos = new DialogBackground.ButtonInfo[] {
				new DialogBackground.ButtonInfo(
						stringTable.GetString("cancel"),
						"DIALOG_BACKGROUND_BACK"),
				new DialogBackground.ButtonInfo(
						stringTable.GetString("ok"),
						"DIALOG_BACKGROUND_YES",
						true, 0.0f, DialogBackground.InfoIconType.TYPE_GEM, PriceTable.RuneListRefresh_Gem.ToString())
			};
			// The result is read before DEFAULT_CALLBACK runs, and clearing _tempDB reopens the
			// buttons. On yes, the running countdown is stopped before the paid reload, which
			// starts it again.
			_tempDB._Callback = delegate(DialogBackground db) {
				string dialogResult = db.Result;
				DialogBackground.DEFAULT_CALLBACK(db);

				_tempDB = null;
				if (dialogResult.Equals("DIALOG_BACKGROUND_YES")) {
					stopRefreshTimer();
					StartCoroutine(processRuneCraftList(true));
				}
			};
			_tempDB.Apply();
			_tempDB.Show();
		}

		private void onRefreshButton() {
			if (_tempDB != null || _inTransaction) {
				return;
			}
			// The gem balance is checked locally before asking; the paid reload then takes the
			// remaining balance from the reply.
			if (JDGameData.Gem < PriceTable.RuneListRefresh_Gem) {
				ErrorDialog.ShowNotEnoughGem();
				return;
			}
			showRefreshConfirmDialog();
		}

		private void refreshValues() {
			// Shows the held count of item type 4010000, which is also one of the material types a
			// recipe price can use.
			_powderValue.Text = JDGameData.GetItemCount(4010000).ToString();
		}
		/// <summary>
		/// Both branches hide all panels; only true resets the texts and fetches a fresh list.
		/// </summary>
		private void show(bool v) {
			_confirmDialogContent.Hide();
			if (v) {
				_remainingTime.Text = "--:--";
				UIUtility.SetTextWithIconOnLeft(_refreshPrice, PriceTable.RuneListRefresh_Gem);
				refreshValues();

				foreach (ProductPanel panel in _productPanels) {
					panel.Hide();
				}

				StartCoroutine(processRuneCraftList(false));
			} else {
				foreach (ProductPanel panel in _productPanels) {
					panel.Hide();
				}
			}
		}

		private void buyButtonImpl(int index) {
			if (_tempDB != null || _inTransaction) {
				return;
			}

			// recipeNo 0 marks a slot that is already bought, and Hide clears _recipe, so a press
			// in either case does nothing.
			RuneRecipeInfo recipe = _productPanels[index]._recipe;

			if (recipe != null && recipe.recipeNo > 0) {
				ItemInfo itemInfo = recipe.materials[0];

				// Recipes whose first material is type 900006 are checked against the gem balance
				// and go to the gem dialog; all others open the detail panel.
				if (itemInfo.itemType == 900006u) {
					if (JDGameData.Gem < itemInfo.stackCount) {
						ErrorDialog.ShowNotEnoughGem();
					} else {
						showBuyWithGemConfirmDialog(itemInfo.stackCount, recipe.craftSlotNo);
					}
				} else {
					showBuyConfirmDialog(recipe, itemInfo.stackCount);
				}
			}
		}

		private void showBuyConfirmDialog(RuneRecipeInfo info, uint materialCount) {
			ItemInfo item = info.itemInfo;
			TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(item.itemType);
			TorchStringTable stringTable = TorchStringTable.Instance;

			if (itemData == null) {
				return;
			}

			_confirmDialogItemName.Text = TorchColorTag.PrefixedColoredItemName(itemData, item, false);
			InventoryController.ClearPrevIcon(_confirmDialogIconPlaceholder);
			InventoryController.CreateAndPlaceInvenIcon(_confirmDialogIconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);

			// Rune items list their options and, when they belong to a set, the set options too;
			// item 900005 gets a single description line instead.
			if (itemData.IsRune()) {
				ItemDetailDialogController.DetailPanel.FillOptionList(_confirmDialogOptionPrefab, _confirmDialogOptionList, item.options, null, false);
				SetItemInfo setItemInfo = itemData.setId > 0 ? JDGameData.GetSetItemInfo(itemData.setId) : null;
				if (setItemInfo != null) {
					ItemDetailDialogController.DetailPanel.FillSetOptionList(_confirmDialogOptionPrefab, _confirmDialogOptionList, setItemInfo, false);
				}
				ItemDetailDialogController.DetailPanel.FinishOptionList(_confirmDialogOptionList);
			} else if (itemData.id == 900005u) {
				_confirmDialogOptionList.ClearList(true);
				ItemDetailListItemContainer container = _confirmDialogOptionList.CreateItem(_confirmDialogOptionPrefab, 0) as ItemDetailListItemContainer;
				container.InitAsOptionalOption(stringTable.GetString("desc_Runetogold"));
			}

			_confirmDialogContent.Show(new DialogBackground.ButtonInfo[] {
				new DialogBackground.ButtonInfo(
						stringTable.GetString("close"),
						"DIALOG_BACKGROUND_BACK"),
				new DialogBackground.ButtonInfo(
						stringTable.GetString("buy"),
						"DIALOG_BACKGROUND_YES",
						true, 0.0f, DialogBackground.InfoIconType.TYPE_MATERIAL, materialCount.ToString())
			},
				delegate(DialogBackground db) {
					string dialogResult = db.Result;
					// The balance is checked again at confirmation, by material type: 900006
					// against gems, 900005 against gold, and others against the held item count.
					// On a shortfall the notice shows and the panel stays open.
					if (dialogResult.Equals("DIALOG_BACKGROUND_YES")) {
						ItemInfo materialItem = info.materials[0];

						switch (materialItem.itemType) {
						case 900006:
							if (JDGameData.Gem < materialItem.stackCount) {
								ErrorDialog.ShowNotEnoughGem();
								return;
							}
							break;
						case 900005:
							if (JDGameData.Gold < materialItem.stackCount) {
								ErrorDialog.ShowNotEnoughGold();
								return;
							}
							break;
						default:
							if (materialItem.stackCount > JDGameData.GetItemCount(materialItem.itemType)) {
								TorchItemDef.ItemData materialData = PridaRix.JDItemTable.GetItemData(materialItem.itemType);
								if (materialData != null) {
									DialogBackground.ShowOKDialog("notice", "common_not_enough_item", materialData.displayName);
								}
								return;
							}
							break;
						}

						_confirmDialogContent.Hide();
						StartCoroutine(processRuneCraft(info.craftSlotNo));
					} else {
						_confirmDialogContent.Hide();
					}
				});
		}
		/// <summary>
		/// Uses _tempDB like the refresh dialog, so other actions stay blocked until it closes.
		/// </summary>
		private void showBuyWithGemConfirmDialog(uint stackCount, uint craftSlotNo) {
			TorchStringTable stringTable = TorchStringTable.Instance;

			_tempDB = DialogBackground.CreateClassicDialogBackground();
			_tempDB._TitleText.Text = stringTable.GetString("skill_rune_buy_title");
			_tempDB._ContentText.Text = string.Format(stringTable.GetString("skill_rune_buy_f"), stackCount);
			_tempDB._ButtonInfos = new DialogBackground.ButtonInfo[] {
				new DialogBackground.ButtonInfo(
						stringTable.GetString("cancel"),
						"DIALOG_BACKGROUND_BACK"),
				new DialogBackground.ButtonInfo(
						stringTable.GetString("ok"),
						"DIALOG_BACKGROUND_YES",
						true, 0.0f, DialogBackground.InfoIconType.TYPE_GEM, stackCount.ToString())
			};
			_tempDB._Callback = delegate(DialogBackground db) {
				string dialogResult = db.Result;
				DialogBackground.DEFAULT_CALLBACK(db);

				_tempDB = null;
				if (dialogResult.Equals("DIALOG_BACKGROUND_YES")) {
					StartCoroutine(processRuneCraft(craftSlotNo));
				}
			};
			_tempDB.Apply();
			_tempDB.Show();
		}

		/// <summary>
		/// One handler per panel, each passing its own panel index.
		/// </summary>
		private void onBuyButton0() {
			buyButtonImpl(0);
		}
		private void onBuyButton1() {
			buyButtonImpl(1);
		}
		private void onBuyButton2() {
			buyButtonImpl(2);
		}
		private void onBuyButton3() {
			buyButtonImpl(3);
		}
		private void onBuyButton4() {
			buyButtonImpl(4);
		}
		private void onBuyButton5() {
			buyButtonImpl(5);
		}

		private IEnumerator processRuneCraftList(bool useGem) {
			TorchSpinner.Instance.ShowSpinner(true);

			RPCContext rpc = new RPCContext();

			// The spinner stays up for the whole request. Socket errors and timeouts show an error
			// that moves to the character scene. A server error code only shows a message and
			// leaves the panels and timer unchanged.
			yield return StartCoroutine(Network.Instance.RPC_RuneCraftListReq(rpc, useGem));
			TorchSpinner.Instance.ShowSpinner(false);

			switch (rpc._errorCode) {
			case RPCContext.RPCError.SOCKET_ERROR:
				ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
				yield break;
			case RPCContext.RPCError.TIMEOUT:
				ErrorDialog.ShowCommonError(obritia.Common.ErrorCode.ServerFailure, SceneManager.Instance.moveToCharScene);
				yield break;
			}
			RuneCraftListAns ans = Network.Instance.Deserialize<RuneCraftListAns>(rpc._ans);

			if (ans.errorCode != 0) {
				ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)ans.errorCode);
				yield break;
			}

			foreach (ProductPanel panel in _productPanels) {
				panel.Hide();
			}
			// Craft slots are numbered from 1, so slot 3 fills panel index 2, and recipes whose
			// slot is above the panel count are skipped. Set infos are stored one per recipe
			// iteration, so no more are stored than there are recipes.
			for (int i = 0, j = 0; i < ans.recipes.Count; i++) {
				RuneRecipeInfo recipe = ans.recipes[i];
				if (recipe.craftSlotNo <= _productPanels.Length) {
					_productPanels[recipe.craftSlotNo - 1].Show(recipe, _priceColors);
				}
				if (j < ans.setItemInfos.Count) {
					JDGameData.SetSetItemInfo(ans.setItemInfos[j]);
					j++;
				}
			}

			// A paid refresh returns the gem balance left after the charge.
			if (useGem) {
				JDGameData.Gem = ans.restGem;
				TopMenuController.UpdateStat();
			}

			// restTime counts seconds from now and is turned into a Time.time deadline for the
			// countdown.
			_nextRefreshTime = Time.time + ans.restTime;
			_craftOpenTime = ans.openTime;
			_lastListUpdateTime = Time.time;
			StartCoroutine("processRefreshTimer");
		}

		private IEnumerator processRuneCraft(uint craftSlotNo) {
			// Set before the request so buy and refresh presses are ignored until the reply.
			_inTransaction = true;
			TorchSpinner.Instance.ShowSpinner(true);

			RPCContext rpc = new RPCContext();

			yield return StartCoroutine(Network.Instance.RPC_RuneCraftReq(rpc, craftSlotNo, _craftOpenTime, 0));
			_inTransaction = false;
			TorchSpinner.Instance.ShowSpinner(false);

			switch (rpc._errorCode) {
			case RPCContext.RPCError.SOCKET_ERROR:
				ErrorDialog.ShowConnectionFailed(SceneManager.Instance.moveToCharScene);
				yield break;
			case RPCContext.RPCError.TIMEOUT:
				ErrorDialog.ShowCommonError(obritia.Common.ErrorCode.ServerFailure, SceneManager.Instance.moveToCharScene);
				yield break;
			}
			RuneCraftAns ans = Network.Instance.Deserialize<RuneCraftAns>(rpc._ans);

			if (ans.errorCode != 0) {
				ErrorDialog.ShowCommonError((obritia.Common.ErrorCode)ans.errorCode);
				yield break;
			}
			// Item type 900005 is added to the gold balance. Any other result becomes a character
			// item, with its set info stored and the rune reloaded.
			if (ans.itemInfo.itemType == 900005u) {
				JDGameData.Gold += ans.itemInfo.stackCount;
			} else {
				JDGameData.AddSelCharItem(ans.itemInfo);
				JDGameData.SetSetItemInfo(ans.setItemInfo);

				SkillController.MakeRuneReloaded(ans.itemInfo.iid);
			}
			// Items the server reports as changed replace their local copies before the stats are
			// refreshed.
			foreach (ItemInfo changedItem in ans.changedItems) {
				JDGameData.UpdateSelCharItem(changedItem);
			}

			TopMenuController.UpdateStat();
			SkillController.UpdateStat();
			LabyrinthController.UpdateStat();

			refreshValues();

			// Only the crafted slot is marked bought. Zeroing recipeNo makes Refresh show the
			// bought state and makes buyButtonImpl ignore the slot.
			foreach (ProductPanel pp in _productPanels) {
				RuneRecipeInfo recipe = pp._recipe;
				if (recipe != null && recipe.craftSlotNo == craftSlotNo) {
					recipe.recipeNo = 0u;
					pp.Refresh(_priceColors);
					break;
				}
			}

			ItemReceiveDialogController.ShowItemReceive("mail_received_item_title", ans.itemInfo);
		}

		public static void ShowRuneShop() {
			UIStackManager uim = UIStackManager.Instance;

			if (uim != null) {
				// An object parked by an earlier close is reused; on close, the panels are hidden
				// and the object is parked again under the same tag.
				GameObject shopObj = uim.ObjectByTag("UISTACK_RUNESHOP");
				if (shopObj == null) {
					shopObj = uim.InstantiateWithCachedPrefab("Dialog_RuneShop");
				} else {
					uim.RemoveByObject(shopObj);
				}
				RuneShopDialogController shopCtrl = shopObj.GetComponent<RuneShopDialogController>();
				shopCtrl.Show(delegate(DialogBackground sdb) {
					shopCtrl.show(false);
					shopCtrl.Hide();
					uim.AddFarthest("UISTACK_RUNESHOP", shopObj);
				});
				shopCtrl.show(true);
			}
		}

		[Serializable]
		public class ProductPanel {
			public GameObject PanelRoot;
			public SpriteText ProductName;
			public Transform IconPlaceholder;
			public TileButtonHandler _buyButton;
			public SpriteText _buyPrice;
			public AutoSimpleSprite _valueIcon;
			public GameObject _boughtText;

			internal RuneRecipeInfo _recipe;

			/// <summary>
			/// Keeps the recipe for buy handling and Refresh, replacing any earlier icon.
			/// </summary>
			internal void Show(RuneRecipeInfo info, Color[] priceColors) {
				ItemInfo itemInfo = info.itemInfo;
				TorchItemDef.ItemData itemData = PridaRix.JDItemTable.GetItemData(itemInfo.itemType);

				_recipe = info;
				PanelRoot.SetActive(true);
				ProductName.Text = TorchColorTag.PrefixedColoredItemName(itemData, itemInfo, false);
				InventoryController.ClearPrevIcon(IconPlaceholder);
				InventoryController.CreateAndPlaceInvenIcon(IconPlaceholder, itemData, TorchItemDef.ItemIconType.IconType_Inven);
				Refresh(priceColors);
			}

			internal void Refresh(Color[] priceColors) {
				if (_recipe == null) {
					return;
				}
				// A bought slot disables its button and shows the bought label instead of a price.
				if (_recipe.recipeNo == 0) {
					UIUtility.SetButtonEnabled(_buyButton, false);
					_buyPrice.gameObject.SetActive(false);
					_valueIcon.gameObject.SetActive(false);
					_boughtText.SetActive(true);
					return;
				}
				ItemInfo materialInfo = _recipe.materials[0];
				UIUtility.SetButtonEnabled(_buyButton, true);
				_buyPrice.gameObject.SetActive(true);
				_valueIcon.gameObject.SetActive(true);
				_boughtText.SetActive(false);
				// Each material type picks an icon tile and a price color, so priceColors needs at
				// least three entries. Any other type returns before the price text and alignment
				// are set.
				switch (materialInfo.itemType) {
				case 900006:
					_valueIcon.TileIndex = 0;
					_buyPrice.SetColor(priceColors[0]);
					break;
				case 900005:
					_valueIcon.TileIndex = 2;
					_buyPrice.SetColor(priceColors[1]);
					break;
				case 4010000:
					_valueIcon.TileIndex = 4;
					_buyPrice.SetColor(priceColors[2]);
					break;
				default:
					return;
				}

				_buyPrice.Text = materialInfo.stackCount.ToString();
				UIUtility.AlignComponentsHorizontallyToCenter(
						new Transform[] {_valueIcon.transform, _buyPrice.transform},
						_buyButton.transform);
			}

			/// <summary>
			/// Clearing _recipe makes buy presses and Refresh ignore this panel until Show runs
			/// again.
			/// </summary>
			internal void Hide() {
				_recipe = null;
				PanelRoot.SetActive(false);
				InventoryController.ClearPrevIcon(IconPlaceholder);
			}
		}
	}
