/*
 * A selectable list row for one guild tower floor. Set resets the row, tints its sky sprites,
 * stores the floor number and tower info, and when info is present fills the floor label, the HP
 * percentage and the on/off effect objects. A tap on the panel only marks the row selected. The
 * owner's callback, stored by Set, runs only when NotifyHandler is called. SetHpPercent is public
 * so the dialog controller can refresh or hide the HP label of any row.
 */
using UnityEngine;
using obritia.Client;
using obritia.Common;

public class GuildTowerListContainer : UIListItemContainer
{
    public TileButtonHandler _panel;
    public GameObject _selectedFrame;
    public AtlasMappedSprite[] _skyBackground;
    public SpriteText _towerFloorValue;
    public SpriteText _towerHPValue;
    public GameObject _towerEffectOn;
    public GameObject _towerEffectOff;
    
    /// <summary>
    /// Receives the row itself and the floor number it held when the handler was invoked.
    /// </summary>
    public delegate void ClickListener(GuildTowerListContainer container, uint towerFloor);
    
    uint towerFloor;
    GuildTowerInfo towerInfo;
    ClickListener clickHandler;
    bool selected = false;
    
    public uint TowerFloor
    {
        get { return towerFloor; }
        set { towerFloor = value; }
    }

    public GuildTowerInfo TowerInfo
    {
        get { return towerInfo; }
        set { towerInfo = value; }
    }

    public bool Selected
    {
        get { return selected; }
        set
        {
            selected = value;
            // Keeps the highlight frame visible exactly when the row is selected.
            _selectedFrame.SetActive(value);
        }
    }
    
    protected override void Awake()
    {
        base.Awake();
        // Registered here and removed in OnDestroy, so the panel stops calling back into a
        // destroyed row.
        _panel.AddInputDelegate(OnPanelInput);
    }
    
    public override void OnDestroy()
    {
        base.OnDestroy();
        _panel.RemoveInputDelegate(OnPanelInput);
    }

    public void Clear()
    {
        // Set calls this first, so a reused row never keeps a previous selection.
        TowerFloor = 1;
        Selected = false;
    }

    public void Set(uint towerFloor, GuildTowerInfo towerInfo, ClickListener cl, Color[] skyColor, bool hp_show = false)
    {
        Clear();
        int i = 0;
        clickHandler = cl;
        // skyColor is indexed in step with the sprites, so it needs at least as many entries as
        // _skyBackground.
        foreach (AtlasMappedSprite o in _skyBackground)
        {
            o.Color = skyColor[i++];
        }
        
        TowerFloor = towerFloor;
        TowerInfo = towerInfo;
        
        // With null info, the floor label, HP label and effect objects keep whatever they showed
        // before.
        if(TowerInfo != null)
        {
            // Set passes hp_show as false by default, which hides the HP label; the returned
            // string table is reused for the floor label.
            TorchStringTable stringTable = SetHpPercent(towerInfo, hp_show);

            _towerFloorValue.Text = string.Format(stringTable.GetString("victory_tower_floor"), towerFloor);

            _towerEffectOn.SetActive(TowerInfo.status != 2);
            _towerEffectOff.SetActive(TowerInfo.status == 2);            
        }

        ScanChildren();
    }
    public TorchStringTable SetHpPercent(GuildTowerInfo TowerInfo, bool hp_show = true)
    {
        TorchStringTable stringTable = TorchStringTable.Instance;

        int percent = 0;

        // An HP of 0 on a tower whose status is not 2 is shown as full HP.
        uint curHP = ((TowerInfo.hp == 0 && TowerInfo.status != 2) ? TowerInfo.maxHp : TowerInfo.hp );
        
        if (TowerInfo.maxHp != 0)
        {
            // Stops a damaged tower from rounding up to 100, e.g. 995 of 1000 is 0.995, which Ceil
            // would turn into 100, so 99 is shown; 1 of 1000 gives Ceil(0.1) = 1.
            if (((float)curHP/(float)TowerInfo.maxHp) >= 0.99f && curHP != TowerInfo.maxHp)
            {
                percent = 99;
            }
            else
            {
                percent = (int)Mathf.Ceil((float)curHP / (float)TowerInfo.maxHp * 100);
            }
        }
        else
        {
            // A zero maximum would divide by zero, so it is shown as 100 percent.
            percent = 100;
        }

        if (hp_show)
        {
            _towerHPValue.gameObject.SetActive(true);
            _towerHPValue.Text = string.Format(stringTable.GetString("victory_tower_hp"), percent);
        }
        else
        {
            _towerHPValue.gameObject.SetActive(false);
        }
        return stringTable;
    }
    private void OnPanelInput(ref POINTER_INFO ptr)
    {
        // Only taps count, and they select the row without notifying the handler.
        if (ptr.evt == POINTER_INFO.INPUT_EVENT.TAP)
        {
            Selected = true;
        }
    }

    /// <summary>
    /// The null check covers a row whose Set has not been called yet.
    /// </summary>
    public void NotifyHandler()
    {
        if(clickHandler != null)
        {
            clickHandler(this, towerFloor);
        }
    }
}
