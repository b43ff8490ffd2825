/*
 * Small record and code types the Game class works with. NetPlayer is what NetRead keeps of one
 * peer (target position, smoothed position, car, room, look) and NetHost one host heard on the
 * network. Bird is one flock of bats, TxtEntry one cached text or bubble bitmap. The code holders
 * give names to numbers the rest of the code also writes as literals: car types (CT index), world
 * tile codes, interior tile codes, NPC roles and schedules, ped kinds, bag items and ped purposes.
 */
using System.Net;

namespace GasyCity {
// ---------- joueur distant ----------
internal class NetPlayer {
    public int id;
    public string name;
    /// <summary>
    /// tx, ty and tang are the last received values; x, y and ang ease toward them each frame, as
    /// dix, diy do toward ix, iy inside a building.
    /// </summary>
    public float x, y, ang, tx, ty, tang, vx, vy, alt, anim, seen;
    public bool inside, moving, punch, sleeping;
    public int dir, w, carType, carVar, hp, team, pasOf;
    /// <summary>
    /// look is the stock outfit used until spr is built from the received look bytes (lookKey).
    /// </summary>
    public int look;
    public string lookKey;
    public Sprite[][] spr;
    public IPEndPoint ep;
    /// <summary>
    /// parked is the local copy of the peer's parked car; takenKey remembers one that was taken.
    /// </summary>
    public Car parked, heli;
    public string takenKey = "";
    public bool inB;
    public int bid;
    public string room;
    public float ix, iy, dix, diy;
    public string say;
    public float sayT;
}

// ---------- partie entendue sur le reseau ----------
internal class NetHost {
    public int id;
    public string name;
    public bool locked;
    public int players;
    public float seen;
    public IPEndPoint ep;
}

// ---------- vol de roussettes ----------
internal class Bird {
    public float x, y, vx, vy, phase;
    /// <summary>
    /// n bats, each at offset (ox[i], oy[i]) from the flock's point.
    /// </summary>
    public int n;
    public float[] ox, oy;
}

// ---------- texte ou bulle en cache ----------
internal class TxtEntry {
    public System.Drawing.Bitmap bmp;
    /// <summary>
    /// w is the width used for alignment; o the offset subtracted when drawing.
    /// </summary>
    public float w, o;
}

// ---------- codes ----------
/// <summary>
/// Car types, as indices into Game.CT.
/// </summary>
internal enum TransportType { TukTuk = 0, Plane = 5, Boat = 6, Rickshaw = 10 }

/// <summary>
/// World tile codes of the roads: asphalt, dirt road and paving.
/// </summary>
internal enum OsmSeg { HIGHWAY = 2, TRACK = 3, PATH = 4 }

/// <summary>
/// Tile codes: ROAD and SIDEWALK for the world, WALL, WINDOW, WOOD and DOOR (the exit) for a room.
/// </summary>
internal static class TL {
    public const int ROAD = 2, SIDEWALK = 4;
    public const int WALL = 1, WINDOW = 2, WOOD = 3, DOOR = 4;
}

/// <summary>
/// Role of an indoor character.
/// </summary>
internal static class NK {
    public const int DADA = 27;
}

/// <summary>
/// Schedule of an indoor character (see NpcPresent).
/// </summary>
internal static class SK {
    public const int DAY = 8;
}

/// <summary>
/// Ped kinds. No ped is ever given DEAD.
/// </summary>
internal static class PK {
    public const int CIV = 0, COP = 3, PIRATE = 4, CHEF = 8, DEAD = -1;
}

/// <summary>
/// Bag item ids (inv index).
/// </summary>
internal static class IID {
    public const int FANAFODY = 17, POTO_MAHERY = 18, POTO_HAING = 19, POTO_ARO = 20;
}

/// <summary>
/// Ped purposes.
/// </summary>
internal enum Pur { Pump = 13 }
}
