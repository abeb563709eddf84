using System;
using System.Collections.Generic;

namespace SYDENOR
{
    /// <summary>
    /// A named pack of console commands, registered with SDebugConsole on creation.
    /// </summary>
    public class SDebugConsoleCmds
    {
        /// <summary>
        /// Results a command handler returns; any other value prints nothing.
        /// </summary>
        public enum CmdRet
        {
            ARGS_MATCH_FAIL = -1,
            OP_FAIL = -2,
            ARGS_COUNT_ERR = -3,
            OP_SUCCEED = 1,
        }

        /// <summary>
        /// What a command handler works on: its output goes to the console that ran it.
        /// </summary>
        public class CmdHandler
        {
            private SDebugConsole _console;

            public CmdHandler(SDebugConsole console)
            {
                _console = console;
            }

            public string output
            {
                set { _console._addOutput(value); }
            }

            public void _clear()
            {
                _console._clearOutput();
            }
        }

        public string _cmdsName;
        public bool _enable;
        public Dictionary<string, Func<CmdHandler, int>> _cmdMap = new Dictionary<string, Func<CmdHandler, int>>();

        public static SDebugConsoleCmds Create(string cmdsName, bool enable)
        {
            var cmds = new SDebugConsoleCmds() { _cmdsName = cmdsName, _enable = enable };
            SDebugConsole.AddConsoleCmds(cmds);
            return cmds;
        }

        public void AddCmd(string cmd, Func<CmdHandler, int> handler)
        {
            _cmdMap[cmd] = handler;
        }

        public int ParseCmd(SDebugConsole console, string sentence)
        {
            Func<CmdHandler, int> handler;
            if (_cmdMap.TryGetValue(sentence.Trim(), out handler))
            {
                return handler(new CmdHandler(console));
            }
            return (int)CmdRet.ARGS_MATCH_FAIL;
        }
    }
}
