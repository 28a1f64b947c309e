/*
 * Writes localized text from TorchStringTable into the listed controls and labels, once per
 * component. Because of ExecuteInEditMode, Start also fills text in the editor, while OnEnable
 * acts only during play. The _applied flag turns later calls into no-ops unless force is set. If
 * the table is not available yet, apply returns without setting the flag, so a later call tries
 * again.
 */
using UnityEngine;

[ExecuteInEditMode]
public class StringAssignManager : MonoBehaviour {

	#region Public Fields
	
	#region USER CONSTRUCTED
	
	public ControlInfo[] _controlInfoList;

    public LabelInfo[] _labelInfoList;
	
	#endregion
	
	#endregion
	
	[System.Serializable]
	public class ControlInfo {
		public ControlBase Control;
		public string Key = string.Empty;
		public string[] Args;
		public bool AddMultiLinePostfix;
	}
	
	[System.Serializable]
	public class LabelInfo {
        public SpriteText Label;
		public string Key = string.Empty;
		public string[] Args;
		public bool AddMultiLinePostfix;
        public bool LabelWithIconOnLeft;
	}

	private bool _applied = false;

	private void OnEnable() {
		if (!Application.isPlaying) {
			return;
		}
		apply(false);
	}

	private void Start() {
		apply(false);
	}
	
	/// <summary>
	/// force skips the once-only guard; both callers here pass false.
	/// </summary>
	private void apply(bool force = false) {
		if (!force && _applied) {
			return;
		}
		TorchStringTable table = TorchStringTable.Instance;
		if (null == table) {
			return;
		}
		if (null != _controlInfoList) {
			foreach (ControlInfo info in this._controlInfoList) {
				ControlBase control = info.Control;
				if (null != control) {
					string text;
					// With Args, Key is used as the format string itself and is not looked up.
					// Each arg is a table key whose lookup fills a placeholder: for Key "{0}/{1}"
					// and Args ["A", "B"], the lookups of A and B fill slots 0 and 1. Without
					// Args, Key itself is looked up.
					if (null != info.Args && info.Args.Length > 0) {
						object[] objs = new object[info.Args.Length];
						for (int i = 0; i < info.Args.Length; ++i) {
							objs[i] = table.GetString(info.Args[i]);
						}
						text = string.Format(info.Key, objs);
					} else {
						text = table.GetString(info.Key);
					}

					// Appends a newline and a space.
					if (info.AddMultiLinePostfix) {
						text = string.Format("{0}{1}", text, "\n ");
					}

					 // Both text and Text are assigned the same string.
					 control.text = text;
                    control.Text = text;
                   
					
				}
			}
		}
        if (null != _labelInfoList)
        {
            foreach (LabelInfo info in this._labelInfoList)
            {
                SpriteText label = info.Label;
                if (null != label)
                {
                    string text;
                    if (null != info.Args && info.Args.Length > 0)
                    {
                        object[] objs = new object[info.Args.Length];
                        for (int i = 0; i < info.Args.Length; ++i)
                        {
                            objs[i] = table.GetString(info.Args[i]);
                        }
                        text = string.Format(info.Key, objs);
                    }
                    else
                    {
                        text = table.GetString(info.Key);
                    }

                    if (info.AddMultiLinePostfix)
                    {
                        text = string.Format("{0}{1}", text, "\n ");
                    }

                    // Labels with a left icon are filled through UIUtility instead of direct
                    // assignment.
                    if (info.LabelWithIconOnLeft)
                    {
                        UIUtility.SetTextWithIconOnLeft(label, text);
                    }
                    else
                    {
                        label.text = text;
                        label.Text = text;
                    }
                }
            }
        }

		// Marked only after a full pass with the table available.
		_applied = true;
	}
}
