/*
 * Holds a list of THzCmd entries, created empty.
 */
using System.Collections.Generic;

namespace PelriRio.draws
{
    public class THzCmds
    {
        public List<THzCmd> cmds = new List<THzCmd>();

        public THzCmds() { }
    }
}
