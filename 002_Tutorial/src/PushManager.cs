/*
 * Schedules or cancels local push notifications through Hive.Instance, each under a fixed PushId
 * number.
 */
using UnityEngine;
using PridaRix;

public class PushManager {

    public enum PushId {
        EnergyFull = 1,

        MyTest = 99,
    }

    /////////////////////////////////////////////////////////////////////////////////////////////
    // Energy full
    public static void SetPushWhenEnergyFull(bool isSet) {
        // Passing false, or having the local push setting off, unregisters the push. Registration
        // happens only when both allow it.
        if(false == JDGameData.Settings_PushLocal || false == isSet) {

            // in this game, don't use mulitple notifications due to possible confusion
            Hive.Instance.UnregisterPush((int)PushId.EnergyFull);
            return;
        }

        // if no push limite, set noti
        if(isSet) {
            obritia.Common.ItemInfo itemInfo = JDGameData.GetSelCharItem(900007);

            if(null != itemInfo) {
                // The delay covers the energy still missing. For example, maxCount 5 and
                // stackCount 2 leave 3, and 3*10*60 gives 1800 seconds. Nothing is registered when
                // the item is missing or already full.
                int remainCount = (int)(itemInfo.maxCount - itemInfo.stackCount);
                if(remainCount > 0) {
                    int remainSec = remainCount*10 * 60; // 10 min per energy
                    Hive.Instance.RegisterPush((int)PushId.EnergyFull, TorchStringTable.Instance.GetString("push_energy_full_title", true), TorchStringTable.Instance.GetString("push_energy_full_message", true), remainSec, false, true);
                }
            }
        }
    }

    /////////////////////////////////////////////////////////////////////////////////////////////
    // My test push
    public static void SetMyPushTest(bool isSet) {
        // Same pattern as above, but gated by Settings_PushNoti and using a fixed 10-second delay.
        if(false == JDGameData.Settings_PushNoti || false == isSet) {
            Hive.Instance.UnregisterPush((int)PushId.MyTest);
            return;
        }

        if(isSet) {
            Debug.Log("SetMyPushTest");
            Hive.Instance.RegisterPush((int)PushId.MyTest, "Darkness Reborn ", "push test expired in 10 sec. after sleep", 10, true, true);
        }
    }
}
