/*
 * Holds owned weapons, ammunition per slot, the aim angle and bullets in flight.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Collections.Generic;

namespace GasyCity
{
    partial class Game
    {
        /// <summary>
        /// Only slot 0 is owned at start, and NewGame restores the same layout.
        /// </summary>
        public bool[] hasW=new bool[10]{true,false,false,false,false,false,false,false,false,false};
        public int[] ammo=new int[10];
        public float paim=1.57f;
        List<Bullet> bullets=new List<Bullet>();
    }
}
