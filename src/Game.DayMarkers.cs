/*
 * Holds per-day markers and cockfight display state that other parts of the game read and update.
 */
using System.Collections.Generic;
using System.Drawing;

namespace GasyCity
{
    partial class Game
    {
        /// <summary>
        /// Day markers start at -1, below the first day of 1, so each matches no day until it is
        /// set.
        /// </summary>
        int prayDay=-1, confessDay=-1, bellKey=-1;
        int oddDay=-1; HashSet<Ped> oddDone=new HashSet<Ped>();
        int matchDay=-1;

        float cfCurDir=1f;
        string cfMsg="", cfShout="";
        Color cfMsgC=Color.White;
        string cfOppOwner="";
        List<float[]> feathers=new List<float[]>();
    }
}
