/*
 * Keeps in-game sale notices and decides when to show them. Hidden notices are indexed under every
 * product code they contain, the event list is kept in sort order, and one event notice and one
 * level-up notice are held separately. UpdateProductInfo writes a changed product into whichever
 * notice holds it and drops notices whose product is flagged "P" with limitCount 0. ShowSales
 * applies the same exclusion plus a per-sale cooldown stored in CustomPlayerPrefs.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using PridaRix;
using obritia.Shop;

public class InGameSalesManager : MonoBehaviour {

	private static InGameSalesManager _instance = null;
	/// <summary>
	/// Uses the instance set in Awake, or else finds one in the scene, or else creates one.
	/// DontDestroyOnLoad in Awake keeps it across scene loads.
	/// </summary>
	public static InGameSalesManager Instance {
		get {
			if (_instance == null) {
				_instance = FindObjectOfType(typeof(InGameSalesManager)) as InGameSalesManager;
				if (_instance == null) {
					GameObject obj = new GameObject();
					obj.AddComponent<InGameSalesManager>();
					obj.name = "InGameSalesManager";
					_instance = FindObjectOfType(typeof(InGameSalesManager)) as InGameSalesManager;
				}
			}
			return _instance;
		}
	}

    /// <summary>
    /// Clearing the static reference makes the next Instance access build a new manager.
    /// </summary>
    public static void DestroyInstance()
    {
        if (null != _instance) 
        {
            GameObject.Destroy(_instance.gameObject);
            _instance = null;
        }
    }

	void Awake() {
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}
	
	/// <summary>
	/// A notice with several products sits under several keys, so values repeat.
	/// </summary>
	private Dictionary<string, InGameSalesNoti> _hiddenNoti = new Dictionary<string, InGameSalesNoti>();
	/// <summary>
	/// Returns null for an unknown product code.
	/// </summary>
	public InGameSalesNoti GetHiddenNoti(string productCode) {
		InGameSalesNoti noti;
		_hiddenNoti.TryGetValue(productCode, out noti);
		return noti;
	}

    /// <summary>
    /// The caller's list is emptied and refilled with each distinct hidden notice once. For
    /// example, a notice stored under codes A and B is added only the first time the set sees it.
    /// </summary>
    public void FillHiddenNotis(List<InGameSalesNoti> list)
    {
        HashSet<InGameSalesNoti> set = new HashSet<InGameSalesNoti>();
        list.Clear();
        foreach (KeyValuePair<string, InGameSalesNoti> item in _hiddenNoti)
        {
            InGameSalesNoti noti = item.Value;
            if (set.Add(noti))
            {
                list.Add(noti);
            }
        }
    }

	/// <summary>
	/// When two notices share a product code, the later one wins that key.
	/// </summary>
	public void AddHiddenNoti(InGameSalesNoti noti) {
		foreach (ProductInfo ipif in noti.products) {
			_hiddenNoti[ipif.productCode] = noti;
		}
	}

    // 이벤트 세일 리스트 추가
    private List<InGameSalesNoti> _liInGameSaleNoti = new List<InGameSalesNoti>();

    /// <summary>
    /// Returns the stored list itself, so changes the caller makes alter the manager's state.
    /// </summary>
    public List<InGameSalesNoti> GetEventNotiLIst()
    {
        return _liInGameSaleNoti;
    }

    public void ClearEventInGameSales()
    {
        _liInGameSaleNoti.Clear();
    }

    /// <summary>
    /// The list is re-sorted after every add, so it stays in ascending sort order.
    /// </summary>
    public void AddEventInGameSales(InGameSalesNoti i_noti)
    {
        _liInGameSaleNoti.Add(i_noti);
        _liInGameSaleNoti.Sort((x, y) =>
        {
            if (x.sort < y.sort)
            {
                return -1;
            }

            return 1;
        });
    }

    private InGameSalesNoti _eventNoti;
    private InGameSalesNoti _levelupBlessNoti;
    public void SetEventNoti(InGameSalesNoti noti) {
		_eventNoti = noti;
	}

	public void SetLevelUpBlessNoti(InGameSalesNoti noti) {
		_levelupBlessNoti = noti;
	}

    public InGameSalesNoti GetEventNoti()
    {
        return _eventNoti;
    }

	public InGameSalesNoti GetLevelUpNoti() {
		return _levelupBlessNoti;
	}

	public void ClearHiddenNoti() {
		_hiddenNoti.Clear();
	}

	/// <summary>
	/// Returns true only when a hidden notice or the event notice was removed. Updates to the event
	/// list do not change the result.
	/// </summary>
	public bool UpdateProductInfo(ProductInfo info) {
		bool ret = false;
		InGameSalesNoti noti;
		if (_hiddenNoti.TryGetValue(info.productCode, out noti)) {
			for (int i = 0; i < noti.products.Count; ++i) {
				ProductInfo pi = noti.products[i];
				if (pi.productCode.Equals(info.productCode)) {
					noti.products[i] = info;
					break;
				}
			}
			// The product is replaced first. If it is flagged "P" with limitCount 0, the
			// dictionary is rebuilt without every key that maps to this notice.
			if (info.flags.Contains("P") && info.limitCount == 0) {
				Dictionary<string, InGameSalesNoti> newdic = new Dictionary<string, InGameSalesNoti>();
				foreach (KeyValuePair<string, InGameSalesNoti> item in _hiddenNoti) {
					if (item.Value != noti) {
						newdic.Add(item.Key, item.Value);
					}
				}
				_hiddenNoti = newdic;
				ret = true;
			}
		}
		else if (_eventNoti != null){
			for (int i = 0; i < _eventNoti.products.Count; ++i) {
				ProductInfo pi = _eventNoti.products[i];
				if (pi.productCode.Equals(info.productCode)) {
					if (info.flags.Contains("P") && info.limitCount == 0) {
						_eventNoti = null;
						ret = true;
					}
					else {
						_eventNoti.products[i] = info;
					}
					break;
				}
			}
		}

        // The event list is always scanned. The index of the last matching entry is recorded, and
        // removal waits until after the loops so indices stay valid during the scan.
        int nDelIndex = -1;
        for (int i = 0; i < _liInGameSaleNoti.Count; ++i)
        {
            for (int j = 0; j < _liInGameSaleNoti[i].products.Count; ++j)
            {
                ProductInfo pi = _liInGameSaleNoti[i].products[j];
                if (pi.productCode.Equals(info.productCode))
                {
                    if (info.flags.Contains("P") && info.limitCount == 0)
                    {
                        nDelIndex = i;
                    }
                    else
                    {
                        _liInGameSaleNoti[i].products[j] = info;
                    }
                    break;
                }
            }
        }

        if (nDelIndex >= 0)
        {
            _liInGameSaleNoti.RemoveAt(nDelIndex);
        }

		return ret;
	}
	
    /// <summary>
    /// Any product flagged "P" with limitCount 0 blocks the popup.
    /// </summary>
    public void ShowSales(InGameSalesNoti noti) {
		foreach (ProductInfo info in noti.products) {
			if (info.flags.Contains("P") && info.limitCount == 0) {
				return;
			}
		}
        uint lastPopupTime = GetLastPopupTime(noti.salesIndex);
        uint current = TimeUtil.time();

        // Example: cooltimeHours 2 gives 7200 s. A last popup at 1000 with the time now 5000
        // leaves 4000 < 7200, so nothing is shown. With no record the last time is 0.
        uint elapsedSec = current - lastPopupTime;
        uint salesCooltime = noti.cooltimeHours * 60*60;

        if (elapsedSec < salesCooltime) {
            return;
        }

        SalesDialogController.ShowSales(noti, null);
        // The time is recorded only after a popup is actually shown, so the cooldown counts from
        // that popup.
        SetLastPopupTime(noti.salesIndex);
	}

    private uint GetLastPopupTime(uint salesNo) {
        // Stored under "igsno_" plus the sales index. A missing or unparsable value yields 0.
        string time = CustomPlayerPrefs.GetString( "igsno_" + salesNo.ToString() );
        if (null == time) {
            return 0;
        }

        uint ret = 0;
        uint.TryParse(time, out ret);

        return ret;
    }

    private void SetLastPopupTime(uint salesNo) {
        uint current = TimeUtil.time();

        string timeStr = current.ToString();
        CustomPlayerPrefs.SetString("igsno_" + salesNo.ToString(), timeStr);
        CustomPlayerPrefs.Flush();
    }

    private InGameSalesNoti _pendingNoti;
	public void SetPendingNoti(InGameSalesNoti noti) {
		_pendingNoti = noti;
	}

	/// <summary>
	/// The pending notice is cleared even when the cooldown or a flagged product kept it hidden.
	/// </summary>
	public void ShowPendingSales() {
		if (_pendingNoti != null) {
			ShowSales(_pendingNoti);
			_pendingNoti = null;
		}
	}
}
