/*
 * Holds the serializable row and marker types used by the death match result dialog, along with
 * the static entry points that open, find and hide it. ShowResult and ShowResultAsync instantiate
 * the cached prefab and push it onto the UI stack under the "UISTACK_GRESULT" tag, then call
 * showResult. getCtrl looks the dialog up by that same tag for Showing and HideDeathResult.
 */
using System;
using UnityEngine;
using PridaRix;
using obritia;
using obritia.Common;
using obritia.Game;

public partial class GameDeathResultDialogController : UIStackContent
{
    /// <summary>
    /// Adds kill, death and reward columns to the base rank row. Assign passes the point string to
    /// the base Assign and keeps userInfo for Comparator, and Clear hides the extra columns and
    /// drops userInfo.
    /// </summary>
    [System.Serializable]
    public class DeathRankEntry : GameResultDialogControllerBase.RankEntry
    {
        public GameObject   Rank;
        public SpriteText   KillValue;
        public SpriteText   DeathValue;
        public SpriteText   RewardValue;

        protected DeathMatchInfoNoti.PerUserInfo userInfo;

        public void Assign(CharacterSimpleInfo player, DeathMatchInfoNoti.PerUserInfo info, int rewardValue)
        {
            Assign(player, info.point.ToString());
            userInfo = info;

            Rank.SetActive(true);

            KillValue.gameObject.SetActive(true);
            KillValue.Text      = info.killCount.ToString();

            DeathValue.gameObject.SetActive(true);
            DeathValue.Text     = info.deathCount.ToString();

            RewardValue.gameObject.SetActive(true);
            RewardValue.Text    = rewardValue.ToString();
        }

        public override void Clear()
        {
            base.Clear();
            userInfo = null;

            Rank.SetActive(false);
            KillValue.gameObject.SetActive(false);
            DeathValue.gameObject.SetActive(false);
            RewardValue.gameObject.SetActive(false);
        }

        /// <summary>
        /// Entries without userInfo sort after filled ones, and two empty entries compare equal.
        /// Filled entries sort by point in descending order, for example points 10 and 40 return
        /// 30, so lhs goes after rhs.
        /// </summary>
        static public int Comparator(DeathRankEntry lhs, DeathRankEntry rhs)
        {
            if (lhs.userInfo == null || rhs.userInfo == null)
            {
                if (lhs.userInfo == rhs.userInfo)
                    return 0;

                return lhs.userInfo == null ? 1 : -1;
            }

            return (int)(rhs.userInfo.point - lhs.userInfo.point);
        }
    }

    /// <summary>
    /// One avatar marker slot: refreshContent activates Obj and then either PointUp or PointMax.
    /// </summary>
    [Serializable]
    public class AvatarPoint
    {
        public GameObject Obj;
        public GameObject PointUp;
        public GameObject PointMax;
    }

    /// <summary>
    /// Back navigation runs the same path as the close button and always returns true.
    /// </summary>
    public override bool OnUIStackManagerBack()
    {
        onCloseButton();
        return true;
    }

    /// <summary>
    /// Returns true only when the stack manager, the prefab instance and the controller all exist.
    /// The object is added to the stack before showResult runs, and the stack is positioned
    /// afterwards.
    /// </summary>
    static public bool ShowResult(DeathMatchEndNoti endNoti)
    {
        UIStackManager      uim;
        GameDeathResultDialogController     ctrl;
        uim = UIStackManager.Instance;

        if (uim != null)
        {
            GameObject          obj;
            obj = uim.InstantiateWithCachedPrefab("Game_Dialog_Death_Result");

            if (obj != null)
            {
                uim.AddNearest("UISTACK_GRESULT", obj, 0.0f);

                ctrl = obj.GetComponent<GameDeathResultDialogController>();
                if (ctrl != null)
                {
                    ctrl.showResult(endNoti);
                    uim.Position(false);
                    return true;
                }
            }
        }

        return false;
    }

    /// <summary>
    /// Reports nothing to the caller, so a failed load or a missing controller ends silently.
    /// Unlike ShowResult, the stack is positioned before showResult runs.
    /// </summary>
    public static void ShowResultAsync(DeathMatchEndNoti endNoti)
    {
        UIStackManager uim;
        uim = UIStackManager.Instance;

        if (uim == null)
            return;

        uim.InstantiateWithCachedPrefabAsync(
            "Game_Dialog_Death_Result",
            (GameObject srObj) =>
            {
                if (srObj == null)
                    return;

                GameDeathResultDialogController ctrl;
                ctrl = srObj.GetComponent<GameDeathResultDialogController>();
                if (ctrl == null)
                    return;

                uim.AddNearest("UISTACK_GRESULT", srObj, 0.0f);
                uim.Position(false);

                ctrl.showResult(endNoti);
            },
            true);
    }

    static private GameDeathResultDialogController getCtrl(UIStackManager uim)
    {
        if (uim != null)
        {
            GameObject          obj;
            obj = uim.ObjectByTag("UISTACK_GRESULT");

            if (obj != null)
                return obj.GetComponent<GameDeathResultDialogController>();
        }

        return null;
    }

    /// <summary>
    /// Returns false when no dialog is tagged on the stack, and otherwise reports the dialog's own
    /// active flag.
    /// </summary>
    static public bool Showing()
    {
        GameDeathResultDialogController ctrl = getCtrl(UIStackManager.Instance);
        return ctrl != null ? ctrl.gameObject.activeSelf : false;
    }

    static public void HideDeathResult()
    {
        UIStackManager uim;
        GameDeathResultDialogController     ctrl;

        uim  = UIStackManager.Instance;
        ctrl = getCtrl(uim);

        if (ctrl != null)
            ctrl.hide(uim);
    }
}
