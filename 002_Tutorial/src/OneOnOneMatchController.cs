/*
 * Base for one-on-one room screens: it turns off most top-menu parts, shows a back button only in
 * friendly matches, and clears every character panel on Awake. Each CharPanel shows one player's
 * name, guild and optional score and places that player's model under its placeholder. The local
 * player is placed as the local PC and others as simulated copies. The static _objIDToCharPanel
 * map from object id to panel is shared by all instances and filled by subclasses, and
 * GetMyContext finds the local player's room entry by object id.
 */
using UnityEngine;
using System.Collections.Generic;
using obritia.Game;

public abstract class OneOnOneMatchController : BottomMenuController
{
    #region Inspector members
    public EZScreenPlacement _anchorLeft;
    public EZScreenPlacement _anchorRight;
    public SpriteText _roomTitle;
    public SpriteText _mapTitle;
    public CharPanel[] _charPanels;
    #endregion

    #region Local definitions
    /// <summary>
    /// Serializable so each panel's fields can be set in the inspector as elements of _charPanels.
    /// </summary>
    [System.Serializable]
    public class CharPanel
    {
        public Transform Panel;
        public SpriteText NameValue;
        public SpriteText GuildValue;
        public SpriteText ScoreValue;
        public Transform CharPlaceholder;
        public Light PointLight;

        /// <summary>
        /// Player currently shown; Assigned is true exactly when this is set.
        /// </summary>
        private Network.PlayerContext _playerInfo = null;

        public Network.PlayerContext PlayerInfo
        {
            get { return _playerInfo; }
        }

        public bool Assigned
        {
            get { return (null != _playerInfo); }
        }

        /// <summary>
        /// Hides the name, guild and score text and forgets the player; any character model already
        /// placed under CharPlaceholder is left as is.
        /// </summary>
        public void Clear()
        {
            _playerInfo = null;
            NameValue.gameObject.SetActive(false);
            GuildValue.gameObject.SetActive(false);
            ScoreValue.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the name and guild using their language ids, unloads the character's wing if it
        /// has a customizer, then places the model under CharPlaceholder.
        /// </summary>
        public void Assign(Network.PlayerContext info)
        {
            obritia.Game.CharacterSimpleInfo simpleInfo = info.player.simpleInfo;
            uint objectId = info.player.instanceInfo.objectId;

            _playerInfo = info;

            NameValue.gameObject.SetActive(true);
            NameValue.SetLangId(info.player.simpleInfo.langId);
            NameValue.Text = simpleInfo.name;

            GuildValue.gameObject.SetActive(true);
            GuildValue.SetLangId(info.player.simpleInfo.guildLangId);
            GuildValue.Text = info.player.simpleInfo.guildName;

            // The local player is placed with the point light off. Any other player is looked up
            // by object id and placed as a simulated PC with the light on. If neither the
            // controller nor the object is found, only the text changes.
            if (objectId == ObjectManager.Instance.GetLocalPCObjectId())
            {
                TorchPCLocalController controller = ObjectManager.Instance.GetLocalPCController();
                if (controller != null)
                {
                    TorchCharacterCustomizer customizer = controller.gameObject.GetComponent<TorchCharacterCustomizer>();
                    if (customizer != null)
                        customizer.UnloadWing();

                    if (CharPlaceholder != null)
                    {
                        SceneManager.PlaceLocalPCForUI(CharPlaceholder, false);
                        if (PointLight != null)
                            PointLight.gameObject.SetActive(false);
                    }
                }
            }
            else
            {
                Transform gamePlayer = ObjectManager.Instance.FindObject(objectId);
                if (gamePlayer != null)
                {
                    TorchCharacterCustomizer customizer = gamePlayer.gameObject.GetComponent<TorchCharacterCustomizer>();
                    if (customizer != null)
                        customizer.UnloadWing();

                    if (CharPlaceholder != null)
                    {
                        SceneManager.PlaceSimulatedPCForUI(CharPlaceholder, gamePlayer, false);
                        if (PointLight != null)
                            PointLight.gameObject.SetActive(true);
                    }
                }
            }
        }

        /// <summary>
        /// Shows the win-point label, a space and the value, so 1200 gives the label followed by "
        /// 1200". Nothing happens if the string table or ScoreValue is missing.
        /// </summary>
        public void PointAssign(uint point)
        {
            TorchStringTable stringTable = TorchStringTable.Instance;
            if (stringTable != null && ScoreValue != null)
            {
                ScoreValue.gameObject.SetActive(true);
                ScoreValue.Text = stringTable.GetString("death_rank_point_win", true) + " " + point.ToString();
            }
        }
    };
    #endregion

    #region Common Member Variables
    protected bool _networkObjIDAssigned = false;
    protected bool _inTransaction = false;

    protected bool _inRankTransaction = false;
    

    /// <summary>
    /// Static, so one map is shared by every controller instance and by static methods such as
    /// StartGame. Keys are player object ids.
    /// </summary>
    static protected Dictionary<uint, CharPanel> _objIDToCharPanel = new Dictionary<uint, CharPanel>();

    /// <summary>
    /// Subclasses show this value on the local player's panel in place of the ladder record's
    /// point.
    /// </summary>
    public static ulong _myPoint = 0;
    #endregion

    #region Interfaces
    /// <summary>
    /// Together, these overrides turn off the top background, valuables, top menu and recent party
    /// chat, keep the top layer in front and return true for NeedEmpty.
    /// </summary>
    public override bool NeedTopBackground
    {
        get { return false; }
    }

    public override bool NeedTopValuables
    {
        get { return false; }
    }

    public override bool NeedTopAtFront
    {
        get { return true; }
    }

    public override bool ShowRecentPartyChat
    {
        get { return false; }
    }

    public override bool NeedTopMenu
    {
        get { return false; }
    }

    public override bool NeedEmpty
    {
        get { return true; }
    }
    #endregion

    /// <summary>
    /// The back button appears only in friendly matches.
    /// </summary>
    public override bool ShowTopBack
    {
        get
        {
            if(DeathMatchContext.Instance.IsFriendlyMatch)
            {
                return true;
            }
            return false;
        }
    }

    #region Message Handler
    /// <summary>
    /// Clears every panel so none shows leftover text before a room is drawn.
    /// </summary>
    protected virtual void Awake()
    {
        foreach (CharPanel panel in _charPanels)
        {
            panel.Clear();
        }
    }

    #endregion

    #region Common Routines
    /// <summary>
    /// Re-anchors the left and right screen placements; subclasses call this first and then set
    /// their titles.
    /// </summary>
    protected virtual void InitializeRoom()
    {
        _anchorLeft.PositionOnScreen();
        _anchorRight.PositionOnScreen();        
    }

    /// <summary>
    /// Returns null when there is no room context or no player whose object id matches the local
    /// PC.
    /// </summary>
    protected static Network.PlayerContext GetMyContext()
    {
        uint objectId = ObjectManager.Instance.GetLocalPCObjectId();
        Network.RoomContext roomCtxt = Network.Instance._roomContext;
        if (roomCtxt != null)
        {
            foreach (Network.PlayerContext player in roomCtxt.players_)
            {
                if (player.player.instanceInfo.objectId == objectId)
                {
                    return player;
                }
            }
        }

        return null;
    }

    /// <summary>
    /// Turns off the AudioListener on the local PC, when a local PC exists.
    /// </summary>
    protected void DisableAudioListener()
    {
        //Disable listener
        Transform objTransform = ObjectManager.Instance.GetLocalPC();
        if (objTransform != null)
            objTransform.GetComponent<AudioListener>().enabled = false;
    }
    #endregion
}
