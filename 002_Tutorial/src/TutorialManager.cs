/*
 * Keeps the tutorial state for the account and runs at most one tutorial at a time.
 * LoadTutorialData reads the Tutorials XML resource into two tables keyed by sequence number:
 * 800–899 go to a separate table that is checked first and skips the owner and class checks, all
 * others to the main table. Update finishes or advances the active tutorial once its current
 * trigger is disposed, otherwise it looks for a startable one; LateUpdate drives the active
 * trigger. The owning character and the first-tutorial flag live in CustomPlayerPrefs under keys
 * built from the account's USN.
 */
using System.Collections.Generic;
using System.Xml;
using UnityEngine;
using System.IO;
using System.Text;
using Tutorial;
using System;
using PridaRix;
using obritia.Common;

public class TutorialManager : MonoBehaviour
{
    private static TutorialManager _instance = null;
    private Tutorial.Tutorial _activeTutorial;
    private string _tutorialOwnerString;
    private string _firstTutotrialString;

    /// <summary>
    /// Main table; entries are removed once cleared, so an empty table means AllCleared.
    /// </summary>
    private Dictionary<uint, Tutorial.Tutorial> _tutorialTable = new Dictionary<uint, Tutorial.Tutorial>();
    /// <summary>
    /// Holds sequences 800 to 899 only.
    /// </summary>
    private Dictionary<uint, Tutorial.Tutorial> _legendGiveTutorialTable = new Dictionary<uint, Tutorial.Tutorial>();
	
	/// <summary>
	/// Lazily finds an existing manager or creates a GameObject with one; Awake also assigns
	/// _instance as the component is added.
	/// </summary>
	public static TutorialManager Instance {
		get {
			if( _instance == null ) {
				_instance = FindObjectOfType( typeof(TutorialManager) ) as TutorialManager;  
				if( _instance == null ) {  
					   GameObject go = new GameObject( );  
					   go.AddComponent<TutorialManager>( );  
					   go.name = "TutorialManager";  
					_instance = FindObjectOfType( typeof(TutorialManager) ) as TutorialManager;
				}
			}
			
			return _instance;
		}
	}
	
	public static void DestroyInstance() {
		if (null != _instance) {
			GameObject.Destroy(_instance.gameObject);
			_instance = null;
		}
	}

    private void Awake()
    {
		_instance = this;
        // The object persists across scene loads, so tutorial state survives level changes.
        DontDestroyOnLoad( this.gameObject );
        DontDestroyOnLoad(this);
    }

    private bool IsTutorialable()
    {
        // Main-table tutorials run only when JDConfig's level index is nonzero and the selected
        // character is a Warrior, Savage, DevilHunter or Shaman.
        return JDConfig.Instance._levelIndex != 0 &&
               (
                   (JDGameData.GetSelCharClassType() == (uint)TorchRaceContext.eRaceID.e_Warrior) ||
                   (JDGameData.GetSelCharClassType() == (uint)TorchRaceContext.eRaceID.e_Savage) ||
                   (JDGameData.GetSelCharClassType() == (uint)TorchRaceContext.eRaceID.e_DevilHunter) ||
                   (JDGameData.GetSelCharClassType() == (uint)TorchRaceContext.eRaceID.e_Shaman)
               );
    }

    private void Update()
    {
		// Any exception in this block is caught and dropped, so a failing condition or trigger
		// only cuts this frame's pass short and the search runs again next frame.
		try {
			// A disposed current trigger means that step finished: a fully disposed tutorial is
			// marked cleared and removed, otherwise it moves to its next trigger and saves; either
			// way the active slot is freed for a new search this frame.
			if (null != _activeTutorial && _activeTutorial.CurrentTrigger.IsDisposed) {
				if (_activeTutorial.IsDisposed) {
					_activeTutorial.SetClear(true);
					_tutorialTable.Remove(_activeTutorial.Seq);
				} else {
					_activeTutorial.MoveNextTrigger();
					_activeTutorial.Save();
				}

				_activeTutorial = null;
			}

			if(null == _activeTutorial) {
				// The 800–899 table is tried before the owner and class checks, so those tutorials
				// can start for any character.
				foreach (KeyValuePair<uint, Tutorial.Tutorial> pair in _legendGiveTutorialTable) {
					Tutorial.Tutorial tutorial = pair.Value;
					if (StartTutorialIfCan(tutorial)) {
                        return;
                    }
				}
			}
			
			if(!checkOwner()) return;
			if(!IsTutorialable()) return;

			if(null == _activeTutorial) {
			    foreach (KeyValuePair<uint, Tutorial.Tutorial> pair in _tutorialTable) {
			        Tutorial.Tutorial tutorial = pair.Value;
			        if (StartTutorialIfCan(tutorial)) return;
				}
			}
		} 
		catch ( System.Exception) {}
	}

    private void LateUpdate()
    {
		// The 800–899 range is driven ahead of the owner and class checks, matching how Update
		// starts it.
		if (null != _activeTutorial && _activeTutorial.Seq >= 800u
			&& _activeTutorial.Seq < 900u) {
            _activeTutorial.CurrentTrigger.Update();
            return;
        }
			
		if(!checkOwner()) return;
		if(!IsTutorialable()) return;

		if(null != _activeTutorial) {
			_activeTutorial.CurrentTrigger.Update();
		}
    }

    public void LoadTutorialData()
    {
        _tutorialTable.Clear();
        _legendGiveTutorialTable.Clear();
        TextAsset textAsset = (TextAsset)Resources.Load("Tutorials", typeof(TextAsset));
        using (StreamReader fileReader = new StreamReader(new MemoryStream(textAsset.bytes), Encoding.UTF8))
        {
            XmlDocument doc = new XmlDocument();
            // With no resolver, external entities and DTDs referenced by the resource are not
            // fetched.
            doc.XmlResolver = null;
            doc.Load(fileReader);
            XmlNodeList nodeList = doc.SelectNodes("/Tutorials/Tutorial");

            foreach (XmlNode node in nodeList)
            {
				// Seq 999 has its cleared flag reset first, so it loads again every time; cleared
				// tutorials are skipped, as is any whose Load(-1) returns false.
				Tutorial.Tutorial tutorial = new Tutorial.Tutorial(node);
				if (tutorial.Seq == 999) {
					tutorial.SetClear(false);
				}
				
                if (tutorial.IsCleared()) continue;
                if (!tutorial.Load(-1)) continue;

                if (tutorial.Seq >= 800u 
						&& tutorial.Seq < 900u) {
					// Dictionary.Add throws on a duplicate Seq, which ends the load with an
					// exception.
					_legendGiveTutorialTable.Add(tutorial.Seq, tutorial);
				} else {
                	_tutorialTable.Add(tutorial.Seq, tutorial);
				}
            }
        }
    }

    public bool AllCleared()
    {
        return _tutorialTable.Count == 0;
    }
	
	/// <summary>
	/// Applies saved progress records. A record in 800–899 clears and removes that tutorial if
	/// present. Other records set the owner from the first record's csn when none is stored, then
	/// clear earlier tutorials in the same hundred and resume the recorded one at its saved
	/// trigger.
	/// </summary>
	public void RestoreTutorialSavePoint( List<TutorialInfo> tutorialInfos)
	{
		foreach ( var tutorialInfo in tutorialInfos ) {
			if( tutorialInfo.seq >= 800u
				&& tutorialInfo.seq < 900u ){
				if (!_legendGiveTutorialTable.ContainsKey(tutorialInfo.seq)) {
					continue;
				}
					
				Tutorial.Tutorial tutorial = _legendGiveTutorialTable[tutorialInfo.seq];
				tutorial.MarkClear();
                _legendGiveTutorialTable.Remove(tutorialInfo.seq);
           	} else {
				if( 0 == getTutorialOwner() ) {
					setTutorialOwner(tutorialInfo.csn);
				} else if( getTutorialOwner() != tutorialInfo.csn) {
					// A record for a different character ends the whole restore, leaving any later
					// records unapplied.
					return;
				}
				
				// Worked example: seq 305 gives 305/100*100 = 300, so tutorials 300 to 304 still
				// in the main table are marked clear and removed.
				for( var seqIndex = tutorialInfo.seq/ 100 * 100; seqIndex <  tutorialInfo.seq; ++seqIndex)
				{
					if (!_tutorialTable.ContainsKey(seqIndex)) 
						continue;
					
					var tutorial = _tutorialTable[seqIndex];
					if (null == tutorial) 
						continue;

					tutorial.MarkClear();
					_tutorialTable.Remove(seqIndex);
				}
			
			
	            if (!_tutorialTable.ContainsKey(tutorialInfo.seq)) 
					continue;
				
	            var curtutorial = _tutorialTable[tutorialInfo.seq];
	            if (null == curtutorial) 
					continue;

	            // If the saved trigger number cannot be loaded, the tutorial is treated as
	            // finished and dropped.
	            if (!curtutorial.Load((int)tutorialInfo.trigger_num)) {
					curtutorial.MarkClear();
	                _tutorialTable.Remove(tutorialInfo.seq);
	            }
			}
		}
	}

    private string tutorialOwnerString
    {
        get
        {
            if (null == _tutorialOwnerString)
            {
                // One key per account, e.g. USN 42 gives "42_tutorial_owner".
                _tutorialOwnerString = string.Format( "{0}_tutorial_owner", AccountManager.Instance.USN );
            }

            return _tutorialOwnerString;
        }
    }

    private void setTutorialOwner( uint csn )
    {
        CustomPlayerPrefs.SetInt( tutorialOwnerString, (int)csn);
		CustomPlayerPrefs.Flush();
    }

    private uint getTutorialOwner(  )
    {
        // A stored 0 or a missing key both read as no owner.
        return (uint)CustomPlayerPrefs.GetInt( tutorialOwnerString, 0 );
        
    }

    private bool checkOwner()
    {
        if (null == JDGameData.GetSelectedCharData())
        {
            return false;
        }
        
        uint curOwner = getTutorialOwner();

        // Passes when no owner is stored or the selected character is the owner; with no selected
        // character it fails.
        return ( 0 == curOwner || curOwner == JDGameData.GetSelectedCharData().charNo );
    }

    /// <summary>
    /// Refuses while another tutorial's trigger is still running or this trigger has already
    /// started; apart from seq 999 and 1, tutorials also wait for the first-tutorial flag. Both
    /// calls in this class keep the default skipOwner, so starting does not write the owner.
    /// </summary>
    private bool StartTutorialIfCan(Tutorial.Tutorial tutorial, bool skipOwner = true)
    {
        if (null != _activeTutorial && !_activeTutorial.CurrentTrigger.IsDisposed)
            return false;
        if (tutorial.CurrentTrigger.IsStarted)
            return false;
        
		if (tutorial.Seq != 999 && tutorial.Seq != 1 && !isFirstTutorialCleared()) {
			return false;
		}
		
        if (tutorial.CurrentTrigger.Meets())
        {
            _activeTutorial = tutorial;
            tutorial.CurrentTrigger.Start();
            if (!skipOwner) setTutorialOwner(JDGameData.GetSelectedCharData().charNo);
            return true;
        }

        return false;
    }

    /// <summary>
    /// True while a trigger is active, or when some tutorial could start now under the same order
    /// Update uses: 800–899 first, then owner and class checks, then the first-tutorial gate.
    /// </summary>
    public bool IsRunning()
    {
        if (null == _activeTutorial || _activeTutorial.CurrentTrigger.IsDisposed)
        {
            foreach (KeyValuePair<uint, Tutorial.Tutorial> pair in _legendGiveTutorialTable) {
                Tutorial.Tutorial tutorial = pair.Value;
                if (!tutorial.IsDisposed && tutorial.CurrentTrigger.Meets())
                    return true;
            }
					
            if (!checkOwner() || !IsTutorialable()) {
				return false;
			}

            foreach (KeyValuePair<uint, Tutorial.Tutorial> pair in _tutorialTable) {
                Tutorial.Tutorial tutorial = pair.Value;
				
				if (tutorial.Seq != 999 && tutorial.Seq != 1 && !isFirstTutorialCleared()) {
					continue;
				}
				
                if (!tutorial.IsDisposed && tutorial.CurrentTrigger.Meets())
                    return true;
			}

            return false;
        }

        return true;
    }
	
	/// <summary>
	/// Marks the active tutorial cleared, removes it from the main table and frees the active slot
	/// so Update can pick another.
	/// </summary>
	public void Skip()
	{
		if (null != _activeTutorial) {
			_activeTutorial.SetClear(true);
			_tutorialTable.Remove(_activeTutorial.Seq);
			_activeTutorial = null;
		}
	}

	public bool IsTriggeredTutorial(System.UInt32 seq)
	{
		// Sequences no longer in the main table, including cleared ones and any in 800–899, fall
		// back to the saved cleared flag.
		if (!_tutorialTable.ContainsKey(seq)) {
			return Tutorial.Tutorial.IsCleared(seq);
		} else {
			var tutorial = _tutorialTable[seq];
			return tutorial.IsTriggered();
		}
	}
	
	public void ToggleSkipPopUp()
	{
		TutorialSkipController controller = TutorialSkipController.Instance;
		if (null != controller) {
			controller.ToggleSkipPopUp();
		}
	}
	public void SetSkipEnable(bool set)
	{
		TutorialSkipController controller = TutorialSkipController.Instance;
		if (null != controller) {
			// Shows or hides the skip controller by toggling its whole GameObject.
			controller.gameObject.SetActive(set);
		}
	}

	private bool isFirstTutorialCleared()
	{
		// The key is built once per account; a missing key reads as false, which holds back every
		// tutorial except 1 and 999.
		if (null == _firstTutotrialString) {
			_firstTutotrialString = string.Format("{0}_tutorial_1", AccountManager.Instance.USN);
		}

		return CustomPlayerPrefs.GetBool(_firstTutotrialString, false);
	}
}
