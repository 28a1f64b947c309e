/*
 * Builds a tutorial state machine from XML and runs it. The Tutorial constructor reads a seq
 * attribute and turns each Trigger element into a Trigger that holds its parsed conditions and an
 * ActionChain. Actions are created by element name, and parsing recurses into nested action sets
 * and If branches. At run time the current trigger is advanced with MoveNextTrigger, and each
 * ActionChain steps through its actions as each one moves from Ready to Doing to Done. Progress
 * and completion go to per-account player prefs keyed by the account USN and the tutorial seq;
 * subclasses of AnsWaitActionBase can also end when a matching successful server answer arrives.
 */
using UnityEngine;
using System.Collections.Generic;
using System.Xml;
using System;
using obritia.Game;
using obritia.MessageId;


// FSM 
//
// Tutorial
//  +- Trigger 
//      +- Condition
//      +- ActionChain
//          +- Action
//

namespace Tutorial
{
    /// <summary>
    /// One tutorial: an ordered linked list of triggers plus a cursor on the current one, with
    /// persistence helpers keyed by the tutorial's seq.
    /// </summary>
    public class Tutorial
    {
        /// <summary>
        /// Parsing runs completely in the constructor, so malformed XML surfaces here as an
        /// exception rather than later during play.
        /// </summary>
        public Tutorial(XmlNode rootNode)
        {
            InitWithXml(rootNode);
            // Safe to take First because InitWithXml throws when no Trigger element was found, so
            // the cursor always starts on a real node.
            _currentTriggerNode = _triggerChain.First;
        }

        public Trigger CurrentTrigger 
        {
            get {
                return _currentTriggerNode.Value;
            }
        }

        public uint Seq{
            get{
                return _seq;
            }
        }

        /// <summary>
        /// True only when the cursor sits on the last trigger and that trigger reports itself
        /// disposed; an unfinished last trigger or any later trigger keeps it false.
        /// </summary>
        public bool IsDisposed
        {
            get 
            {
                if (_currentTriggerNode.Next != null)
                    return false;
                if (!_currentTriggerNode.Value.IsDisposed)
                    return false;

				return true;
            }
        }

        /// <summary>
        /// _seq is parsed before any trigger because the error messages, the say-key names and
        /// ItemAction all read it; a missing seq attribute makes uint.Parse throw. Only direct
        /// child elements named exactly Trigger are used, and everything else is skipped.
        /// </summary>
        void InitWithXml(XmlNode rootNode)
        {
            _seq = uint.Parse(getAttribute(rootNode, "seq"));
            foreach (XmlNode node in rootNode.ChildNodes) {
                if (node.NodeType != XmlNodeType.Element)
                   continue;

                if (node.Name == "Trigger") {
                    List<ConditionBase> list = new List<ConditionBase>();
                    string strTriggerType = getAttribute(node, "type");
                    string strTriggerArg = getAttribute(node, "arg");
                    if (!loadConditions(node, ref list)) {
                        throw new Exception(string.Format("Load condition error in tutorial({0})", _seq));
                    }

                    ActionChain actionChain = new ActionChain(_seq);
                    if (!loadActionChain(node, actionChain)) {
						throw new Exception(string.Format("Load action error in tutorial({0})", _seq));
                    }

                    // The trigger is appended only after its actions are parsed, so while they
                    // parse, _triggerChain.Count equals this trigger's zero-based index.
                    _triggerChain.AddLast(Trigger.Create(list, actionChain));
                } else {
                    continue;
                }
            }

            if (_triggerChain.Count == 0) {
				throw new Exception(string.Format("No trigger in tutorial({0})", _seq));
            }
        }

        /// <summary>
        /// Reads only direct Condition children of the given node. Conditions the factory returns
        /// as null are dropped without error. Results are appended to the caller's list, which for
        /// If is the action's own conditions list.
        /// </summary>
        bool loadConditions(XmlNode rootNode, ref List<ConditionBase> list)
        {
            XmlNodeList condNodes = rootNode.SelectNodes("Condition");
            foreach (XmlNode condNode in condNodes) {
                string strCondType = getAttribute(condNode, "type");
                string strArg = getAttribute(condNode, "arg");
                ConditionBase cond = ConditionFactory.Create(strCondType, strArg); 
                if (cond != null)
                    list.Add(cond);
            }

            return true;
        }

        /// <summary>
        /// Maps one element to an action by its lowercased name and returns null for any name not
        /// listed. Optional attributes use the pattern getAttribute(...) ?? field.ToString(), so a
        /// missing attribute keeps the action's own initial field value after a string round trip.
        /// </summary>
        ActionBase actionParse(XmlNode node) 
        {
            ActionBase action = null;

            switch (node.Name.ToLower()) {
                case "say": {
                        SayAction say = new SayAction();
                        // Say keys are numbered per tutorial with a letter. For example, the third
                        // say parsed in tutorial 3 gives Tutorial_3_c. When the string table lacks
                        // that key, the element's inner text is used as the key instead.
                        string realKey = string.Format("Tutorial_{0}_{1}", _seq, (char)('a' + _sayActionCount));
                        if (!TorchStringTable.Instance.ContainsKey(realKey))
                            realKey = node.InnerText;

                        say.key = realKey;
                        say.pause = bool.Parse(getAttribute(node, "pause") ?? say.pause.ToString());
                        action = say;

                        // The counter advances for every say, including those whose inner text was
                        // used, so the letters stay aligned with document order.
                        _sayActionCount++;
                    }
                    break;
                
                case "selectpos":
                case "highlightpos": {
							float second;
                            SelectPosAction select;
                            if (node.Name.ToLower() == "selectpos") {
                                select = new SelectPosAction();
                            } else {
                                HighlightPosAction highlight = new HighlightPosAction();
                                // The XML gives seconds, and they are stored as whole
                                // milliseconds; "1.5" becomes 1500, and the int cast truncates any
                                // fraction. When the attribute is absent, the current milliSeconds
                                // is divided by 1000 and multiplied back.
                                highlight.milliSeconds = (int)((float.Parse(getAttribute(node, "second") ?? (second = highlight.milliSeconds / 1000.0f).ToString()))  * 1000.0f);
                                highlight.flash = bool.Parse (getAttribute (node, "flash") ?? highlight.flash.ToString ());
                                select = highlight;
                            }

                            select.pos.x = float.Parse(getAttribute(node, "x") ?? 0.ToString());
                            select.pos.y = float.Parse(getAttribute(node, "y") ?? 0.ToString());
                            select.vAlign = getVerticalAlign(getAttribute(node, "vAlign"));
                            select.hAlign = getHorizontalAlign(getAttribute(node, "hAlign"));
                            // Unlike the other flags, stretch defaults to literal true instead of
                            // the field value.
                            select.stretch = bool.Parse(getAttribute(node, "stretch") ?? true.ToString());
                            // Parsed as uint, so the text must be a whole non-negative number even
                            // though the field is a float.
                            select.baseWidth = uint.Parse(getAttribute(node, "baseWidth") ?? select.baseWidth.ToString());
                            select.pause = bool.Parse(getAttribute(node, "pause") ?? select.pause.ToString());
						// A nonzero ansId makes the action wait for that server answer instead of
						// a tap; see SelectPosAction.Start.
						select.ansId = (obritia.MessageId.MessageId)int.Parse(getAttribute(node,  "ansId") ?? select.ansId.ToString());
						select.skipEnable = bool.Parse(getAttribute(node, "skipEnable") ?? select.skipEnable.ToString());
						select.invokeEvt = (POINTER_INFO.INPUT_EVENT)int.Parse(getAttribute (node, "evt") ?? 3.ToString()/*TAP*/);

                            action = select;
                    }
                    break;

                case "selectbyname":
                case "highlightbyname": {
							float second;
                            SelectByNameAction select = new SelectByNameAction();
                            if (node.Name.ToLower() == "selectbyname") {
                                select = new SelectByNameAction();
                            } else {
                                HighlightByName highlight = new HighlightByName();
                                highlight.milliSeconds = (int)((float.Parse(getAttribute(node, "second") ?? (second = highlight.milliSeconds / 1000.0f).ToString()))  * 1000.0f);
                                highlight.flash = bool.Parse (getAttribute (node, "flash") ?? highlight.flash.ToString ());
                                select = highlight;
                            }

                            // name stays null when the attribute is absent; Start looks the object
                            // up by this name.
                            select.name = getAttribute(node, "name");
                            select.offest.x = float.Parse(getAttribute(node, "x") ?? 0.ToString());
                            select.offest.y = float.Parse(getAttribute(node, "y") ?? 0.ToString());
                            select.pause = bool.Parse(getAttribute(node, "pause") ?? select.pause.ToString());
						select.ansId = (obritia.MessageId.MessageId)int.Parse(getAttribute(node,  "ansId") ?? select.ansId.ToString());
						select.invokeEvt = (POINTER_INFO.INPUT_EVENT)int.Parse(getAttribute (node, "evt") ?? 3.ToString ()/*TAP*/);

                            action = select;
                    }
                break;
				case "clickbyname": {
						ClickByNameAction click = new ClickByNameAction ();
						click.name = getAttribute (node, "name");
						click.offest.x = float.Parse (getAttribute (node, "x") ?? 0.ToString ());
						click.offest.y = float.Parse (getAttribute (node, "y") ?? 0.ToString ());
						float second;
						click.milliSeconds = (int)((float.Parse (getAttribute (node, "second") ?? (second = click.milliSeconds / 1000.0f).ToString ())) * 1000.0f); 
						click.pause = bool.Parse (getAttribute (node, "pause") ?? click.pause.ToString ());
						click.ansId = (obritia.MessageId.MessageId)int.Parse (getAttribute (node, "ansId") ?? click.ansId.ToString ());

						action = click;
					}
				break;
                case "selectjoystickwhile": {
						SelectJoystickWhile sjs = new SelectJoystickWhile ();
						// The second attribute is required here; with no ?? default, a missing
						// value reaches float.Parse as null and throws.
						sjs.milliSeconds = (int)(float.Parse (getAttribute (node, "second")) * 1000.0f);

						action = sjs;
					}
					break;
                case "selectitem": {
                        // type is required and must parse as uint.
                        action = new SelectItemAction() { itemType = uint.Parse(getAttribute(node, "type")) };
                    }
					break;
                case "move": {
                        MoveAction move = new MoveAction();
                        move.pos.x = float.Parse(getAttribute(node, "x") ?? 0.ToString());
                        // The XML z attribute is stored in pos.y because pos is a two-component
                        // vector.
                        move.pos.y = float.Parse(getAttribute(node, "z") ?? 0.ToString());
                        move.radius = float.Parse(getAttribute(node, "radius") ?? move.radius.ToString());
                        action = move;
                    }
                    break;
                
                case "forcemove": {
                        ForceMoveAction move = new ForceMoveAction();
                        move.pos.x = float.Parse(getAttribute(node, "x") ?? 0.ToString());
                        move.pos.y = float.Parse(getAttribute(node, "z") ?? 0.ToString());
                        action = move;
                    }
                    break;

                case "resetcooltime": {
						ResetSkillCooltimeAction action2 = new ResetSkillCooltimeAction ();
						action = action2;
					}
					break;
						
                case "wait": {
                        WaitAction wait = new WaitAction();
                        wait.seconds = float.Parse(getAttribute(node, "second"));
                        wait.playable = bool.Parse(getAttribute(node, "playable") ?? wait.playable.ToString());
                        action = wait;
                    }
                    break;

				case "jumptostagemenu": {
						action = new JumpToStageMenuAction ();
					}
				break;

                case "jumptovillage": {
						action = new JumpToVillageAction ();
					}
				break;

                case "item":
                case "reward": {
						// tutorialTriggerNum is the index of the trigger being parsed, since its
						// Trigger is not appended yet; inside the third Trigger it is 2. popuped
						// is true only for the reward element name, and box is required.
						action = new ItemAction() { tutorialSeq = this.Seq, tutorialTriggerNum = (uint)_triggerChain.Count, box = uint.Parse(getAttribute(node, "box")), popuped = node.Name.ToLower() == "reward" };
					}
				break;

                case "bubbles": {
                        SpeechBubbleAction balloon = new SpeechBubbleAction();
                        balloon.pause = bool.Parse(getAttribute(node, "pause") ?? balloon.pause.ToString());
                        balloon.name = getAttribute(node, "name");
                        balloon.blockInput = bool.Parse(getAttribute(node, "blockInput") ?? balloon.blockInput.ToString());

                        // Inline bubble contexts are built only when no name is given; with a
                        // name, ctxList keeps whatever the action already had.
                        if (balloon.name == null || balloon.name.Length == 0) {
                            List<SpeechBubbleAction.Context>  list = new List<SpeechBubbleAction.Context>();
                            foreach (XmlNode balloonNode in node.ChildNodes) {
                                // Non-element children such as whitespace text have names like
                                // #text, so this name check also filters them out.
                                if (balloonNode.Name.ToLower() != "bubble")
                                    continue;

                                SpeechBubbleAction.Context context = new SpeechBubbleAction.Context();
                                context.pos.x = float.Parse(getAttribute(balloonNode, "x") ?? 0.ToString());
                                context.pos.y = float.Parse(getAttribute(balloonNode, "y") ?? 0.ToString());
                                context.vAlign = getVerticalAlign(getAttribute(balloonNode, "vAlign"));
                                context.hAlign = getHorizontalAlign(getAttribute(balloonNode, "hAlign"));
                                context.parentName = getAttribute(balloonNode, "name");
                                // dir falls back to BOTTOM_LEFT, and width falls back to the
                                // context's current maxWidth.
                                context.ctx.dir = SpeechBubbleContext.ParseDir(getAttribute(balloonNode, "dir") ?? "BOTTOM_LEFT");
                                context.ctx.maxWidth = float.Parse(getAttribute(balloonNode, "width") ?? context.ctx.maxWidth.ToString());
                                context.ctx.key = getAttribute(balloonNode, "key");
                                list.Add(context);
                            }

                            balloon.ctxList = list;
                        }

                        action = balloon;
                    }
				break;

                case "highlightcrack": {
						HighlightCrackAction action2 = new HighlightCrackAction (); 
						action = action2;
					}
				break;

                case "selectskill41": {
						SelectSkill41Action action2 = new SelectSkill41Action ();
						action = action2;
					}
				break;

                case "waitforbanner": {
						WaitForBannerAction action2 = new WaitForBannerAction ();
						action = action2;
					}
				break;

                case "waitforspinner": {
						WaitForSpinnerAction action2 = new WaitForSpinnerAction ();
						action = action2;
					}
				break;

                case "arrowdodgetutorialactionset": {
						ArrowDodgeTutorialActionSetAction actionSet = new ArrowDodgeTutorialActionSetAction ();

						// Each child element is parsed recursively, so sets can nest, and
						// sub-actions are kept in document order; an unknown child name adds a
						// null entry.
						foreach (XmlNode inode in node.ChildNodes) {
							if (inode.NodeType != XmlNodeType.Element)
								continue;

							 ActionBase subaction = actionParse (inode);
							actionSet.actionList.Add (subaction);
						}

						action = actionSet;
					}
				break;
                case "parallelactionset": {
                        ParallelActionSetAction actionSet = new ParallelActionSetAction();

                        foreach (XmlNode inode in node.ChildNodes) {
                            if (inode.NodeType != XmlNodeType.Element)
                                continue;

                            ActionBase subaction = actionParse(inode);
                            actionSet.actionList.Add(subaction);
                        }

                        action = actionSet;
                    }
                break;

                case "frontize": {
                        action = new FrontizeAction() { name = getAttribute(node, "name") };
                    }
                break;

                case "if": {
                        IfAction actionIf = new IfAction();

                        // conditions is passed by ref, so parsed conditions land directly in the
                        // action's list.
                        if (!loadConditions(node, ref actionIf.conditions))
                            return null;

                        // Then and Else are both optional, and SelectSingleNode uses only the
                        // first of each; every element inside becomes a sub-action parsed
                        // recursively.
                        XmlNode thenNode = node.SelectSingleNode("Then");
                        XmlNode elseNode = node.SelectSingleNode("Else");
                        if (thenNode != null)
                        foreach (XmlNode inode in thenNode.ChildNodes) {
                            if (inode.NodeType != XmlNodeType.Element)
                                continue;

                            ActionBase subaction = actionParse(inode);
                            actionIf.thenActions.Add(subaction);
                        }

                        if (elseNode != null)
                        foreach (XmlNode inode in elseNode.ChildNodes) {
                            if (inode.NodeType != XmlNodeType.Element)
                                continue;

                            ActionBase subaction = actionParse(inode);
                            actionIf.elseActions.Add(subaction);
                        }

                        action = actionIf;
                    }
                break;

                default:
                    break;
            }

            return action;
        }

        /// <summary>
        /// Uses the first child element named ActionChain and pushes every parsed child in order,
        /// null results included.
        /// </summary>
        bool loadActionChain(XmlNode rootNode, ActionChain chain)
        {
            int actionCount = 0;
            XmlNode actionChainNode = (XmlNode)rootNode["ActionChain"];
            foreach (XmlNode node in actionChainNode.ChildNodes) {
                if (node.NodeType != XmlNodeType.Element)
                    continue;

                ActionBase action = actionParse (node);
                chain.PushBack(action);
                actionCount++;

            }

            // An empty chain gets a DummyAction so the chain always has a current node, which
            // ActionChain.End and IsDisposed dereference.
            if (actionCount == 0)
                chain.PushBack(new DummyAction());

            return true;
            
        }

        /// <summary>
        /// Matching is case-insensitive, so "Left" gives SCREEN_LEFT. A missing attribute (null)
        /// gives NONE, but any unrecognised text falls back to SCREEN_CENTER. getVerticalAlign
        /// below follows the same rules.
        /// </summary>
        EZScreenPlacement.HORIZONTAL_ALIGN getHorizontalAlign(string alignString)
        {
            if (alignString == null)
                return EZScreenPlacement.HORIZONTAL_ALIGN.NONE;

            switch (alignString.ToLower()) {
                case "left": return EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_LEFT;
                case "right": return EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_RIGHT;
                case "center": return EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_CENTER;
                case "object": return EZScreenPlacement.HORIZONTAL_ALIGN.OBJECT;
                default: return EZScreenPlacement.HORIZONTAL_ALIGN.SCREEN_CENTER;

            }
        }

        EZScreenPlacement.VERTICAL_ALIGN getVerticalAlign(string alignString)
        {
            if (alignString == null)
                return EZScreenPlacement.VERTICAL_ALIGN.NONE;

            switch (alignString.ToLower()) {
                case "top": return EZScreenPlacement.VERTICAL_ALIGN.SCREEN_TOP;
                case "bottom": return EZScreenPlacement.VERTICAL_ALIGN.SCREEN_BOTTOM;
                case "center": return EZScreenPlacement.VERTICAL_ALIGN.SCREEN_CENTER;
                case "object": return EZScreenPlacement.VERTICAL_ALIGN.OBJECT;
                default: return EZScreenPlacement.VERTICAL_ALIGN.SCREEN_CENTER;
            }
        }

        /// <summary>
        /// Case-insensitive linear scan over the node's attributes; returns null when absent, and
        /// every ?? default in actionParse depends on that null.
        /// </summary>
        string getAttribute(XmlNode node, string name)
        {
            foreach (XmlAttribute attrib in node.Attributes) {
                if (attrib.Name.ToLower() == name.ToLower())
                    return attrib.Value;
            }

            return null;
        }

        // Return value is there is a next trigger
        public bool MoveNextTrigger()
        {
            // On the last trigger the cursor stays where it is and false is returned.
            if (_currentTriggerNode.Next == null)
                return false;

            _currentTriggerNode = _currentTriggerNode.Next;

            return true;
        }

        /// <summary>
        /// Completion is stored per account under the key {USN}_tutorial_{seq} and defaults to
        /// false when never written.
        /// </summary>
        public bool IsCleared()
        {
            return PridaRix.CustomPlayerPrefs.GetBool(string.Format("{0}_tutorial_{1}", AccountManager.Instance.USN, _seq), false);
        }

        /// <summary>
        /// Ends the running trigger before persisting. Clearing to false also resets the saved
        /// trigger index and the account-wide tutorial_owner entry to 0, so a later Load starts
        /// from the first trigger.
        /// </summary>
        public void SetClear(bool isClear)
        {
			CurrentTrigger.End();

            PridaRix.CustomPlayerPrefs.SetBool(string.Format("{0}_tutorial_{1}", AccountManager.Instance.USN, _seq), isClear);
            if (isClear == false) {
                PridaRix.CustomPlayerPrefs.SetInt(string.Format("{0}_tutorial_{1}_save", AccountManager.Instance.USN, _seq), 0);
                PridaRix.CustomPlayerPrefs.SetInt(string.Format("{0}_tutorial_owner", AccountManager.Instance.USN), 0);
            } else {
                // When marked cleared, the trigger count is sent to the server for every seq
                // except 999.
                if (Seq != 999)
                    Network.Instance.SendTutorialReq (Seq, (uint)_triggerChain.Count, null);
            }
            // Flush writes the changed prefs out immediately.
            PridaRix.CustomPlayerPrefs.Flush();
        }

        /// <summary>
        /// Sets the same cleared flag as SetClear(true), but does not end the trigger, contact the
        /// server or flush.
        /// </summary>
        public void MarkClear()
        {
            PridaRix.CustomPlayerPrefs.SetBool(string.Format("{0}_tutorial_{1}", AccountManager.Instance.USN, _seq), true);
        }

        /// <summary>
        /// Static form that reads the cleared flag for any seq, using the same key format as the
        /// instance method.
        /// </summary>
        public static bool IsCleared(uint seq)
        {
			return PridaRix.CustomPlayerPrefs.GetBool(string.Format("{0}_tutorial_{1}", AccountManager.Instance.USN, seq), false);
        }

        /// <summary>
        /// Walks from First toward Last and returns the cursor's zero-based index. The loop stops
        /// before visiting Last, so a cursor on the last node yields Count - 1; with three triggers
        /// and the cursor on the third, it returns 2.
        /// </summary>
        public uint CurrentTriggerNum
        {
            get {
                uint index = 0;
                LinkedListNode<Trigger> tmpTriggerNode = _triggerChain.First;
                while (tmpTriggerNode != _triggerChain.Last) {
                    if (tmpTriggerNode == _currentTriggerNode)
                        return index;

                    index++;
                    tmpTriggerNode = tmpTriggerNode.Next;
                }

                return index;
            }
        }

        /// <summary>
        /// A fully finished tutorial saves one past the last index, so three finished triggers
        /// store 3 instead of 2.
        /// </summary>
        public void Save()
        {
            int num = (int)CurrentTriggerNum;
            if (IsDisposed == true)
                num++;

            PridaRix.CustomPlayerPrefs.SetInt(string.Format("{0}_tutorial_{1}_save", AccountManager.Instance.USN, _seq), num);
            PridaRix.CustomPlayerPrefs.Flush();
        }

        /// <summary>
        /// Uses the larger of the saved index and the argument, so the default of -1 defers to the
        /// save. The cursor moves only when the full walk succeeds. A saved 3 with three triggers
        /// hits a null Next on the third step, returns false and leaves the cursor unchanged.
        /// </summary>
        public bool Load(int triggerNum = -1)
        {
            int savedTriggerNum = PridaRix.CustomPlayerPrefs.GetInt(string.Format("{0}_tutorial_{1}_save", AccountManager.Instance.USN, _seq), 0);
            if (savedTriggerNum > triggerNum)
                triggerNum = savedTriggerNum;

            LinkedListNode<Trigger> tmpTriggerNode = _triggerChain.First;
            for (int i = 0; i < triggerNum; i++) {
                if (tmpTriggerNode.Next == null)
                    return false;

                tmpTriggerNode = tmpTriggerNode.Next;
            }
            _currentTriggerNode = tmpTriggerNode;

            return true;
        }

        /// <summary>
        /// Counts as triggered once the current trigger has started, or whenever the cursor has
        /// moved past the first trigger.
        /// </summary>
        public bool IsTriggered()
        {
            if (_currentTriggerNode.Value.IsStarted)
                return true;

            if (_currentTriggerNode == _triggerChain.First)
                return false;

            return true;
        }

        LinkedListNode<Trigger> _currentTriggerNode = null;
        LinkedList<Trigger> _triggerChain = new LinkedList<Trigger>();
        uint _seq;
        /// <summary>
        /// Shared by all triggers of this tutorial and never reset, so say-key letters continue
        /// from one trigger to the next.
        /// </summary>
        int _sayActionCount = 0;

        static Dictionary<string, int> conditionFuncTable = new Dictionary<string, int>() {
		{"time", 0},
		{"arrive", 1},
		{"cleartutorial", 2},
		{"opencontents", 3}
	};

        /// <summary>
        /// Holds the same 25 names that actionParse's switch handles, numbered in a different
        /// order.
        /// </summary>
        static Dictionary<string, int> actionFuncTable = new Dictionary<string, int>() {
		{"say", 0},
		{"selectpos", 1},
		{"selectbyname", 2},
		{"move", 3},
		{"highlightpos", 4},
		{"highlightbyname", 5},
		{"wait", 6},
		{"highlightcrack", 7},
		{"waitforbanner", 8},
		{"waitforspinner", 9},
		{"selectskill41", 10},
		{"frontize", 11},
		{"jumptovillage", 12},
		{"resetcooltime", 13},
		{"jumptostagemenu", 14},
		{"item", 15},
		{"selectitem", 16},
		{"parallelactionset", 17},
		{"forcemove", 18},
		{"if", 19},
		{"bubbles", 20},
		{"reward", 21},
		{"arrowdodgetutorialactionset", 22},
		{"clickbyname", 23},
		{"selectjoystickwhile", 24}
	};

        static Dictionary<string, int> uiFuncTable = new Dictionary<string, int>() {
		{"highlight", 0},
		{"select", 1}
	};

    }

    /// <summary>
    /// Ordered actions of one trigger with a cursor on the current action; each action's state
    /// decides when the cursor moves.
    /// </summary>
    public class ActionChain
    {
        public ActionChain(uint seq)
        {
            _actionChain = new LinkedList<ActionBase>();
            _tutorialSeq = seq;
        }

        /// <summary>
        /// The first push also places the cursor, so a chain is usable without calling Start.
        /// </summary>
        public void PushBack(ActionBase actionBase)
        {
            _actionChain.AddLast(actionBase);
            if (_actionChain.Count == 1)
                _listNode = _actionChain.First; 
        }

        /// <summary>
        /// Finished when the chain is empty or when the cursor is on the last action and that
        /// action is Done.
        /// </summary>
        public bool IsDisposed
        {
            get
            {
                if (_actionChain.Count == 0)
                    return true;
                
                if (_actionChain.Last == _listNode &&
                    _listNode.Value.state == ActionState.Done)
                    return true;

                return false;
            }

        }

        /// <summary>
        /// Only rewinds the cursor; the actions' own states are not reset here.
        /// </summary>
        public void Start()
        {
            _listNode = _actionChain.First;
        }

        // false if finished
        public bool Update()
        {
            // Returns false when nothing more can run: the cursor is missing, the current action
            // returns false from Update, or the last action is done.
            if (prepareUpdate() == false)
                return false;

            ActionBase curAction = _listNode.Value;
            if (curAction.Update() == false)
                return false;

            // When an action finishes during this call, the next one is started and updated in the
            // same call, so a frame can advance at most two actions.
            if (curAction.state == ActionState.Done) {
                if (IsDisposed == true)
                    return false;

                if (prepareUpdate() == false)
                    return false;

                curAction = _listNode.Value;
                return curAction.Update();
            }

            return true;
        }

        /// <summary>
        /// Ends only an action that is still Doing, so one already Done or never started is left
        /// alone.
        /// </summary>
        public void End()
        {
            ActionBase curAction = _listNode.Value;
            if (curAction.state == ActionState.Doing)
                curAction.End();
        }

        /// <summary>
        /// Starts a Ready action, keeps a Doing one, and on Done moves to the next node and starts
        /// it; it fails at the end of the list, on a null action, or on any other state.
        /// </summary>
        bool prepareUpdate()
        {
            if (_listNode == null)
                return false;

            ActionBase curAction = _listNode.Value;
            switch (curAction.state) {
                case ActionState.Ready:
                    curAction.Start();
                    break;

                case ActionState.Doing:
                    break;

                case ActionState.Done:
                    if (_listNode.Next == null)
                        return false;

                    _listNode = _listNode.Next;
                    curAction = _listNode.Value;
                    if (curAction == null)
                        return false;
                    // The next action is started regardless of its current state.
                    curAction.Start();

                    break;

                default:
                    return false;
            }

            return true;
        }

        private uint _tutorialSeq;
        private LinkedList<ActionBase> _actionChain;
        private LinkedListNode<ActionBase> _listNode;
    }

    /// <summary>
    /// Base of all tutorial actions. State moves to Doing in Start and to Done in End, and
    /// overrides must call these base methods unless they set _state themselves.
    /// </summary>
    public abstract class ActionBase
    {
        protected ActionBase()
        {
        }

        public ActionState state
        {
            get 
            {
                return _state;
            }
        }

        /// <summary>
        /// Caches the local player controller, enables skipping for the action's duration, and
        /// resets the joystick only when a controller exists.
        /// </summary>
        public virtual void Start()
        {
            _localPCCtrl = ObjectManager.Instance.GetLocalPCController();
            _state = ActionState.Doing;

            TutorialManager.Instance.SetSkipEnable(true);

            if (null != _localPCCtrl)
                _localPCCtrl.ResetJoystickState();
        }

        /// <summary>
        /// Returns true while Doing; ActionChain.Update treats false as a reason to stop the chain
        /// for this call.
        /// </summary>
        public virtual bool Update()
        {
            if (_state == ActionState.Doing)
                return true;

            return false;
        }

        /// <summary>
        /// Turns skipping back off and marks the action Done.
        /// </summary>
        public virtual void End()
        {
            TutorialManager.Instance.SetSkipEnable(false);
            _state = ActionState.Done;
        }

        protected ActionState _state;
        protected TorchPCLocalController _localPCCtrl;
    }

    /// <summary>
    /// Shows one line of helper dialogue and ends when the dialogue controller invokes End as its
    /// completion callback.
    /// </summary>
    public class SayAction : ActionBase
    {
	    public string key;
        public bool pause;


        public SayAction()
        {
        }

		public override void Start()
		{
            base.Start();

            // With pause set, game time is slowed to 0.001 unless the config reports server
            // control; End restores it.
            if (pause && !JDConfig.Instance.IsServerControl())
            {
                Time.timeScale = 0.001f;
            }

            string realKey;
            // The stored key is looked up once more, so it may be a string-table key or literal
            // text from the XML.
            if (TorchStringTable.Instance.ContainsKey(key))
                realKey = TorchStringTable.Instance.GetString(key, true);
            else
                realKey = key;

            // End is passed as the dialogue callback, which ties the action's completion to the
            // dialogue being dismissed.
            ScenarioDialogController.Instance.EnqueueScenario
            (
                TorchStringTable.Instance.GetString("NPC_helper", true),
                realKey, 
                null,
                End
            );
		}

	    public override void End ()
	    {
            ScenarioDialogController.Instance.MoveNext();

            // Time scale is set back to exactly 1.0 rather than to any value it held before Start.
            if (pause && !JDConfig.Instance.IsServerControl())
            {
                Time.timeScale = 1.0f;
            }
		    base.End ();
	    }

    }

    /// <summary>
    /// Base for actions that can finish on a server reply; a subclass registers rpcCallback and the
    /// action ends after a successful answer whose id equals ansId.
    /// </summary>
    public abstract class AnsWaitActionBase : ActionBase
    {
	    public MessageId ansId;

        protected AnsWaitActionBase()
	    {
	    }

	    /// <summary>
	    /// Ignores replies with another id, a nonzero transport error or no payload. The payload is
	    /// re-deserialized by message type, and ok runs only when the answer's errorCode is NONE.
	    /// </summary>
	    protected void rpcCallback(MessageId ansId, RPCContext ctx)
	    {
		    // The parameter shadows the field, so this.ansId is what the reply is matched against.
		    if (ansId != this.ansId)
			    return;

		    // success
		    if (ctx._errorCode != 0)
		    {
			    return;
		    }

		    if (ctx._ans == null)
			    return;

		    using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
		    {
			    ctx._ans.WriteTo(ms);
			    // WriteTo leaves the stream at its end, so it is rewound before Deserialize reads
			    // it.
			    ms.Position = 0;
			
			    // Only these eight ids are decoded; a matching reply with any other id leaves the
			    // action running.
			    switch (ansId)
			    {
			    case MessageId.EQUIP_ITEM_ANS:
			    {
				    EquipItemAns ans = Network.Instance.Deserialize<EquipItemAns>(ms);
				    if (ans.errorCode == obritia.Common.ErrorCode.NONE)
					    ok();
			    }
				break;

			    case MessageId.BUY_SKILL_ANS:
			    {
				    obritia.Shop.BuySkillAns ans = Network.Instance.Deserialize<obritia.Shop.BuySkillAns>(ms);
				    if (ans.errorCode == obritia.Common.ErrorCode.NONE)
					    ok();
			    }
				break;

			    case MessageId.ENTER_ROOM_ANS:
			    {
				    obritia.Game.EnterRoomAns ans = Network.Instance.Deserialize<obritia.Game.EnterRoomAns>(ms);
				    if (ans.errorCode == obritia.Common.ErrorCode.NONE)
					    ok();
				}
				break;

			    case MessageId.ACHIV_LIST_ANS:
			    {
				    obritia.Game.AchivListAns ans = Network.Instance.Deserialize<obritia.Game.AchivListAns>(ms);
				    if (ans.errorCode == obritia.Common.ErrorCode.NONE)
					    ok();
			    }
				break;

			    case MessageId.ACHIV_REWARD_ANS:
			    {
				    obritia.Game.AchivRewardAns ans = Network.Instance.Deserialize<obritia.Game.AchivRewardAns>(ms);
				    if (ans.errorCode == obritia.Common.ErrorCode.NONE)
					    ok();
			    }
				break;

			    case MessageId.ENCHANT_ITEM_ANS:
			    {
				    obritia.Shop.EnchantItemAns ans = Network.Instance.Deserialize<obritia.Shop.EnchantItemAns>(ms);
				    if (ans.errorCode == obritia.Common.ErrorCode.NONE)
					    ok();
			    }
				break;

			    case MessageId.RESURRECT_ANS:
			    {
				    obritia.Game.ResurrectAns ans = Network.Instance.Deserialize<obritia.Game.ResurrectAns>(ms);
				    if (ans.errorCode == obritia.Common.ErrorCode.NONE)
					    ok();
			    }
				break;

			    case MessageId.EQUIP_SKILL_ANS:
			    {
				    obritia.Game.EquipSkillAns ans = Network.Instance.Deserialize<obritia.Game.EquipSkillAns>(ms);
				    if (ans.errorCode == obritia.Common.ErrorCode.NONE)
					    ok();
			    }
				break;

			    }
		    }
	    }

	    /// <summary>
	    /// Ends the action and unregisters the callback so later replies cannot end it twice.
	    /// </summary>
	    private void ok()
	    {
		    End();
		    Network.Instance.RemoveRPCDelegate(rpcCallback);
	    }

		private void clear()
		{
			End();
		}
    }

    /// <summary>
    /// Blocks input except at a screen position and ends either on a tap there or, when ansId is
    /// set, on the matching server answer.
    /// </summary>
    public class SelectPosAction : AnsWaitActionBase
    {
        public EZScreenPlacement.HORIZONTAL_ALIGN hAlign;
        public EZScreenPlacement.VERTICAL_ALIGN vAlign;
        public float baseWidth;
        public Vector2 pos;
        public bool stretch = true;
        public bool pause;
		public bool skipEnable = true;
		public POINTER_INFO.INPUT_EVENT invokeEvt = POINTER_INFO.INPUT_EVENT.TAP;

        public SelectPosAction()
        {
        }

		public override void Start()
		{
			base.Start();

	        if (pause && !JDConfig.Instance.IsServerControl())
	        {
		        Time.timeScale = 0.001f;
	        }

            // When baseWidth is set, pos.x is rescaled from that design width to the UI camera's
            // world width. A world width of 1920 against a baseWidth of 960 gives a ratio of 2, so
            // pos.x 100 becomes 200. Only x is scaled, and the pos field itself is changed.
            if (baseWidth > float.Epsilon)
            {
                Vector3 origin = new Vector3();
                Vector3 right = new Vector3();
                Camera mainCam = UIManager.instance.uiCameras[0].camera;
                right.x = mainCam.pixelWidth;

                origin = mainCam.ScreenToWorldPoint(origin);
                right = mainCam.ScreenToWorldPoint(right);

                float worldWidth = (right - origin).magnitude;
                float ratio = worldWidth / baseWidth;

                pos.x *= ratio;
            }


	        // With ansId set, no tap callback is given; completion comes from rpcCallback. If the
	        // block dialog reports no button, the action hides it and ends at once.
	        if (ansId != (MessageId)0)
	        {
				// Overrides the skip-enable that base.Start turned on with this action's own
				// skipEnable setting.
				TutorialManager.Instance.SetSkipEnable(skipEnable);
				InputBlockDialogController.Instance.BlockWithoutButtonAt(pos, hAlign, vAlign, null, null, invokeEvt);
				if (InputBlockDialogController.Instance.haveButton)
				{
					Network.Instance.AddRPCDelegate(rpcCallback);
				}
				else
				{
			        InputBlockDialogController.Instance.Hide();
			        End();
				}
	        }
	        else
	        {
				TutorialManager.Instance.SetSkipEnable(skipEnable);
				// Without ansId, the tap on the unblocked spot calls OnSelect, which ends the
				// action.
				InputBlockDialogController.Instance.BlockWithoutButtonAt(pos, hAlign, vAlign, OnSelect, null, invokeEvt);
	        }
   
		}

		protected virtual void OnSelect()
		{
            End();
		}

        /// <summary>
        /// Always hides the block dialog, restores time when paused, then marks the action Done.
        /// </summary>
        public override void End()
        {
	        InputBlockDialogController.Instance.Hide();

            if (pause && !JDConfig.Instance.IsServerControl())
            {
                Time.timeScale = 1.0f;
            }

		    base.End ();
        }
    }

    /// <summary>
    /// Same as SelectPosAction, but it targets a scene object found by name, adds an offset and
    /// does not change skip-enable.
    /// </summary>
    public class SelectByNameAction : AnsWaitActionBase
    {
	    public string name;
        public Vector2 offest;    
        public bool pause;
		public POINTER_INFO.INPUT_EVENT invokeEvt = POINTER_INFO.INPUT_EVENT.TAP;

	    public SelectByNameAction()
	    {
	    }

		public override void Start()
		{
			// GameObject.Find only returns active objects, so the target must be present and
			// active when this action starts.
			GameObject frame = GameObject.Find(name); 

			base.Start();

            if (pause && !JDConfig.Instance.IsServerControl())
            {
                Time.timeScale = 0.001f;
            }

			// ansId decides, as in SelectPosAction, whether the action ends on a server reply or
			// on the tap callback.
			if (ansId != (MessageId)0)
			{
				InputBlockDialogController.Instance.BlockWithoutObject(frame, offest, null, null, invokeEvt);
				if (InputBlockDialogController.Instance.haveButton)
				{
					Network.Instance.AddRPCDelegate(rpcCallback);
				}
				else
				{
					End();
				}
			}
			else
			{
				InputBlockDialogController.Instance.BlockWithoutObject(frame, offest, OnSelect, null, invokeEvt);
			}
		}

		protected virtual void OnSelect()
		{
            End();
		}

		/// <summary>
		/// Restores time, hides the block dialog and marks the action Done.
		/// </summary>
		public override void End()
		{
            if (pause && !JDConfig.Instance.IsServerControl())
            {
                Time.timeScale = 1.0f;
            }

			InputBlockDialogController.Instance.Hide();
			base.End ();
		}
    }

	/// <summary>
	/// Forces the joystick to show for a fixed number of milliseconds while UI input is locked,
	/// then ends.
	/// </summary>
	public class SelectJoystickWhile : ActionBase
	{
		public int milliSeconds;
		DateTime _startTime;

		public SelectJoystickWhile()
		{
		}

		/// <summary>
		/// Does not call base.Start, so skip-enable and the joystick reset from ActionBase are
		/// bypassed and the state is set here directly.
		/// </summary>
		public override void Start()
		{
			_state = ActionState.Doing;
			_startTime = DateTime.Now;
			_localPCCtrl = ObjectManager.Instance.GetLocalPCController();
			_localPCCtrl.ForceJoystickToPos(200, 200);
			_localPCCtrl._alwaysJoystickShown = true;
			UIManager.instance.LockInput();
		}

		public override bool Update()
		{
			// Once the joystick is enabled, the forced always-shown flag is dropped.
			if (_localPCCtrl.IsJoystickEnabled)
				_localPCCtrl._alwaysJoystickShown = false;

			// Measured with DateTime.Now wall-clock time, so the duration is unaffected by
			// Time.timeScale; with milliSeconds 2000, End runs on the first update more than two
			// seconds after Start.
			if ((DateTime.Now - _startTime).TotalMilliseconds > milliSeconds) {
				End();
				return true;
			}

			return base.Update();
		}

		/// <summary>
		/// Does not call base.End, so skip-enable is left as it was; it marks the action Done,
		/// unlocks input and clears the forced joystick flag.
		/// </summary>
		public override void End()
		{
			_state = ActionState.Done;
			UIManager.instance.UnlockInput();
			_localPCCtrl._alwaysJoystickShown = false;
		}
	}
}
