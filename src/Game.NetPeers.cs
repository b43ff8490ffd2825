/*
 * Handles the cooperative network side of the game plus a few world events. NetRead takes each
 * received datagram, sends it to a specialised reader by its four-byte magic prefix, and otherwise
 * parses a player-state packet that updates the netPeers table, the host list and session
 * membership. SyncParked and DropParked mirror each peer's parked car as a ghost entry in the
 * shared cars list. The draw and overlay methods read netPeers every frame to queue sprites, name
 * tags and edge markers, and NetStatus and NetMenuStatus turn the same state into text. NewTick
 * runs the car banner timer, the weekly gold car and the station taxi spawns, with NewHud drawing
 * the matching HUD pieces.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Net;

namespace GasyCity
{
    // ===================== RESEAU COOPERATIF =====================
    partial class Game
    {
        void NetRead(byte[] b, int len, IPEndPoint from)
        {
            // GR packets go to RelayRead only when online and sent from the relay's address; every
            // GR packet returns here either way.
            if (len >= 6 && b[0] == 'G' && b[1] == 'R')
            {
                if (netOnline && relayEp != null && from.Address.Equals(relayEp.Address)) RelayRead(b, len);
                return; // sinon (ancien relais/annuaire) : ignore
            }
            // Every other packet needs at least 8 bytes and a GC prefix, and bytes 2 and 3 then
            // pick the reader.
            if (len < 8 || b[0] != 'G' || b[1] != 'C') return;
            if (b[2] == ChatMagic[2] && b[3] == ChatMagic[3]) { ChatRead(b, len); return; }
            if (b[2] == JoinMagic[2] && b[3] == JoinMagic[3]) { JoinRead(b, len, from); return; }
            if (b[2] == AnsMagic[2] && b[3] == AnsMagic[3]) { AnsRead(b, len); return; }
            if (b[2] == HitMagic[2] && b[3] == HitMagic[3]) { HitRead(b, len); return; }
            if (b[2] == ShareMagic[2] && b[3] == ShareMagic[3]) { ShareRead(b, len); return; }
            if (b[2] == ShareEvMagic[2] && b[3] == ShareEvMagic[3]) { ShareEvRead(b, len); return; }
            // PersMagic packets are handled by ShareRead, the same reader as ShareMagic.
            if (b[2] == PersMagic[2] && b[3] == PersMagic[3]) { ShareRead(b, len); return; }
            // Ping and Vola match on byte 2 alone, so any earlier two-byte match takes precedence
            // over them.
            if (b[2] == PingMagic[2]) { PingRead(b, len, from); return; }
            if (b[2] == VolaMagic[2]) { VolaRead(b, len); return; }
            if (b[2] == DropMagic[2] && b[3] == DropMagic[3]) { DropRead(b, len); return; }
            // Only the player-state packet is left; anything with another tag is dropped.
            if (b[2] != NetMagic[2] || b[3] != NetMagic[3]) return;
            try
            {
                // Parses the payload after the 4-byte magic; a read past the end throws into the
                // empty catch at the bottom, so a truncated packet is ignored.
                BinaryReader r = new BinaryReader(new MemoryStream(b, 4, len - 4));
                int id = r.ReadInt32();
                // Echoes of this player's own broadcasts are skipped.
                if (id == netId) return;
                rxNet++;
                bool quit = r.ReadBoolean();
                int role = r.ReadByte();
                int hostId = r.ReadInt32();
                if (quit)
                {
                    // Role 1 marks the sender as a host, so a quitting host also leaves the host
                    // list.
                    if (role == 1) netHosts.Remove(id);
                    NetPlayer gone;
                    if (netPeers.TryGetValue(id, out gone))
                    {
                        Say(gone.name + " a quitte la partie.", Color.Silver);
                        DropParked(gone);
                        netPeers.Remove(id);
                    }
                    if (netRole == 1) hostMembers.Remove(id);
                    if (netRole == 2 && id == netSession)
                    {
                        // InWorld is read before NetStop so the message describes the state as it
                        // was before stopping.
                        bool had = InWorld;
                        NetStop(true);
                        Say(had ? "Le monde public ne repond plus (serveur coupe ?)." : "L'hote a ferme la partie.", Color.Orange);
                    }
                    return;
                }
                string name = r.ReadString();
                // Names longer than 30 characters are cut to 30.
                if (name.Length > 30) name = name.Substring(0, 30);
                bool inside = r.ReadBoolean();
                float tx = r.ReadSingle();
                float ty = r.ReadSingle();
                float vx = r.ReadSingle();
                float vy = r.ReadSingle();
                int dir = r.ReadInt32();
                bool moving = r.ReadBoolean();
                bool punch = r.ReadBoolean();
                int w = r.ReadInt32();
                int carType = r.ReadInt32();
                int carVar = r.ReadInt32();
                float tang = r.ReadSingle();
                float alt = r.ReadSingle();
                int hp = r.ReadInt32();
                // The look list length is one byte, so 0 to 255 entries.
                int tlen = r.ReadByte();
                int[] look = new int[tlen];
                for (int i = 0; i < tlen; i++) look[i] = r.ReadByte();
                bool hasPark = r.ReadBoolean();
                int pk = 0; int pv = 0; float prx = 0, pry = 0, prot = 0;
                // The parked-car block is optional; its type and variant are one byte each.
                if (hasPark) { pk = r.ReadByte(); pv = r.ReadByte(); prx = r.ReadSingle(); pry = r.ReadSingle(); prot = r.ReadSingle(); }
                bool inB = r.ReadBoolean();
                int bId = 0; string room = ""; float ix = 0, iy = 0;
                if (inB) { bId = r.ReadInt32(); room = r.ReadString(); ix = r.ReadSingle(); iy = r.ReadSingle(); }
                bool locked = false; float t2 = 0; int day2 = 0; List<int> mem = new List<int>();
                bool pvp2 = false, ff2 = false;
                if (role == 1)
                {
                    // Host-only extension: lock flag, host clock, day and a member list whose
                    // count is one byte.
                    locked = r.ReadBoolean(); t2 = r.ReadSingle(); day2 = r.ReadInt32();
                    int n = r.ReadByte();
                    for (int i = 0; i < n; i++) mem.Add(r.ReadInt32());
                    // The PvP flags are read only when at least 3 bytes remain; otherwise both
                    // stay false.
                    if (r.BaseStream.Length - r.BaseStream.Position >= 3) { pvp2 = r.ReadBoolean(); ff2 = r.ReadBoolean(); }
                    NetHost h;
                    if (!netHosts.TryGetValue(id, out h)) { h = new NetHost(); h.id = id; netHosts[id] = h; }
                    // The host entry points at the sender's address on port 47777, and players
                    // counts the members plus the host.
                    h.name = name; h.locked = locked; h.players = mem.Count + 1; h.seen = 0; h.ep = new IPEndPoint(from.Address, 47777);
                }
                // The trailing fields are optional: a missing team reads as 0 and values above 2
                // become 0, sleeping needs one byte, and pasOf needs four.
                int team = r.BaseStream.Position < r.BaseStream.Length ? r.ReadByte() : 0;
                if (team > 2) team = 0;
                bool sleeping = r.BaseStream.Position < r.BaseStream.Length && r.ReadBoolean();
                int pasOf = r.BaseStream.Length - r.BaseStream.Position >= 4 ? r.ReadInt32() : 0;
                bool accepted = false;
                // A host accepts only packets aimed at itself from players in hostMembers (filled
                // by JoinRead). A client always accepts its session host, whose member list
                // replaces sessMembers, and accepts others only when they target the same session
                // and appear in that list. With any other role nothing is accepted.
                if (netRole == 1) accepted = hostId == netId && hostMembers.Contains(id);
                else if (netRole == 2)
                {
                    if (id == netSession)
                    {
                        accepted = true;
                        sessMembers.Clear();
                        foreach (int m in mem) sessMembers.Add(m);
                    }
                    else accepted = hostId == netSession && sessMembers.Contains(id);
                    if (id == netSession && role == 1)
                    {
                        // Clock resync: a different day, or a drift above 3, snaps to the host;
                        // e.g. local 600 against host 604.5 becomes 604.5.
                        if (day2 != day || Math.Abs(t2 - time) > 3f) { day = day2; time = t2; }
                        if (pvp2 != pvpOn || ff2 != friendlyFire)
                        {
                            pvpOn = pvp2; friendlyFire = ff2;
                            Say((InWorld ? "Monde public : " : "L'hote ") + (pvpOn
                                ? (InWorld ? "PvP active" + (friendlyFire ? " (feu allie ON)" : " (feu allie OFF)") + " !" : "active le PvP" + (friendlyFire ? " (feu allie ON)" : " (feu allie OFF)") + " !")
                                : (InWorld ? "PvP desactive." : "desactive le PvP.")), Color.Orange);
                        }
                        // A client dropped from the host's member list leaves the game, except in
                        // the public world.
                        if (!mem.Contains(netId) && !InWorld)
                        {
                            NetStop(true);
                            Say("Tu ne fais plus partie de la partie.", Color.Orange);
                            return;
                        }
                    }
                }
                if (!accepted) rxRej++;
                // A rejected sender that was already known is removed together with its parked
                // ghost.
                if (!accepted)
                {
                    if (netPeers.ContainsKey(id))
                    {
                        DropParked(netPeers[id]);
                        netPeers.Remove(id);
                    }
                    return;
                }
                NetPlayer p;
                bool fresh = !netPeers.TryGetValue(id, out p);
                if (fresh)
                {
                    p = new NetPlayer(); p.id = id;
                    // Default look in the range 2 to 28 from the id; the uint cast keeps negative
                    // ids valid, e.g. id -1 gives 4294967295 % 27 = 21, so look 23.
                    p.look = 2 + (int)((uint)id % 27);
                }
                p.name = name;
                p.inside = inside;
                p.tx = tx; p.ty = ty; p.vx = vx; p.vy = vy;
                p.dir = dir; p.moving = moving; p.punch = punch;
                p.w = w;
                p.carType = carType; p.carVar = carVar; p.tang = tang; p.alt = alt; p.hp = hp; p.team = team; p.sleeping = sleeping;
                // Passenger messages fire only when pasOf changes on an already known peer.
                if (p.pasOf != pasOf && !fresh)
                {
                    if (pasOf == netId) Say(p.name + " monte avec toi (passager) !", Color.LightSkyBlue);
                    else if (p.pasOf == netId) Say(p.name + " descend de ton vehicule.", Color.Silver);
                }
                p.pasOf = pasOf;
                // The sprite is rebuilt only when the joined look bytes change, e.g. [3,1,0]
                // becomes the key "3,1,0".
                string key = string.Join(",", Array.ConvertAll(look, v => v.ToString()));
                if (key != p.lookKey) { p.lookKey = key; p.spr = Art.BuildPerson(look); }
                // Sanitises remote values: a car type past the CT table turns into on foot (-1), a
                // bad variant becomes 0, and a direction outside 0 to 3 becomes 0.
                if (p.carType >= CT.Length) p.carType = -1;
                if (p.carType >= 0 && (p.carVar < 0 || p.carVar >= Art.Car[p.carType].Length)) p.carVar = 0;
                if (p.dir < 0 || p.dir > 3) p.dir = 0;
                p.seen = 0;
                p.ep = new IPEndPoint(from.Address, 47777);
                // A parked car is mirrored only while the peer itself is on foot and the parked
                // type indexes CT.
                SyncParked(p, hasPark && p.carType < 0 && pk < CT.Length, pk,
                    pv, prx, pry, prot);
                // dix/diy snap to the reported interior position only when the peer enters a
                // building or changes building or room; otherwise they are left as they were.
                bool inBChg = !p.inB || p.bid != bId || p.room != room;
                p.inB = inB; p.bid = bId; p.room = room; p.ix = ix; p.iy = iy;
                if (inBChg) { p.dix = ix; p.diy = iy; }
                if (fresh)
                {
                    // A new peer starts drawn at its target position and angle instead of at zero.
                    p.x = p.tx; p.y = p.ty; p.ang = p.tang;
                    netPeers[id] = p;
                    // time holds minutes, e.g. 545 prints as "9h05"; bots get no join message.
                    if (InWorld && id == netSession) Say("Bienvenue dans le monde public Gasy City ! Il est " + (int)time / 60 + "h" + ((int)time % 60).ToString("00") + ".", Color.Gold);
                    else if (!IsBot(p)) Say(p.name + (id == netSession ? " (l'hote) est la !" : " a rejoint la partie !"), Color.LightSkyBlue);
                }
            }
            catch { }
        }

        /// <summary>
        /// Keeps at most one ghost Car per peer in cars, matching the parked car the peer reports
        /// (has, type t, variant v, position and angle).
        /// </summary>
        void SyncParked(NetPlayer p, bool has, int t, int v, float x, float y, float a)
        {
            // A ghost that is now driven, is the local player's car, or is wrecked becomes a
            // normal car. Its grid key is kept in takenKey so later reports of the same spot do
            // not spawn a duplicate.
            if (p.parked != null && (p.parked.driver != 0 || p.parked == pcar || p.parked.wreck))
            {
                p.takenKey = PKey(p.parked.type, p.parked.x, p.parked.y);
                p.parked.netGhost = false;
                p.parked = null;
            }
            // No parked car reported: drop the ghost and forget the taken key.
            if (!has) { DropParked(p); p.takenKey = ""; return; }
            // The report still names the cell of a car that was taken, so nothing is spawned.
            if (p.parked == null && p.takenKey != "" && PKey(t, x, y) == p.takenKey) return;
            // The report moved to another cell, so the taken key no longer applies.
            if (PKey(t, x, y) != p.takenKey && p.parked == null) p.takenKey = "";
            // A type change replaces the ghost with a new one.
            if (p.parked != null && p.parked.type != t) DropParked(p);
            if (p.parked == null)
            {
                Car c = new Car(); c.type = t;
                // The variant is clamped to the last sprite variant of that type.
                c.variant = Math.Min(v, Art.Car[t].Length - 1);
                c.hp = CT[t].hp; c.driver = 0; c.fuel = 80;
                c.x = x; c.y = y; c.ang = a; c.netGhost = true; c.netOwner = p.id;
                p.parked = c;
            }
            // The ghost is added back if it was removed from cars.
            if (!cars.Contains(p.parked)) cars.Add(p.parked);
            // Position and angle are corrected only when off by more than 2 px on an axis, so
            // small differences leave the car alone.
            if (Math.Abs(p.parked.x - x) > 2 || Math.Abs(p.parked.y - y) > 2)
            { p.parked.x = x; p.parked.y = y; p.parked.ang = a; p.parked.spd = 0; }
        }
        /// <summary>
        /// Key from type and 48-px grid cell, e.g. t=2, x=100, y=50 gives "2:2:1".
        /// </summary>
        static string PKey(int t, float x, float y) { return t + ":" + (int)(x / 48) + ":" + (int)(y / 48); }
        /// <summary>
        /// Removes a peer's ghost from cars; if it is the local player's car it stays and just
        /// stops being a ghost.
        /// </summary>
        void DropParked(NetPlayer p)
        {
            if (p.parked == null) return;
            if (p.parked.netGhost && p.parked != pcar) cars.Remove(p.parked);
            else p.parked.netGhost = false;
            p.parked = null;
        }

        // Demande d'entree : l'hote verifie le mot de passe et repond oui/non au demandeur
        void JoinRead(byte[] b, int len, IPEndPoint from)
        {
            // Only a host answers join requests. The packet holds requester id, target host id,
            // code hash and a string that is read and ignored.
            if (netRole != 1) return;
            try
            {
                BinaryReader r = new BinaryReader(new MemoryStream(b, 4, len - 4));
                int who = r.ReadInt32(); int target = r.ReadInt32(); int ch = r.ReadInt32();
                r.ReadString();
                if (target != netId || who == netId) return;
                // Accepted when the hash matches CodeHash of the host code and host id; new
                // members are capped at 30, and existing members are answered yes without counting
                // again.
                bool accept = ch == CodeHash(hostCode, netId);
                if (accept && !hostMembers.Contains(who))
                {
                    if (hostMembers.Count >= 30) accept = false;
                    else hostMembers.Add(who);
                }
                MemoryStream ms = new MemoryStream(); BinaryWriter w = new BinaryWriter(ms);
                w.Write(AnsMagic); w.Write(netId); w.Write(who);
                w.Write(accept);
                // The answer is sent to the requester's address on port 47777.
                w.Flush(); NetBroadcast(ms.ToArray(), new IPEndPoint(from.Address, 47777));
            }
            catch { }
        }

        void AnsRead(byte[] b, int len)
        {
            // Ignored unless this player is waiting on a join answer.
            if (joinTarget == 0) return;
            try
            {
                BinaryReader r = new BinaryReader(new MemoryStream(b, 4, len - 4));
                int hostId = r.ReadInt32(); int me = r.ReadInt32();
                bool ok = r.ReadBoolean();
                // The answer must come from the awaited host and name this player.
                if (hostId != joinTarget || me != netId) return;
                if (ok) JoinAccepted(hostId);
                else
                {
                    // A refusal stops the wait and shows the wrong-password message.
                    joinTarget = 0;
                    joinMsg = "Mot de passe incorrect !"; Say("Mot de passe incorrect.", Color.Salmon);
                }
            }
            catch { }
        }

        /// <summary>
        /// Queues the sprites of peers outdoors, culled to the 480x270 view plus a 60 px margin (90
        /// below).
        /// </summary>
        void NetDrawables()
        {
            if (!netOn) return;
            foreach (NetPlayer p in netPeers.Values)
            {
                if (p.inside) continue;
                if (p.x < ox - 60 || p.x > ox + 480 + 60 || p.y < oy - 60 || p.y > oy + 270 + 90) continue;
                // Type 5 peers go through the helis list using one reused Car per peer; the shadow
                // shrinks with altitude, down to 60% from alt 32, e.g. alt 16 gives 0.8.
                if (p.carType == 5)
                {
                    if (p.heli == null) p.heli = new Car();
                    Car h = p.heli;
                    h.type = 5; h.variant = p.carVar; h.driver = 1;
                    h.x = p.x; h.y = p.y; h.ang = p.ang; h.alt = p.alt;
                    h.wreck = false;
                    float sc = 1f - Math.Min(0.4f, p.alt / 80f);
                    Shadow(p.x + 1, p.y + 3, 14 * sc, 6 * sc);
                    helis.Add(h);
                }
                else if (p.carType >= 0)
                {
                    CarType t = CT[p.carType];
                    // Maps the angle to one of 64 rotation frames; the second modulo keeps
                    // negatives in range, e.g. -π/2 gives -16, then 48.
                    int rot = ((int)Math.Round(p.ang / (2 * Math.PI) * 64) % 64 + 64) % 64;
                    Sprite s = p.carType == 4 ? Art.MotoRider[1][p.carVar][rot] : Art.Car[p.carType][p.carVar][rot];
                    float dy = p.y - (p.carType == 5 ? p.alt : 0);
                    // Type 4 gets a fixed small shadow, type 6 none, and the rest a shadow scaled
                    // by vehicle length.
                    if (p.carType == 4) Shadow(p.x + 1, p.y + 4, 9, 4);
                    else if (p.carType != 6) Shadow(p.x + 2, p.y + 4, t.len * 0.55f, t.len * 0.4f);
                    Add(p.carType == 5 ? p.y + 1000 : p.y + 4, s, (int)p.x - s.W / 2 - ox, (int)dy - s.H / 2 - oy, false, 1f);
                }
                else
                {
                    // Walking cycles frames 1,2,3,0 from anim and punching forces frame 1;
                    // direction 3 reuses direction 2 sprites, mirrored by the flip flag.
                    int m = p.moving ? ((int)p.anim + 1) & 3 : 0;
                    if (p.punch) m = 1;
                    int dr = p.dir == 3 ? 2 : p.dir;
                    Sprite spr = p.spr != null ? p.spr[dr][m] : Art.Person[p.look][dr][m];
                    // Jetpack height is alt clamped to 0 to 30; above 1 it adds a bob, shrinks the
                    // shadow to at least 3, forces the standing frame and raises the sort key by
                    // 40.
                    float jph = Math.Max(0, Math.Min(30, p.alt));
                    if (jph > 1) jph += JetBob(p.x);
                    Shadow(p.x, p.y, jph > 1 ? Math.Max(3f, 6f - jph * 0.12f) : 6f, 2f);
                    if (jph > 1)
                    {
                        m = 0;
                        spr = p.spr != null ? p.spr[dr][m] : Art.Person[p.look][dr][m];
                        DrawJetpack(p.x, p.y, jph, p.dir, p.moving, p.y + 40);
                    }
                    Add(p.y + (jph > 1 ? 40 : 0), spr, (int)p.x - spr.W / 2 - ox, (int)(p.y - jph) - spr.H + 2 - oy, p.dir == 3, 1f);
                }
            }
        }

        /// <summary>
        /// Draws name tags over on-screen outdoor peers and edge markers with distance for
        /// off-screen ones, coloured by team.
        /// </summary>
        void NetOverlay()
        {
            if (!netOn) return;
            int outline = U.C(10, 20, 40);
            foreach (NetPlayer p in netPeers.Values)
            {
                if (p.inside) continue;
                int col = p.team == 1 ? U.C(255, 110, 100) : (p.team == 2 ? U.C(110, 150, 255) : U.C(120, 200, 255));
                float dy = p.carType >= 0 ? p.y - 18 - (p.carType == 5 ? p.alt : 0) : p.y - 30;
                int sx = (int)p.x - ox, sy = (int)dy - oy;
                string nm = p.name + (p.id == netSession ? " (HOTE)" : "") + (p.carType >= 0 ? PasNames(p) : "");
                // With PvP on, a 20 px health bar sits under the tag, width scaled by hp clamped
                // to 0 to 100, green above 35.
                if (sx > -20 && sx < 500 && sy > -10 && sy < 280)
                {
                    int nw = nm.Length * 4 + 3;
                    FillR(sx - nw / 2 - 1, sy - 1, nw + 1, 8, outline);
                    PText(sx - nw / 2 + 1, sy + 1, nm.ToUpper(), col);
                    if (pvpOn)
                    {
                        int bw = 20;
                        FillR(sx - bw / 2 - 1, sy + 8, bw + 2, 3, outline);
                        FillR(sx - bw / 2, sy + 9, (int)(bw * Math.Max(0, Math.Min(100, p.hp)) / 100f), 1,
                            p.hp > 35 ? U.C(80, 220, 90) : U.C(240, 70, 60));
                    }
                }
                else
                {
                    // Scales the offset from the view centre so the marker lands 10 px inside the
                    // edge, e.g. ex=480, ey=0 gives k≈2.09 and x 470. Distance is pixels divided
                    // by 16, shown in metres.
                    float hw = 240, hh = 135;
                    float ex = p.x - ox - hw, ey = p.y - oy - hh;
                    float k = Math.Max(Math.Abs(ex) / (hw - 10f), Math.Abs(ey) / (hh - 10f)); if (k < 1) k = 1;
                    int px2 = (int)(hw + ex / k), py2 = (int)(hh + ey / k);
                    FillR(px2 - 3, py2 - 3, 7, 7, outline);
                    FillR(px2 - 2, py2 - 2, 5, 5, col);
                    int m = (int)Math.Sqrt(ex * ex + ey * ey) / 16;
                    string lab = p.name.ToUpper() + " " + m + "M";
                    // The label is clamped to the view width and placed above the marker in the
                    // lower half, below it in the upper half.
                    int lx = Math.Max(2, Math.Min(480 - lab.Length * 4 - 2, px2 - lab.Length * 2));
                    int ly = py2 > 135 ? py2 - 12 : py2 + 6;
                    FillR(lx - 2, ly - 1, lab.Length * 4 + 3, 7, outline);
                    PText(lx, ly, lab, col);
                }
            }
        }

        // même salle = même bâtiment ET même intérieur
        bool SameRoom(NetPlayer p) { return inside != null && inside.b != null && p.inB && p.bid == inside.b.id && p.room == (inside.name ?? ""); }

        /// <summary>
        /// Draws peers in the same building and room at their interior display position dix/diy.
        /// </summary>
        void NetInsideDrawables()
        {
            if (!netOn) return;
            foreach (NetPlayer p in netPeers.Values)
            {
                if (!SameRoom(p)) continue;
                int m = p.moving ? ((int)p.anim + 1) & 3 : 0;
                if (p.punch) m = 1;
                int dr = p.dir == 3 ? 2 : p.dir;
                Sprite s = p.spr != null ? p.spr[dr][m] : Art.Person[p.look][dr][m];
                Shadow(p.dix, p.diy, 6f, 2f);
                Add(p.diy, s, (int)p.dix - s.W / 2 - ox, (int)p.diy - s.H + 2 - oy, p.dir == 3, 1f);
            }
        }

        /// <summary>
        /// Interior tags use one colour and show no team or health.
        /// </summary>
        void NetInsideOverlay()
        {
            if (!netOn) return;
            int col = U.C(120, 200, 255), outline = U.C(10, 20, 40);
            foreach (NetPlayer p in netPeers.Values)
            {
                if (!SameRoom(p)) continue;
                string nm = (p.name + (p.id == netSession ? " (HOTE)" : "")).ToUpper();
                int nw = nm.Length * 4 + 3;
                int sx = (int)p.dix - ox, sy = (int)p.diy - 30 - oy;
                FillR(sx - nw / 2 - 1, sy - 1, nw + 1, 8, outline);
                PText(sx - nw / 2 + 1, sy + 1, nm, col);
            }
        }

        /// <summary>
        /// The player count shown is the peers plus this player; relayState 4 adds the
        /// unreachable-server warning.
        /// </summary>
        public string NetStatus()
        {
            if (!netOn) return "";
            int others = netPeers.Count;
            string pvpTag = pvpOn ? "  |  " + PvpStatus() : "";
            if (InWorld)
                return "MONDE PUBLIC (serveur) : " + others + " joueur" + (others > 1 ? "s" : "") + " en ligne" +
                    (relayState == 4 ? " - serveur injoignable !" : "") + pvpTag + ShareHud();
            string mode = netOnline ? "EN LIGNE (code " + netRoom + ")" + (relayState == 4 ? " - serveur injoignable !" : "") : "LAN";
            if (netRole == 1)
                return mode + " : tu es l'hote" + (hostCode != "" ? " (mdp)" : "") + " - " + (others == 0 ? "en attente de joueurs..." : (others + 1) + " joueurs") + pvpTag;
            NetPlayer host; string hn = netPeers.TryGetValue(netSession, out host) ? host.name : "...";
            return mode + " : partie de " + hn + " - " + (others + 1) + " joueurs" + pvpTag;
        }

        public string NetMenuStatus()
        {
            // Short status for the menu, chosen by role, then public world, then host name.
            if (netRole == 1) return netOnline ? "Hote en ligne, code " + netRoom : "Hote";
            if (netRole == 2 && InWorld) return "Dans le monde public";
            if (netRole == 2) { NetPlayer host; return "Partie de " + (netPeers.TryGetValue(netSession, out host) ? host.name : "..."); }
            return "Hors ligne";
        }

        /// <summary>
        /// &amp;&amp; binds tighter than ||, so road types are 0 to 4 and 12 to 14.
        /// </summary>
        static bool RoadCar(int t) { return t < 5 || t >= 12 && t <= 14; }
        void CarBanner(Car c)
        {
            // Shows the banner for 3 seconds; speed is max × 0.6 truncated, e.g. 200 shows 120
            // km/h. Type 1 adds a colour name, wrapped by modulo.
            carBanT = 3f; carBan = c.type == 15 ? "* FIARA VOLAMENA *" : CT[c.type].name.ToUpper();
            string info = "Vitesse max " + (int)(CT[c.type].max * 0.6f) + " km/h";
            if (c.type == 1) info = "Couleur " + ColName[c.variant % ColName.Length] + "  -  " + info;
            if (c.type == 15) info = "Voiture en or INDESTRUCTIBLE  -  " + info;
            carBan2 = info;
        }

        void NewHud(Graphics g, float s, int dx, int dy, int dw, int dh)
        {
            if (carBanT > 0 && !title)
            {
                // The banner fades over its last 0.6 s, e.g. 0.3 s left gives alpha 127; a title
                // starting with "*" (gold car) is drawn in gold over a shadow offset by the scale.
                float fade = Math.Min(1f, carBanT / 0.6f);
                float by = dy + dh * 0.22f;
                Color col = carBan.StartsWith("*") ? Color.FromArgb((int)(255 * fade), 255, 210, 60) : Color.FromArgb((int)(255 * fade), 255, 255, 255);
                using (SolidBrush sh = new SolidBrush(Color.FromArgb((int)(200 * fade), 0, 0, 0)))
                {
                    SizeF sz = g.MeasureString(carBan, fB);
                    g.DrawString(carBan, fB, sh, dx + (dw - sz.Width) / 2 + 2 * s, by + 2 * s);
                    using (SolidBrush fg = new SolidBrush(col))
                        g.DrawString(carBan, fB, fg, dx + (dw - sz.Width) / 2, by);
                    SizeF sz2 = g.MeasureString(carBan2, fM);
                    g.DrawString(carBan2, fM, sh, dx + (dw - sz2.Width) / 2 + 1 * s, by + sz.Height + 1 * s);
                    using (SolidBrush fg2 = new SolidBrush(Color.FromArgb((int)(235 * fade), 220, 230, 240)))
                        g.DrawString(carBan2, fM, fg2, dx + (dw - sz2.Width) / 2, by + sz.Height);
                }
            }
            if (jetOn && !title)
            {
                // Jetpack fuel bar width is proportional to fuel and turns orange-red below 20.
                float jw = 90 * s, x = dx + (dw - jw) / 2, y = dy + 8 * s;
                using (SolidBrush b = new SolidBrush(Color.FromArgb(170, 0, 0, 0)))
                    g.FillRectangle(b, x - 2 * s, y - 2 * s, jw + 4 * s, 12 * s);
                using (SolidBrush b = new SolidBrush(jetFuel < 20 ? Color.OrangeRed : Color.Orange))
                    g.FillRectangle(b, x, y, jw * jetFuel / 100, 8 * s);
                Txt(g, "JETPACK " + (int)jetFuel + "%   J = atterrir", fS, Color.White, dx + dw / 2, y + 11 * s, 1);
            }
            if (sleepWait && !title)
            {
                using (SolidBrush o = new SolidBrush(Color.FromArgb(200, 8, 10, 30)))
                    g.FillRectangle(o, dx, dy, dw, dh);
                Txt(g, "Zzz... Zzz...", fB, Color.FromArgb(200, 210, 255), dx + dw / 2, dy + dh * 0.38f, 1);
                // The sleep overlay shows how many players are asleep out of the total reported by
                // SleepCount.
                int aw, tot; SleepCount(out aw, out tot);
                Txt(g, "Tu dors. La nuit passe quand TOUS les joueurs dorment (" + aw + " / " + tot + ")", fM, Color.White, dx + dw / 2, dy + dh * 0.5f, 1);
                Txt(g, "Echap : se lever", fS, Color.Silver, dx + dw / 2, dy + dh * 0.58f, 1);
            }
            NetPanel(g, s, dx, dy, dw);
            PasHud(g, s, dx, dy, dw);
            if (mgOpen != 0) MiniScreen(g, s, dx, dy, dw, dh);
        }

        // ---- Voiture en or : une seule par semaine, sur chaque ordi ----
        int GoldWeek { get { return (day - 1) / 7; } }
        /// <summary>
        /// Integer mix for the weekly gold car picks; unchecked lets the multiplies wrap, and the
        /// mask keeps the result non-negative so the modulos give valid indexes.
        /// </summary>
        static int Hash(int v) { unchecked { uint h = (uint)v * 2654435761u; h ^= h >> 15; h *= 2246822519u; h ^= h >> 13; return (int)(h & 0x7FFFFFFF); } }
        // un jour de la semaine, tiré de la semaine : le même sur tous les ordis
        public bool GoldDay { get { return (day - 1) % 7 == Hash(GoldWeek * 7 + 3) % 7; } }
        // emplacement : un noeud de route en ville, identique sur tous les ordis (dérivé de la semaine)
        public PointF GoldSpot()
        {
            // The same week and node list give the same spot on every machine. Up to 400 hashed
            // picks look for a town node that is clear at an 18 px offset and 12 px to each side;
            // an empty node list returns the player's position.
            int wk = GoldWeek;
            if (w.nodes.Count == 0) return new PointF(px, py);
            for (int tries = 0; tries < 400; tries++)
            {
                Node n = w.nodes[Hash(wk * 1000 + tries) % w.nodes.Count];
                if (!w.InTown(n.x, n.y)) continue;
                float x = n.X + 18, y = n.Y + 18;
                if (!w.SolidPx(x, y) && !w.SolidPx(x - 12, y) && !w.SolidPx(x + 12, y))
                    return new PointF(x, y);
            }
            Node f = w.nodes[Hash(wk) % w.nodes.Count];
            return new PointF(f.X, f.Y); // repli
        }

        void NewTick(float dt)
        {
            // Per-frame timers: banner countdown, gold car, then station taxis.
            if (carBanT > 0) carBanT -= dt;
            GoldTick(dt);
            GareTick(dt);
        }

        // stationnement devant la gare : 2 rangées de 3 places
        public List<PointF> GareBays()
        {
            var list = new List<PointF>();
            Rectangle st = w.gare;
            if (st.Width == 0) return list; // pas de gare dans ce monde
            // Tile coordinates times 16 give pixels; bays sit 27 px apart in a row and rows sit 52
            // px apart, e.g. a station at tile (10,20) puts the first bay at (301, 362).
            float x0 = (st.X + 8) * 16, y0 = (st.Y + 1) * 16;
            for (int r = 0; r < 2; r++) for (int k = 0; k < 3; k++) list.Add(new PointF(x0 + 13 + k * 27, y0 + 26 + r * 52));
            return list;
        }

        void GareTick(float dt)
        {
            if (title || !started) return;
            // Runs every 1.5 s, and only while the player is within 900 px of the middle front
            // bay.
            gareT -= dt;
            if (gareT > 0) return;
            gareT = 1.5f;
            List<PointF> bays = GareBays();
            if (bays.Count == 0) return;
            if (U.Dist(px, py, bays[2].X, bays[2].Y) > 900f) return;
            for (int i = 0; i < bays.Count; i++)
            {
                PointF bay = bays[i];
                if (ParkedNear(2, bay)) continue;
                // Bays on screen are skipped except on the first pass, so taxis do not appear in
                // view; bays with a car within 22 px or the player within 24 px are skipped too.
                if (!OffScreen(bay.X, bay.Y) && !gareFirst) continue;
                bool busy = false;
                foreach (Car c in cars) if (U.Dist(c.x, c.y, bay.X, bay.Y) < 22) busy = true;
                if (busy || U.Dist(px, py, bay.X, bay.Y) < 24) continue;
                Car taxi = new Car();
                // The taxi variant cycles with the bay index, and the angle is about π/2.
                taxi.type = 2; taxi.variant = i % Art.Car[2].Length;
                taxi.x = bay.X; taxi.y = bay.Y; taxi.ang = 1.57f;
                taxi.driver = 0; taxi.hp = CT[2].hp; taxi.fuel = 100;
                cars.Add(taxi);
            }
            // Cleared only after a pass that reached the bay loop.
            gareFirst = false;
        }

        void GoldTick(float dt)
        {
            if (title || !started) return;
            int wk = GoldWeek;
            // When the week changes, the taken mark is cleared and gold cars are removed unless
            // the player is driving one.
            if (goldTakenWeek >= 0 && goldTakenWeek != wk)
            {
                goldTakenWeek = -1;
                if (pcar == null || pcar.type != 15) cars.RemoveAll(c => c.type == 15);
            }
            // Outside the gold day, unclaimed gold cars other than the player's are removed.
            if (!GoldDay)
            {
                if (goldTakenWeek != wk) cars.RemoveAll(c => c.type == 15 && c != pcar);
                return;
            }
            PointF spot = GoldSpot();
            // The rumour is announced once per week, on the first gold-day tick.
            if (goldWeekSeen != wk)
            {
                goldWeekSeen = wk;
                Say("RUMEUR : la FIARA VOLAMENA (voiture en or) est garee aujourd'hui a " + w.Zone(spot.X, spot.Y) + " ! Etoile doree sur la carte (M).", Color.Gold);
            }
            if (goldTakenWeek == wk) return;
            bool there = false;
            foreach (Car c in cars)
            {
                if (c.type != 15) continue;
                there = true;
                // A gold car whose driver field is 2 marks the week as taken, which stops both
                // respawn and removal.
                if (c.driver == 2) goldTakenWeek = wk;
            }
            // A gold car spawns only when none exists and the player is within 640 px of the spot.
            if (!there && U.Dist(px, py, spot.X, spot.Y) < 640)
            {
                Car gold = new Car();
                gold.type = 15; gold.variant = 0; gold.driver = 0;
                gold.x = spot.X; gold.y = spot.Y; gold.ang = 0;
                gold.hp = CT[15].hp; gold.fuel = 100;
                cars.Add(gold);
            }
        }

        /// <summary>
        /// A gold car is kept while it is the player's car or the week has been marked taken.
        /// </summary>
        bool KeepGold(Car c) { return c.type == 15 && (c == pcar || goldTakenWeek == GoldWeek); }
    }
}
