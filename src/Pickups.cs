/*
 * Four small data records: Pickup, Bullet, Part and Msg. They hold plain fields and no behaviour.
 */
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Net.Sockets;
using System.Windows.Forms;

// ==============================================================================

namespace GasyCity {
// ---------- objets ramassables, projectiles, particules, messages ----------

internal class Pickup { public float x, y; public int amount, wt; }
internal class Bullet { public float x, y, vx, vy, life, dmg;
    public float z, vz; public int owner; public bool rocket, tank, fire, grenade; }
/// <summary>
/// Part keeps both life and max, so code elsewhere can compare remaining life against the starting
/// value.
/// </summary>
internal class Part { public float x, y, vx, vy, life, max; public int col, size; }
internal class Msg { public string text; public float t; public Color col; }

}
