/*
 * An in-game text console toggled by a key. Typed lines are split on ';' and each piece is offered
 * to the registered command packs in registration order until one accepts it, and the result is
 * logged in a capped output list. Packs live in a static list shared by the whole process, while
 * the singleton instance is found in the scene or instantiated from a prefab on first access.
 * Awake must run before anything touches consoleActiveFlag, because it caches the display node
 * that flag shows and hides.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using SYDENOR;
using System.Text;
using System;

namespace SYDENOR
{
    public class SDebugConsole : MonoBehaviour
    {
        /// <summary>
        /// Cleared in OnDestroy, so the next Instance access searches or instantiates again;
        /// _cmdsList is static and survives that.
        /// </summary>
        private static SDebugConsole _instance;
        //下面的设计只能创建一个Console
        private static List<SDebugConsoleCmds> _cmdsList = new List<SDebugConsoleCmds>();
        const string TAG = "SDebugConsole";
        public Text _output;
        public InputField _input;
        public KeyCode _activeKey = KeyCode.BackQuote;
        private Transform _displayNode;
        /// <summary>
        /// Cap on stored lines; at 20, adding a 21st line evicts the oldest.
        /// </summary>
        public int _maxOutputLine = 20;
        List<string> _outputQueue = new List<string>();

        System.Action _callbackConsoleVisible;
        System.Action _callbackConsoleInvisible;
        public static SDebugConsole Instance
        {
            get
            {
                if (_instance == null)
                {
                    // SetActive(true) on an inactive object runs its Awake if it never ran, and
                    // that Awake also sets _instance before it is read back here.
                    var node = GOSearchUtils.FindInSceneRootNode("DebugConsole");
                    if (node != null)
                    {
                        SLog.Print("搜索到DebugConsole");
                        node.SetActive(true);
                        _instance = node.GetComponent<SDebugConsole>();
                    }
                    else
                    {
                        SLog.Print("创建DebugConsole");
                        _instance = SUtils.InstantiateResourcePrefab("Prefab/DebugConsole", null, true).GetComponent<SDebugConsole>();
                    }
                    // Builds the system pack and its "show cmds" command for a console reached
                    // through this getter.
                    AddOutputDebugConsole();

                }
                return _instance;
            }
        }

        public static void AddOutputDebugConsole()
        {
            var cmds = SDebugConsoleCmds.Create("ConsoleSystem", true);
            cmds.AddCmd("show cmds", (handler) =>
            {
                StringBuilder sb = new StringBuilder();
                // Lists every registered pack, enabled or not, each followed by a separator line.
                for (int i = 0; i < _cmdsList.Count; ++i)
                {
                    sb.Append(outputCmds(_cmdsList[i]));
                    sb.Append("-------------------------\n");
                }
                handler.output = sb.ToString();
                SLog.Print(sb.ToString());
                // The handler's output field carries the listing, and the return code marks
                // success.
                return (int)SDebugConsoleCmds.CmdRet.OP_SUCCEED;
                //ret 1: 正常
            });
        }

        public static string outputCmds(SDebugConsoleCmds cmds)
        {
            StringBuilder sb = new StringBuilder();
            // Lines read "pack : name" followed by one "  > key" per command key, in dictionary
            // enumeration order.
            sb.Append("pack : " + cmds._cmdsName + "\n");
            var keys = cmds._cmdMap.Keys;
            foreach (var k in keys)
            {
                sb.Append("  > " + k + "\n");
            }
            return sb.ToString();
        }

        public bool consoleActiveFlag
        {
            get
            {
                // Reads activeSelf of the first child cached in Awake, so the root stays active
                // and keeps receiving Update while the panel is hidden.
                return _displayNode.gameObject.activeSelf;
            }
            set
            {
                _displayNode.gameObject.SetActive(value);
            }
        }

        private static bool checkCmdExist(SDebugConsoleCmds cmds)
        {
            // Packs are unique by _cmdsName only; a second pack with the same name is rejected
            // even if its commands differ.
            for (int i = 0; i < _cmdsList.Count; ++i)
            {
                if (_cmdsList[i]._cmdsName == cmds._cmdsName)
                {
                    return true;
                }
            }
            return false;
        }

        private static SDebugConsoleCmds getCmds(string cmdsName)
        {
            for (int i = 0; i < _cmdsList.Count; ++i)
            {
                var cmds = _cmdsList[i];
                if (cmds._cmdsName == cmdsName)
                {
                    return cmds;
                }
            }
            return null;
        }

        public static void AddConsoleCmds(SDebugConsoleCmds cmds)
        {
            if (checkCmdExist(cmds) == true)
            {
                SLog.Debug(TAG, "cmd name exist : " + cmds._cmdsName);
                return;
            }
            // The order of addition is the order in which packs get to try each sentence.
            _cmdsList.Add(cmds);
        }

        public static void EnableConsoleCmds(string cmdsName)
        {
            var cmds = getCmds(cmdsName);
            if (cmds != null)
            {
                // Unknown names are silently ignored, both here and in DisableConsoleCmds.
                cmds._enable = true;
            }
        }

        public static void DisableConsoleCmds(string cmdsName)
        {
            var cmds = getCmds(cmdsName);
            if (cmds != null)
            {
                cmds._enable = false;
            }
        }

        private void clear_input_string()
        {
            _input.text = "";
        }

        public void ParseInput(string s)
        {
            // "a;b" runs two sentences; empty pieces from ";;" or a trailing ';' are skipped by
            // parseInputSentence.
            var groups = s.Split(';');
            for (int i = 0; i < groups.Length; ++i)
            {
                parseInputSentence(groups[i]);
            }
        }

        private void parseInput()
        {
            var groups = _input.text.Split(';');
            for (int i = 0; i < groups.Length; ++i)
            {
                parseInputSentence(groups[i]);
            }
        }

        private void parseInputSentence(string s)
        {
            if (!string.IsNullOrEmpty(s))
            {
                for (int i = 0; i < _cmdsList.Count; ++i)
                {
                    var cmds = _cmdsList[i];
                    if (cmds._enable)
                    {
                        // The first enabled pack whose ParseCmd returns anything but
                        // ARGS_MATCH_FAIL handles the sentence, and later packs are not tried; if
                        // no pack matches, nothing is logged and the input text is left in place.
                        int ret = cmds.ParseCmd(this, s);
                        if (ret != (int)SDebugConsoleCmds.CmdRet.ARGS_MATCH_FAIL)
                        {
                            switch (ret)
                            {
                                case (int)SDebugConsoleCmds.CmdRet.OP_FAIL:
                                    {
                                        _addOutput("[FAIL] " + s, true);
                                    }
                                    break;
                                case (int)SDebugConsoleCmds.CmdRet.ARGS_COUNT_ERR:
                                    {
                                        _addOutput("[ARGS_COUNT_ERR] " + s, true);
                                    }
                                    break;
                                case (int)SDebugConsoleCmds.CmdRet.OP_SUCCEED:
                                    {
                                        _addOutput("[SUCCESS] " + s, true);
                                    }
                                    break;
                            }
                            // Reached for any handled return code, including ones outside the
                            // three cases above, which clear the input without an output line;
                            // refocusing lets the next command be typed without clicking.
                            clear_input_string();
                            _input.ActivateInputField();
                            return;
                        }
                    }
                }
            }
        }

        public void _addOutput(string output, bool insertFront = false)
        {
            // Evicts before adding, so the count stays at _maxOutputLine.
            if (_outputQueue.Count >= _maxOutputLine)
            {
                _outputQueue.RemoveAt(0);
            }
            if (insertFront)
            {
                int index = _outputQueue.Count - 1;
                if (index < 0)
                {
                    index = 0;
                }
                _outputQueue.Insert(index, output);
            }
            else
            {
                _outputQueue.Add(output);
            }

            // The whole text is rebuilt from the list on every call, adding a newline to entries
            // that lack one.
            StringBuilder sb = new StringBuilder();
            foreach (var i in _outputQueue)
            {
                sb.Append(i);
                if (!i.EndsWith("\n"))
                {
                    sb.Append('\n');
                }
            }
            _output.text = sb.ToString();
        }

        public void _clearOutput()
        {
            _outputQueue.Clear();
            _output.text = "";
        }

        void Awake()
        {
            // Child 0 is the panel that consoleActiveFlag shows and hides; the console starts
            // hidden.
            _displayNode = transform.GetChild(0);
            consoleActiveFlag = false;
            _instance = this;
        }

        private void OnDestroy()
        {
            _instance = null;
        }

        void Start()
        {
            // A console placed in the scene sets _instance in Awake, so the getter never registers
            // the system pack for it.
            AddOutputDebugConsole();
            // Controller pack offering "clear", which calls _clear on the handler.
            var console = SDebugConsoleCmds.Create("ConsoleController", true);
            console.AddCmd("clear", (handler) =>
            {
                handler._clear();
                return 0;
            });
        }

#pragma warning disable
        void Update()
        {

            if (consoleActiveFlag)
            {
                // While the console is visible, Return submits the whole input field.
                if (Input.GetKeyDown(KeyCode.Return))
                {
                    parseInput();
                }
                // Alpha1 refocuses the input field.
                if (Input.GetKeyDown(KeyCode.Alpha1))
                {
                    _input.ActivateInputField();
                }

                // The same key that shows the console hides it; the invisible callback runs after
                // the panel is hidden.
                if (Input.GetKeyDown(_activeKey))
                {
                    consoleActiveFlag = false;
                    if (_callbackConsoleInvisible != null)
                    {
                        _callbackConsoleInvisible();
                    }
                }
            }
            else
            {
                if (Input.GetKeyDown(_activeKey))
                {
                    // Showing focuses the input first and then fires the visible callback.
                    consoleActiveFlag = true;
                    _input.ActivateInputField();
                    if (_callbackConsoleVisible != null)
                    {
                        _callbackConsoleVisible();
                    }
                }
            }
        }
#pragma warning restore

        /// <summary>
        /// Replaces both callbacks; omitting the second argument clears any earlier hide callback.
        /// </summary>
        public void SetConsoleCallbacks(System.Action visibleCallback, System.Action invisibleCallback = null)
        {
            _callbackConsoleVisible = visibleCallback;
            _callbackConsoleInvisible = invisibleCallback;
        }
    }
}
