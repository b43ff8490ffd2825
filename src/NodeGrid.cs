/*
 * Node keeps integer cell coordinates, exposes them in 16-pixel units, and holds an nb list of
 * ints. Grid is a flat n×n byte array whose indexer shifts coordinates by ox and oy.
 */
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Net.Sockets;
using System.Windows.Forms;

// =========================================================
namespace GasyCity {
// ---------- grid of squares (cells of 16 px) ----------
internal class Node {
    public int x, y;
    /// <summary>
    /// X is (x+1)×16, so x=0 gives 16 and x=3 gives 64.
    /// </summary>
    public float X { get { return (x + 1) * 16f; } }
    public float Y { get { return (y + 1) * 16f; } }
    public List<int> nb = new List<int>();
}

internal class Grid {
    public byte[] d;
    public int n, ox, oy;
    public Grid(int n) { this.n = n; d = new byte[n * n]; }
    /// <summary>
    /// ox and oy are added before indexing, so with ox=oy=5 the index [-5,-5] reaches d[0]. x+ox
    /// must stay within 0..n−1, or the access lands in the adjacent row.
    /// </summary>
    public byte this[int x, int y] {
        get { return d[(y + oy) * n + x + ox]; }
        set { d[(y + oy) * n + x + ox] = value; }
    }
}

}
