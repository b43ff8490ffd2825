/*
 * Plain data record for a bus stop: five floats, an orientation flag and a name, with no
 * behaviour.
 */
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Net.Sockets;
using System.Windows.Forms;

// =========================================================
namespace GasyCity {
// ---------- arrêts de bus ----------
internal class BusStop {
    public float lx, ly, ang, sx, sy;
    public bool vert;
    public string name;
}

}
