/*
 * Stores trade stock and cargo, ships, market events, damage tracking, a stash and festival state.
 */
using System.Drawing;
using System.Collections.Generic;

namespace GasyCity
{
    partial class Game
    {
        /// <summary>
        /// The second dimension of stock matches the six cargo entries, and stash has the same 21
        /// slots as inv.
        /// </summary>
        public float[,] stock=new float[13,6];
        public int[] cargo=new int[6];
        List<Ship> ships=new List<Ship>();
        List<string> econLog=new List<string>();
        float eventT=120f; int evTown=-1; float evMul=1f; string evText="";

        HashSet<long> hitSeen=new HashSet<long>();
        float lastHp=100f;

        int sikidyDay=-1;

        public int[] stash=new int[21];

        int momDay=-1;

        int festMsgKey=-1;
        List<float[]> fw=new List<float[]>();

        int famDay=-1; PointF famPlace=new PointF(-1,-1);
    }
}
