/*
 * Plain state record for one pedestrian, with no behaviour. vy and cd start at 1 rather than 0,
 * and job starts at -1.
 */
using System.Collections.Generic;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Net.Sockets;
using System.Windows.Forms;

// =======================================================================================

namespace GasyCity {
// ---------- pedestrians ----------
internal class Ped {
    public float x, y, vx, vy = 1, t, cd = 1, animT, sayT;
    public int kind;
    public int look;
    public int dir, state;
    public int variant;
    public int job = -1;
    public string say;
    public bool passenger;      // est monté dans un transport public
    public int purpose;
    public int pi;
    public List<PointF> path;
    public string pname;
    public bool ghost;
    public bool gPers;
    public int gOwner;
    public int sid;
    public float gx, gy;
}

}
