/*
 * Two plain records that pair a rectangle with a name. TownArea holds only that pair, while Enclos
 * also carries kind and n integers.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Net.Sockets;
using System.Windows.Forms;

// =========================================================
namespace GasyCity {
// ---------- TOWNS ----------
internal class TownArea {
    public Rectangle r; public string name;
    public TownArea(Rectangle r, string n) { this.r = r; name = n; }
}

// ---------- CAGES / ENCLOS ----------
internal class Enclos {
    public Rectangle r; public int kind, n; public string name;
    public Enclos(Rectangle r, int kind, int n, string name) {
        this.r = r; this.kind = kind; this.n = n; this.name = name;
    }
}

}
