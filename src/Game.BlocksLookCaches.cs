/*
 * Keeps the block-building selection, the player's name and appearance, sprite bitmap caches, a
 * session frame-rate minimum and delivery text.
 */
using System.Collections.Generic;
using System.Drawing;

namespace GasyCity
{
    partial class Game
    {
        public int bSel=1;
        public readonly Dictionary<int,byte> blocks=new Dictionary<int,byte>();
        float bS=1f;

        // ---------- personnage ----------
        public string playerName="";
        /// <summary>
        /// Cloned so that editing the player's look never changes the shared default array.
        /// </summary>
        public int[] look=(int[])Art.AppDefault.Clone();
        public string chatText="";
        Dictionary<Sprite,Bitmap> cuBmps=new Dictionary<Sprite,Bitmap>();
        Dictionary<Sprite,Bitmap> cuFlip=new Dictionary<Sprite,Bitmap>();

        // ---------- temps reel : fps minimum mesure sur la session ----------
        System.Diagnostics.Stopwatch dbgClock=System.Diagnostics.Stopwatch.StartNew();
        /// <summary>
        /// Starts high so that the first real measurement replaces it.
        /// </summary>
        public float dbgMinFps=999f;

        // ---------- livraison ----------
        string delTo="", delAddr="", delWhat="";

        string devKeys="";
    }
}
