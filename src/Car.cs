/*
 * Data holders for vehicles: CarType groups per-type floats, sizes and a taxi flag. Car keeps one
 * vehicle's position, motion, timers, route, bus and ownership state. Each Car draws its id from a
 * static counter and its starting fuel from a shared Random.
 */
using System;
using System.Collections.Generic;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.Net.Sockets;
using System.Windows.Forms;

// =======================================================================================

namespace GasyCity {
// ---------- véhicules ----------

internal class CarType {
    public string name;
    public float max, acc, brake, rad, hp, ai;
    public int len, wid;
    public bool taxi;
}

internal class Car {
    static int count;
    /// <summary>
    /// The first car gets id 1, and each construction increments the shared count. lockNode, na, nb
    /// and lastStop start at -1.
    /// </summary>
    public int id = ++count, type, variant, driver, lockNode = -1;
    /// <summary>
    /// Starting fuel is 45 plus up to 55, so it lies in [45, 100). The static fr is initialised
    /// before any instance exists.
    /// </summary>
    public float x, y, ang, spd, hp, fuel = 45 + (float)fr.NextDouble() * 55;
    public bool wreck, driven;
    public int drivenN;
    public float wreckT, stuckT, revT, smokeT, hornT, sayT, alt;
    public bool landing;
    public int na = -1, nb = -1, lastStop = -1;
    public List<float[]> wp = new List<float[]>();
    public bool hire;
    public Ship ship;
    public bool netGhost;
    public int netOwner;
    public bool shGhost;
    public bool gPers;
    public int gOwner;
    public int sid;
    public float gx, gy, ga;
    public bool owned, depot, stopPending;
    public float jamT;
    public bool bus, busFwd, terminus;
    public int busLine, busCount;
    public float stopT;
    public string say;
    static Random fr = new Random();
}

}
