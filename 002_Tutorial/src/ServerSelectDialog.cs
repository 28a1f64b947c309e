/*
 * Picks a game server for death match or boss raid, then starts the matching scene transition. The
 * static entry points count the servers of the requested type. With none, an error is shown; with
 * exactly one, the scene starts at once with no server info; with more, the dialog is built. In
 * that last case the cached prefab is instantiated and placed inside a square dialog background,
 * and Show fills it with one cloned list item per matching server and preselects one. Clicks on
 * items come back through OnSelectServer, and a Yes result in the background reads CurServerInfo
 * to choose the server passed on.
 */
using System.Collections.Generic;
using UnityEngine;

using obritia.Common;

public class ServerSelectDialog : MonoBehaviour
{
	/// <summary>
	/// Values match the int taken by ShowDeathMatch; any other int reaches the switch defaults and
	/// starts nothing.
	/// </summary>
	private enum DeathMatchMode
	{
		MODE_PERSONAL = 1,
		MODE_ONEONONE = 2,
		MODE_GUILD = 3,
	}


	public UIScrollList		_svrList;
	public UIButton			_selector;

	public GameObject		_listItemTemplate;

	/// <summary>
	/// Null until an item has been selected.
	/// </summary>
	public ServerItem		CurServerInfo	{
		get {
			return _curItem != null ? _curItem.ServerInfo : null;
		}
	}
	private ServerSelectListItem	_curItem;

	void	Awake()
	{
		_selector.gameObject.SetActive(false);
		_listItemTemplate.SetActive(false);
	}

	void	Show(bool deathMatch)
	{
		_listItemTemplate.SetActive(false);

		GameServerType type = deathMatch ? GameServerType.DEATH_MATCH : GameServerType.BOSS_RAID;
		List<ServerItem> list = LoginClient.Instance.GetGameServerList();
		// Counts only servers of the requested type, so labels run 1, 2, 3 over the shown items
		// rather than over the full list.
		int index = 1;
		foreach (ServerItem server in list) {
			if (server.gameServerType != type) {
				continue;
			}
			ServerSelectListItem item = _svrList.CreateItem(_listItemTemplate) as ServerSelectListItem;
			item.gameObject.SetActive(true);
			item.Apply(this, server, index);
			// Keeps the item with the lowest status number, the earlier one on ties; e.g. a server
			// at 10% load (e_Few, 1) followed by one at 40% (e_Normal, 0) leaves the second
			// selected.
			if (null == _curItem || (int)item._status < (int)_curItem._status) {
				selectItem(item);
			}
			++index;
		}

		_svrList.RepositionItems();
		_svrList.ScrollToItem(0, 0.0f);
	}

	void	selectItem(ServerSelectListItem item)
	{
		_curItem = item;
		_selector.gameObject.SetActive(true);
		// Parenting the highlight under the item with zero local offset makes it sit on, and move
		// with, that item.
		_selector.transform.parent = item.transform;
		_selector.transform.localPosition = Vector3.zero;
		_selector.transform.localRotation = Quaternion.identity;
	}

	public void	OnSelectServer(ServerSelectListItem item)
	{
		selectItem(item);
	}


	static GameObject _prefab;

	public static void	ShowDeathMatch(int mode)
	{
		showDialog(true, (DeathMatchMode)mode);
	}

	public static void	ShowBossRaid()
	{
		showDialog(false);
	}

	private static void	showDialog(bool deathMatch, DeathMatchMode mode = DeathMatchMode.MODE_PERSONAL)
	{
		GameServerType type = deathMatch ? GameServerType.DEATH_MATCH : GameServerType.BOSS_RAID;
		int count = LoginClient.Instance.GetGameServerCount(type);
		if (count == 0) {
			ErrorDialog.ShowCommonError(ErrorCode.SELECT_SERVER_NOT_EXIST, null, null);
			return ;
		}
		if (count == 1) {
			SceneManager svrMgr = SceneManager.Instance;
			if (deathMatch) {
				switch ((DeathMatchMode)mode) {
				case DeathMatchMode.MODE_PERSONAL:
					svrMgr.StartCoroutine(svrMgr.GoToDeathMatch("DEATHMATCH_TAB_PERSONAL", null));
					break;
				case DeathMatchMode.MODE_ONEONONE:
					svrMgr.StartCoroutine(svrMgr.GoToDeathMatch("DEATHMATCH_TAB_ONEONONE", null));
					break;
				case DeathMatchMode.MODE_GUILD:
					svrMgr.StartCoroutine(svrMgr.GoToDeathMatch("DEATHMATCH_TAB_GUILD", null));
					break;
				default:
					break;
				}
			} else {
				svrMgr.StartCoroutine(svrMgr.GoToBossRaid("UISTACK_BOSSRAID", null));
			}
			return ;
		}

		// Loaded once from Resources and reused by later calls.
		if (_prefab == null) {
			_prefab = Resources.Load("Dialog_ServerSelect") as GameObject;
		}

		GameObject go = Object.Instantiate(_prefab) as GameObject;
		ServerSelectDialog dialog = go.GetComponent<ServerSelectDialog>();

		TorchStringTable table = TorchStringTable.Instance;
		DialogBackground db = DialogBackground.CreateSquareDialogBackground();
		db._TitleText.Text = table.GetString("server_dialog_title") + " - " + table.GetString(deathMatch ? "DeathMatch" : "BossRaid");
		db._ContentText.Text = string.Empty;
		db._ContentRoot = go;
		db._ContentWidth = 500.0f;
		db._ContentHeight = 250.0f;
		db._ButtonInfos = new DialogBackground.ButtonInfo[] {
			new DialogBackground.ButtonInfo(table.GetString("cancel"), "DIALOG_BACKGROUND_BACK", true),
			new DialogBackground.ButtonInfo(table.GetString("select"), "DIALOG_BACKGROUND_YES", true),
		};
		db._Callback = delegate (DialogBackground temp) 
		{
			// Runs the background's default handling before acting on the result, for every
			// button.
			DialogBackground.DEFAULT_CALLBACK(db);
			if (temp.Result == "DIALOG_BACKGROUND_YES") {
				SceneManager svrMgr = SceneManager.Instance;
				if (deathMatch) {
					switch ((DeathMatchMode)mode) {
					case DeathMatchMode.MODE_PERSONAL:
						svrMgr.StartCoroutine(svrMgr.GoToDeathMatch("DEATHMATCH_TAB_PERSONAL", dialog.CurServerInfo));
						break;
					case DeathMatchMode.MODE_ONEONONE:
						svrMgr.StartCoroutine(svrMgr.GoToDeathMatch("DEATHMATCH_TAB_ONEONONE", dialog.CurServerInfo));
						break;
					case DeathMatchMode.MODE_GUILD:
						svrMgr.StartCoroutine(svrMgr.GoToDeathMatch("DEATHMATCH_TAB_GUILD", dialog.CurServerInfo));
						break;
					default:
						break;
					}
				} else {
					svrMgr.StartCoroutine(svrMgr.GoToBossRaid("UISTACK_BOSSRAID", dialog.CurServerInfo));
				}
			}
		};
		go.transform.parent = db.transform;
		go.transform.localPosition = Vector3.zero;
		go.transform.localRotation = Quaternion.identity;

		// Fills the list before the background is applied and shown.
		dialog.Show(deathMatch);
		db.Apply();
		db.Show(false);
	}
}
