/*
 * Drives the multiplayer menu and the UDP networking behind it. MultiInput and CodeOk turn menu
 * choices and keyboard entries into calls to NetHostStart, NetScan, NetJoin or JoinWorld, and
 * DrawMulti renders the same rows. NetOpen creates one non-blocking UDP socket, bound to port
 * 47777 for Wi-Fi broadcast or to any port for talking to the relay. NetTick, called each frame
 * with dt, drains incoming datagrams, refreshes relay hellos or broadcast targets, expires hosts
 * and peers, retries pending joins and sends our state at 15 Hz through NetSend and NetBroadcast.
 * Shared fields such as netSock, netOn, netRole, netSession, joinTarget and netRoom tie these
 * steps together, and NetStop resets them all.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GasyCity
{
    internal partial class Game
    {
        /// <summary>
        /// Starts or resumes play after a menu choice; it is also stored in onJoined, so
        /// JoinAccepted runs it once a join succeeds.
        /// </summary>
        private void PlayFromMenu()
        {
            menuPage = 0;
            if (!title) { paused = false; return; }          // already in a game
            // If the game has not started yet and AutoLoad returns true, nothing below runs.
            if (!started && AutoLoad()) return;
            title = false; paused = false;
            if (!started) { started = true; Say("Tonga soa eto Antananarivo ! (Bienvenue)", Color.Gold); }
            // Centres the camera on the player's car when driving, otherwise on the walking
            // position.
            camX = pcar != null ? pcar.x : px;
            camY = pcar != null ? pcar.y : py;
        }

        // ---------------------------------------------------------------
        //  Multijoueur en ligne : menu
        // ---------------------------------------------------------------
        void MultiInput()
        {
            // While the on-screen keyboard is open it takes all input; CodeOk applies what was
            // typed.
            if (kbOpen) { KeyboardInput(); return; }
            List<string> rows = MultiRows();
            // Adding rows.Count - 1 instead of subtracting 1 keeps the modulo non-negative, so
            // moving up from row 0 wraps to the last row.
            if (Hit(38)||Hit(87)||Hit(90)) mpSel = (mpSel + rows.Count - 1) % rows.Count;
            if (Hit(40)||Hit(83)) mpSel = (mpSel + 1) % rows.Count;
            // Clamps the selection when the row list has shrunk since the last frame, for example
            // after leaving a session.
            if (mpSel >= rows.Count) mpSel = rows.Count - 1;
            bool back = Hit(27) || Hit(8);
            // While a join is pending in the join list, the selection still moves but back and
            // confirm are ignored until NetTick accepts the join or times out.
            if (mpView == 1 && joinTarget != 0) return;     // connexion en cours
            if (back)
            {
                if (mpView == 0) { menuPage = 0; return; }
                // Leaving the join list without having joined closes the scanning socket quietly.
                if (mpView == 1 && !netOn) NetStop(true);
                mpView = 0; mpSel = 0; return;
            }
            // Only the three confirm keys go on; everything below acts on the selected row.
            if (!Hit(13) && !Hit(32) && !Hit(69)) return;
            // Rows are matched by their text prefix, so the strings from MultiRows must keep these
            // exact beginnings.
            string row = rows[mpSel];
            if (mpView == 0)
            {
                // JoinWorld only starts the scan; onJoined makes the game start once JoinAccepted
                // fires.
                if (row.StartsWith("Monde public")) { JoinWorld(); onJoined = () => PlayFromMenu(); mpView = 1; mpSel = 0; return; }
                // Switching between Wi-Fi and online is only allowed outside a session, and closes
                // any socket opened for the previous mode.
                if (row.StartsWith("Mode :")) { if (!netOn) { netOnline = !netOnline; NetStop(true); joinMsg = ""; } return; }
                // An online host needs a room code to share, so one is generated on first entry if
                // none exists.
                if (row.StartsWith("Heberger")) { mpView = 2; mpSel = 0; if (netOnline && netRoom == "") netRoom = NewRoomCode(); return; }
                // kbCode 4 marks the keyboard as typing a room code; CodeOk then scans for that
                // room.
                if (row.StartsWith("Rejoindre avec")) { roomInput = ""; kbCode = 4; kbChat = false; kbOpen = true; kbX = 0; kbY = 0; kbCaps = true; return; }
                // This check must stay after the "Rejoindre avec" one, because that row also
                // starts with "Rejoindre".
                if (row.StartsWith("Rejoindre")) { if (netOn) NetStop(); NetScan(); mpView = 1; mpSel = 0; return; }
                if (row.StartsWith("Quitter")) { NetStop(); mpSel = 0; return; }
                if (row.StartsWith("Mon equipe")) { netTeam = (netTeam + 1) % 3; return; }
                // In the main view the PvP toggles are announced to the session; in the host view
                // they change silently before the game starts.
                if (row.StartsWith("Mode PvP")) { pvpOn = !pvpOn; PvpAnnounce(); return; }
                if (row.StartsWith("Feu allie")) { friendlyFire = !friendlyFire; PvpAnnounce(); return; }
                if (row.StartsWith("Regles")) { return; }
                // Any other row, the back row, returns to the main menu page.
                menuPage = 0;                     // Retour
            }
            else if (mpView == 2)
            {
                if (row.StartsWith("Code de la partie")) { netRoom = NewRoomCode(); return; }
                // kbCode 1 edits the host password; CodeOk trims and upper-cases it.
                if (row.StartsWith("Mot de passe")) { kbCode = 1; kbChat = false; kbOpen = true; kbX = 0; kbY = 2; kbCaps = true; return; }
                if (row.StartsWith("Enlever")) { hostCode = ""; return; }
                if (row.StartsWith("Mode PvP")) { pvpOn = !pvpOn; return; }
                if (row.StartsWith("Feu allie")) { friendlyFire = !friendlyFire; return; }
                if (row.StartsWith("Mon equipe")) { netTeam = (netTeam + 1) % 3; return; }
                // Starts hosting and enters the game at once.
                if (row.StartsWith("Lancer")) { NetHostStart(); PlayFromMenu(); return; }
                mpView = 0; mpSel = 0;                  // Retour
            }
            else
            {
                var hosts = HostList();
                // Rows past the host count are treated as the back row.
                if (mpSel >= hosts.Count) { if (!netOn) NetStop(true); mpView = 0; mpSel = 0; return; }
                NetHost h = hosts[mpSel];
                joinPick = h.id;
                onJoined = () => PlayFromMenu();
                // A locked host asks for a password first (kbCode 2); CodeOk then calls NetJoin
                // with joinPick saved above.
                if (h.locked) { joinCode = ""; kbCode = 2; kbChat = false; kbOpen = true; kbX = 0; kbY = 2; kbCaps = true; }
                else NetJoin(h.id, "");
            }
        }

        /// <summary>
        /// Shows the PvP state locally and, when in a session with an open socket, also sends it as
        /// a chat packet.
        /// </summary>
        void PvpAnnounce()
        {
            string m = pvpOn
                ? "PvP ACTIVE par l'hote : feu allie " + (friendlyFire ? "ON" : "OFF")
                : "PvP desactive par l'hote.";
            Say(m, Color.Orange);
            if (netOn && netSock != null) SendChatPacket(m, true);
        }

        /// <summary>
        /// Applies the keyboard text according to kbCode; every branch leaves kbCode at 0, so the
        /// next keyboard prompt starts unassigned.
        /// </summary>
        void CodeOk()
        {
            // Both the host password and the typed join code are trimmed and upper-cased, so
            // letter case and stray spaces never cause a mismatch.
            if (kbCode == 1) hostCode = hostCode.Trim().ToUpper();
            else if (kbCode == 2) NetJoin(joinPick, joinCode.Trim().ToUpper());
            else if (kbCode == 3) { kbCode = 0; StartRedeem(redeemText); return; }
            else if (kbCode == 4)
            {
                kbCode = 0;
                string r = roomInput.Trim().ToUpper();
                // An empty room code cancels without touching the current connection.
                if (r == "") return;
                // Any active session is closed before netRoom changes, since netRoom also feeds
                // RelayRoomKey and InWorld.
                if (netOn) NetStop();
                netRoom = r; NetScan(); mpView = 1; mpSel = 0;
                return;
            }
            else if (kbCode == 5 || kbCode == 6) { int k = kbCode; kbCode = 0; VolaKbOk(k); return; }
            kbCode = 0;
        }

        /// <summary>
        /// Draws the panel centred in the area starting at dx with width dw; s scales every size, y
        /// is the panel top and dh the area height.
        /// </summary>
        void DrawMulti(Graphics g, float s, float dx, float dw, float y, float dh)
        {
            var rows = MultiRows();
            string head = mpView == 0 ? (netOnline ? "MULTIJOUEUR EN LIGNE" : "MULTIJOUEUR (meme Wi-Fi)")
                        : mpView == 2 ? "HEBERGER UNE PARTIE"
                        : (InWorld ? "MONDE PUBLIC" : "REJOINDRE UNE PARTIE");
            float box = 250 * s, bx = dx + dw / 2 - box / 2;
            // The height fits the header, the info line and every row at 15*s each, plus padding;
            // for 6 rows at s = 1 it is 9*15 + 18 = 153.
            float boxH = (rows.Count + 3) * 15 * s + 18 * s;
            using (var bk = new SolidBrush(Color.FromArgb(190, 8, 10, 14)))
                g.FillRectangle(bk, bx, y - 8 * s, box, boxH);
            using (var fr = new Pen(Color.FromArgb(160, 255, 220, 60), Math.Max(1, s)))
                g.DrawRectangle(fr, bx, y - 8 * s, box, boxH);
            Txt(g, head, fM, Color.Gold, dx + dw / 2, y - 4 * s, 1);
            // The (int)(gt * 2) % 3 term gives 1 to 3 trailing dots, changing every half second
            // while no host has been found; without a socket nothing is searching, so no line.
            string info = mpView == 0 ? "Tu es : " + NetMenuStatus()
                        + "   (nom : " + (netName != "" ? netName : ShownName()) + ")"
                        : mpView == 2 ? (netOnline ? "Donne le code " + netRoom + " a tes amis (meme version du jeu)."
                                                   : "Les autres te trouveront dans \"Rejoindre une partie\".")
                        : netSock == null ? "" : (InWorld ? netHosts.Count == 0 ? "Connexion au serveur" + new string('.', 1 + (int)(gt * 2) % 3)
                                                          : "Le monde tourne sur le serveur, meme quand tu n'es pas la."
                                   : netHosts.Count == 0 ? (netOnline ? "Recherche de la partie " + netRoom + " sur le serveur" : "Recherche des parties sur le Wi-Fi") + new string('.', 1 + (int)(gt * 2) % 3)
                                                          : netHosts.Count + " partie(s) trouvee(s)");
            Txt(g, info, fS, Color.Silver, dx + dw / 2, y + 9 * s, 1);
            float ry = y + 24 * s;
            for (int i = 0; i < rows.Count; i++)
            {
                // The highlight is hidden while the keyboard is open, since input goes to the
                // keyboard.
                bool sel = i == mpSel && !kbOpen;
                if (sel)
                {
                    using (var bf = new SolidBrush(Color.FromArgb(170, 200, 40, 30)))
                        g.FillRectangle(bf, bx + 8 * s, ry - 1 * s, box - 16 * s, 13 * s);
                    using (var pr = new Pen(Color.FromArgb(255, 220, 60), Math.Max(1, s)))
                        g.DrawRectangle(pr, bx + 8 * s, ry - 1 * s, box - 16 * s, 13 * s);
                }
                Txt(g, rows[i], fS, sel ? Color.FromArgb(255, 240, 160) : Color.White,
                    dx + dw / 2, ry + 1 * s, 1);
                ry += 15 * s;
            }
            // Light blue means a join is in progress, salmon a status or error message.
            if (joinMsg != "")
                Txt(g, joinMsg, fS, joinTarget != 0 ? Color.LightSkyBlue : Color.Salmon,
                    dx + dw / 2, ry + 4 * s, 1);
            if (kbOpen) DrawKeyboard(g, s, (int)dx, (int)(y - 100 * s), (int)dw, (int)dh);
            else Txt(g, "Haut/Bas : choisir    E / ENTREE : valider    Echap : retour", fS, Color.Silver,
                    dx + dw / 2, y + dh - 118 * s, 1);
        }

        // Code partie + mdp hote : code = ASCII, mdp = hash+1 (jamais 0).
        static int CodeHash(string code, int hostId)
        {
            // Mixes the host id with each character, wrapping on overflow; for hostId 1 and code
            // "A" (char 65): h = 8, then 8*131 + 65 = 1113, already odd, so 1113. The same code
            // gives different values for different hosts.
            int h = 7 + hostId;
            foreach (char ch in code) h = h * 131 + ch;
            return code == "" ? 0 : (h | 1);
        }

        // ------------------------------------------------------------------
        //  Le MONDE PUBLIC : un seul monde, meme code pour tout le monde
        // ------------------------------------------------------------------
        /// <summary>Le serveur fait vivre le monde ; nous sommes un client invite.</summary>
        public bool InWorld { get { return netOnline && netRoom == WORLD_ROOM; } }

        /// <summary>Entre dans le monde public : se branche au MEME monde que tout
        /// le monde, meme code, meme communaute.</summary>
        public void JoinWorld()
        {
            // A quiet stop drops any previous session or scan before switching to the world room.
            if (netOn) NetStop(true);
            netOnline = true;
            netRoom = WORLD_ROOM;
            joinMsg = "";
            NetScan();                                   // reveille l'ecoute du serveur
            // Without a socket the connection could not start; the reason stays shown.
            if (netSock == null) { if (joinMsg == "") joinMsg = "Serveur en ligne injoignable. Verifie ta connexion internet."; return; }
            // worldJoin makes NetTick join the first host that appears, without a choice in the
            // list.
            worldJoin = true;
            joinMsg = "Connexion au monde public...";
        }

        string RelayRoomKey()
        {
            // The prefix is part of the room key sent to the relay, so only clients sending the
            // same prefix share a room.
            return "v57:" + netRoom;
        }
        static string RelayAddress()
        {
            // A serveur.txt next to the executable overrides the built-in RelayHost; read errors
            // keep the built-in value, and an empty file yields "", which NetOpen reports as not
            // configured.
            string a = RelayHost;
            try
            {
                string file = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "serveur.txt");
                if (System.IO.File.Exists(file)) a = System.IO.File.ReadAllText(file).Trim();
            }
            catch { }
            return a;
        }

        void RelayTick(float dt)
        {
            relayHelloT -= dt;
            if (relayHelloT <= 0)
            {
                // Once the relay reports state 1, hellos slow to every 2 s; in any other state
                // they repeat every 0.5 s.
                relayHelloT = relayState == 1 ? 2.0f : 0.5f;     // bonjour : frequent tant qu'on cherche
                var ms = new System.IO.MemoryStream();
                var w = new System.IO.BinaryWriter(ms);
                // The hello carries the room key, name, device, platform, version and network
                // fields in this order; a failed send is ignored and retried on the next interval.
                w.Write(RelayHello);
                w.Write(netId);
                w.Write(RelayRoomKey());
                w.Write(NetShownName());
                w.Write(DeviceLabel());
                w.Write(PlatformLabel());
                w.Write(VERSION);
                w.Write(DeviceId());                          // appareil physique
                w.Write(NetworkLabel());                      // wifi/ethernet si dispo
                w.Flush();
                try { netSock.SendTo(ms.ToArray(), relayEp); } catch { }
            }
            // relayWait counts seconds since the last valid relay reply; RelayRead resets it, and
            // after 6 s without one the state becomes 4 and the warning is set once.
            relayWait += dt;
            if (relayWait > 6 && relayState != 4)
            {
                relayState = 4;
                joinMsg = "Serveur en ligne injoignable. Verifie ta connexion internet.";
            }
        }

        void RelayRead(byte[] b, int len)
        {
            // Replies shorter than 6 bytes or with another type byte are dropped and do not reset
            // relayWait.
            if (len < 6 || b[2] != 65) return;        // on n'attend que les 'OA'
            relayWait = 0;
            // Byte 5 holds the relay's count and byte 4 its state code.
            relayCount = b[5];
            int st = b[4];
            // Messages are set only on a state change, so a repeated state does not overwrite
            // other text; going from 4 back to 1 clears the unreachable warning.
            if (st != relayState)
            {
                if (st == 1 && relayState == 4) joinMsg = "";
                if (st == 2) joinMsg = "Le serveur est plein, reessaie plus tard.";
                if (st == 3) joinMsg = "Cette partie est pleine (32 joueurs).";
            }
            relayState = st;
            // State 5 is checked on every reply, not only on change, and closes the socket quietly
            // before telling the player.
            if (st == 5) { NetStop(true); joinMsg = "Tu es banni du multijoueur en ligne."; Say("Tu es banni du multijoueur en ligne.", Color.OrangeRed); }
        }

        static string DeviceLabel()
        {
            // Gives for example "PC 64 bits, 8 coeurs".
            return "PC " + (Environment.Is64BitOperatingSystem ? "64 bits" : "32 bits") + ", "
                 + Environment.ProcessorCount + " coeurs";
        }
        static string PlatformLabel()
        {
            try
            {
                using (var k = Microsoft.Win32.Registry.LocalMachine.OpenSubKey(
                    @"SOFTWARE\Microsoft\Windows NT\CurrentVersion"))
                {
                    // Missing values fall back to "Windows" and build 0; a missing registry key
                    // throws and is caught below, also giving "Windows".
                    string name = k.GetValue("ProductName") as string ?? "Windows";
                    int build; int.TryParse(k.GetValue("CurrentBuildNumber") as string ?? "0", out build);
                    // A build of 22000 or above relabels a "Windows 10" product name as Windows
                    // 11.
                    if (build >= 22000) name = name.Replace("Windows 10", "Windows 11");
                    return name;
                }
            }
            catch { return "Windows"; }
        }

        public string OnlineLabel()
        {
            return netOnline ? "En ligne (Internet)" : "Wi-Fi local";
        }

        /// <summary>
        /// Opens the socket once; later calls return true at once while netSock exists, so changing
        /// mode needs NetStop first.
        /// </summary>
        bool NetOpen()
        {
            if (netSock != null) return true;
            NetworkLabel();
            try
            {
                // (hash & 0x7FFFFFFF) | 1 gives a positive odd id, never 0, which keeps it apart
                // from the 0 used for no session or no join target.
                if (netId == 0) netId = Guid.NewGuid().GetHashCode() & 0x7FFFFFFF | 1;
                // The default name uses the last three digits, e.g. netId 123457 gives
                // "Joueur-457".
                if (netName == "") netName = "Joueur-" + (netId % 1000).ToString("000");
                if (netOnline)
                {
                    string relayHost = RelayAddress();  // serveur.txt puis RelayHost integre
                    if (relayHost == "") { Say("Le serveur en ligne n'est pas encore configure.", Color.OrangeRed); joinMsg = "Serveur en ligne pas encore configure."; return false; }
                    System.Net.IPAddress ip;
                    // A host name resolves to its first IPv4 address; none found throws, and the
                    // catch below shows the message and leaves netSock null.
                    if (!System.Net.IPAddress.TryParse(relayHost, out ip))
                    {
                        ip = null;
                        foreach (var a in System.Net.Dns.GetHostAddresses(relayHost))
                            if (a.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork) { ip = a; break; }
                        if (ip == null) throw new Exception("adresse du serveur introuvable");
                    }
                    // The relay is addressed on port 47777, the same number the LAN mode binds
                    // locally.
                    relayEp = new System.Net.IPEndPoint(ip, 47777);
                    var s = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork,
                                                          System.Net.Sockets.SocketType.Dgram,
                                                          System.Net.Sockets.ProtocolType.Udp);
                    s.Blocking = false;
                    // Online, any local port works because the relay replies to the address the
                    // packets came from.
                    s.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0));
                    // A failure of this socket control call is ignored.
                    try { s.IOControl(unchecked((int)0x9800000C), new byte[] { 0 }, null); } catch { }
                    netSock = s;
                    // Zeroing the timers makes RelayTick send a hello on the next tick and
                    // restarts the 6 s timeout.
                    relayState = 0; relayWait = 0; relayHelloT = 0; relayCount = 0;
                }
                else
                {
                    var s = new System.Net.Sockets.Socket(System.Net.Sockets.AddressFamily.InterNetwork,
                                                          System.Net.Sockets.SocketType.Dgram,
                                                          System.Net.Sockets.ProtocolType.Udp);
                    // ReuseAddress lets the bind on 47777 succeed even when another socket already
                    // uses the port, and broadcast must be enabled to send to the subnet
                    // addresses.
                    s.SetSocketOption(System.Net.Sockets.SocketOptionLevel.Socket,
                                      System.Net.Sockets.SocketOptionName.ReuseAddress, true);
                    s.EnableBroadcast = true;
                    s.Blocking = false;
                    s.Bind(new System.Net.IPEndPoint(System.Net.IPAddress.Any, 47777));
                    netSock = s;
                    // The broadcast list is filled now; netIfT at 0 makes NetTick refresh it on
                    // its next call and then every 10 s.
                    netIfT = 0;
                    NetFindBroadcasts();
                }
                return true;
            }
            catch (Exception e) { Say("Multijoueur impossible : " + e.Message, Color.OrangeRed); netSock = null; return false; }
        }

        /// <summary>Heberge : on devient hote. En ligne, l'annonce part chez le serveur.</summary>
        public void NetHostStart()
        {
            // Hosting always starts from a freshly opened socket.
            NetStop(true);
            if (!NetOpen()) return;
            // As host our own id becomes the session id, and scanning stops.
            netRole = 1; netSession = netId; netOn = true; netScan = false;
            hostMembers.Clear();
            Say("Tu heberges la partie \"" + netName + "\"" + (hostCode != "" ? " (avec mot de passe)" : "") + ".", Color.LightSkyBlue);
            if (netOnline) Say("Partie EN LIGNE - donne ce code a tes amis : " + netRoom, Color.Gold);
            else Say("Les autres choisissent \"Rejoindre une partie\" sur le meme Wi-Fi.", Color.LightSkyBlue);
        }

        public static string NewRoomCode()
        {
            // Gives a five-digit code from 10000 to 99999; a new Random per call is seeded from
            // the clock.
            return new Random().Next(10000, 100000).ToString();
        }

        /// <summary>Cherche les parties : sur le Wi-Fi, ou sur le serveur en ligne.</summary>
        public void NetScan()
        {
            // Does nothing during an active session; stale hosts and join state are cleared so a
            // new scan starts empty.
            if (netOn) return;
            if (!NetOpen()) return;
            netScan = true;
            netHosts.Clear(); joinTarget = 0; joinMsg = "";
        }
        /// <summary>Rejoint la partie de l'hote (code si necessaire).</summary>
        public void NetJoin(int hostId, string code)
        {
            // Only records the target; NetTick sends the request every 0.5 s and gives up after 5
            // s.
            if (!NetOpen()) return;
            joinTarget = hostId; joinHash = CodeHash(code, hostId);
            joinT = 5; joinResend = 0;
            NetHost h; joinMsg = "Connexion a la partie de "
                + (netHosts.TryGetValue(hostId, out h) ? h.name : "?") + "...";
        }

        /// <summary>
        /// Switches to the client role with the host id as session; peers and members are cleared
        /// so only the new session fills them.
        /// </summary>
        void JoinAccepted(int hostId)
        {
            NetHost h; string name = netHosts.TryGetValue(hostId, out h) ? h.name : "l'hote";
            netRole = 2; netSession = hostId; netOn = true; netScan = false;
            joinTarget = 0; joinMsg = ""; worldJoin = false;
            netPeers.Clear(); sessMembers.Clear();
            if (!InWorld) Say("Tu as rejoint la partie de " + name + " !", Color.LightSkyBlue);
            // onJoined is cleared before it runs so a second acceptance cannot start the game
            // twice.
            if (onJoined != null) { Action a = onJoined; onJoined = null; a(); }
        }

        public void NetStop() { NetStop(false); }

        void NetStop(bool quiet)
        {
            // A non-zero pasOf is cleared and the walking position moved 14 units on the way out.
            if (pasOf != 0) { pasOf = 0; py += 14f; }
            bool was = netOn;
            // ProfileLeave runs while the socket is still open, before the final packet.
            if (netOn && InWorld) ProfileLeave();            // sauvegarde d'abord
            if (netSock != null)
            {
                // A last state packet with the bye flag goes out before closing; errors are
                // swallowed so the reset below always happens.
                if (netOn) try { NetSend(true); } catch { }
                try { netSock.Close(); } catch { }
            }
            netSock = null; netOn = false; netScan = false; netRole = 0; netSession = 0;
            joinTarget = 0; relayState = 0; worldJoin = false;
            // Each peer's parked car is dropped before the peer list is cleared.
            foreach (var p in netPeers.Values) DropParked(p);
            netPeers.Clear(); netHosts.Clear(); hostMembers.Clear(); sessMembers.Clear();
            // was holds netOn from before the reset, so the message only appears when a session
            // actually ended.
            if (was && !quiet) Say(netOnline ? "Multijoueur en ligne desactive." : "Multijoueur LAN desactive.", Color.Silver);
        }

        void NetFindBroadcasts()
        {
            // The list is rebuilt from scratch, always starting with the limited broadcast
            // address.
            netBcast.Clear();
            netBcast.Add(new System.Net.IPEndPoint(System.Net.IPAddress.Broadcast, 47777));
            try
            {
                foreach (var nic in System.Net.NetworkInformation.NetworkInterface.GetAllNetworkInterfaces())
                {
                    if (nic.OperationalStatus != System.Net.NetworkInformation.OperationalStatus.Up) continue;
                    if (nic.NetworkInterfaceType == System.Net.NetworkInformation.NetworkInterfaceType.Loopback) continue;
                    foreach (var ua in nic.GetIPProperties().UnicastAddresses)
                    {
                        if (ua.Address.AddressFamily != System.Net.Sockets.AddressFamily.InterNetwork) continue;
                        if (ua.IPv4Mask == null) continue;
                        byte[] ip = ua.Address.GetAddressBytes(), mask = ua.IPv4Mask.GetAddressBytes();
                        if (mask[0] == 0) mask = new byte[] { 255, 255, 255, 0 };   // repli reseau de classe C
                        byte[] b = new byte[4];
                        for (int i = 0; i < 4; i++) b[i] = (byte)(ip[i] | (~mask[i] & 0xFF));
                        var ep = new System.Net.IPEndPoint(new System.Net.IPAddress(b), 47777);
                        bool dup = false;
                        // Adapters on the same subnet give the same endpoint, which is added only
                        // once.
                        foreach (var e in netBcast) if (e.Equals(ep)) dup = true;
                        if (!dup) netBcast.Add(ep);
                    }
                }
            }
            catch { }
            // If no adapter gave an address, a fixed endpoint is added so there are always at
            // least two targets.
            if (netBcast.Count == 1) netBcast.Add(new System.Net.IPEndPoint(
                                                  new System.Net.IPAddress(new byte[] { 192, 168, 43, 255 }), 47777));
        }

        void NetBroadcast(byte[] data, System.Net.IPEndPoint extra)
        {
            // Online, each packet is sent once to the relay, and nothing goes out until relayEp is
            // set.
            if (netOnline)
            {   // en ligne : tout part au serveur, qui diffuse a la partie
                if (relayEp != null) try { netSock.SendTo(data, relayEp); NetCountTx(data.Length); } catch { }
                return;
            }
            // On LAN a packet goes to every broadcast endpoint, every known peer and extra, so a
            // peer can receive several copies; each copy is counted in NetCountTx.
            foreach (var ep in netBcast) try { netSock.SendTo(data, ep); NetCountTx(data.Length); } catch { }
            foreach (var p in netPeers.Values)                   // meilleure connaissance : unicast direct
            {
                if (p.ep != null) try { netSock.SendTo(data, p.ep); NetCountTx(data.Length); } catch { }
            }
            if (extra != null) try { netSock.SendTo(data, extra); NetCountTx(data.Length); } catch { }
        }

        void NetTick(float dt)
        {
            if (netSock == null) return;
            try
            {
                // At most 64 datagrams per frame are read; netSock is checked each time because
                // NetRead can close it.
                for (int loops = 0; loops < 64 && netSock != null && netSock.Available > 0; loops++)
                {
                    // The endpoint is reset per packet; ReceiveFrom fills in the sender.
                    System.Net.EndPoint ep = new System.Net.IPEndPoint(System.Net.IPAddress.Any, 0);
                    int n = netSock.ReceiveFrom(netRx, ref ep);
                    NetCountRx(n);
                    NetRead(netRx, n, (System.Net.IPEndPoint)ep);
                }
            }
            catch (System.Net.Sockets.SocketException) { }
            catch (Exception e) { Program.Log(e); }
            // NetRead may have stopped networking while packets were drained.
            if (netSock == null) return;
            NetStatsTick(dt);
            if (netOnline) RelayTick(dt);
            else
            {
                netIfT -= dt;
                if (netIfT <= 0) { netIfT = 10; NetFindBroadcasts(); }   // adaptateur Wi-Fi qui se reveille
            }

            // les parties qui ne repondent plus disparaissent de la liste
            var gone = new List<int>();
            // Hosts silent for more than 4 s are removed; ids are collected first because a
            // Dictionary cannot change during enumeration.
            foreach (var h in netHosts.Values) { h.seen += dt; if (h.seen > 4) gone.Add(h.id); }
            foreach (var id in gone) netHosts.Remove(id);

            // Le monde public : des que le serveur est trouve, on se rend chez lui
            if (worldJoin && !netOn && joinTarget == 0)
                foreach (var h in netHosts.Values) { NetJoin(h.id, ""); joinMsg = "Entree dans le monde public..."; break; }

            // on frappe a la porte de la partie choisie
            if (joinTarget != 0)
            {
                joinT -= dt; joinResend -= dt;
                if (joinResend <= 0)
                {
                    joinResend = 0.5f;
                    var ms = new System.IO.MemoryStream();
                    var w = new System.IO.BinaryWriter(ms);
                    w.Write(JoinMagic); w.Write(netId); w.Write(joinTarget); w.Write(joinHash); w.Write(netName);
                    w.Flush();
                    // The request is broadcast and, if the target is in the host list, also sent
                    // straight to its endpoint.
                    NetHost h; NetBroadcast(ms.ToArray(), netHosts.TryGetValue(joinTarget, out h) ? h.ep : null);
                }
                // After 5 s without acceptance the attempt ends; with worldJoin still set, the
                // next tick retries if the host is still listed.
                if (joinT <= 0) { joinTarget = 0; joinMsg = "L'hote ne repond pas. Reessaie."; }
            }

            // Outside a session drops are cleared and no state is sent.
            if (!netOn) { netDrops.Clear(); return; }
            DropTick(dt);
            netSendT -= dt;
            if (netSendT <= 0)
            {
                // State goes out 15 times per second.
                netSendT = 1f / 15f;
                try { NetSend(false); } catch { }
            }

            // hote disparu => on quitte la partie et on s'en va
            if (netRole == 2)
            {
                NetPlayer hostP;
                // As a client, 8 s without the host in netPeers ends the session; netAnnT resets
                // while the host is present.
                if (!netPeers.TryGetValue(netSession, out hostP))
                {
                    netAnnT += dt;
                    if (netAnnT > 8) { bool wld = InWorld; NetStop(true); Say(wld ? "Le monde public ne repond plus (serveur coupe ?)." : "L'hote a ferme la partie.", Color.Orange); return; }
                }
                else netAnnT = 0;
            }

            // les camarades muets disparaissent
            var dead = new List<int>();
            foreach (var p in netPeers.Values)
            {
                p.seen += dt;
                // Peers silent for more than 5 s are collected for removal; the rest are smoothed
                // toward their targets.
                if (p.seen > 5) { dead.Add(p.id); continue; }
                // The target moves on with the last velocity so motion continues between packets.
                p.tx += p.vx * dt; p.ty += p.vy * dt;            // av. predictive
                // At dt = 1/60, k is about 0.23, so the shown position closes about a quarter of
                // the gap per frame; k is capped at 1 for long frames.
                float k = Math.Min(1f, dt * 14f);
                float dx = p.tx - p.x, dy = p.ty - p.y;
                // A gap over 200 units snaps at once instead of sliding across the map.
                if (dx * dx + dy * dy > 200 * 200) { p.x = p.tx; p.y = p.ty; }
                else { p.x += dx * k; p.y += dy * k; }
                // The difference is wrapped into -π..π so rotation takes the short way; from 3.0
                // to -3.0 the raw -6.0 becomes about 0.28.
                float da = p.tang - p.ang;
                while (da > (float)Math.PI) da -= (float)(Math.PI * 2);
                while (da < -(float)Math.PI) da += (float)(Math.PI * 2);
                p.ang += da * k;
                if (p.moving) p.anim += dt * 8; else p.anim = 0;
                // dix and diy ease toward ix and iy with the same factor.
                p.dix += (p.ix - p.dix) * k; p.diy += (p.iy - p.diy) * k;
            }
            foreach (var id in dead)
            {
                // Bots leave without a message.
                if (!IsBot(netPeers[id])) Say(netPeers[id].name + " a quitte la partie.", Color.Silver);
                DropParked(netPeers[id]);
                netPeers.Remove(id);
                if (netRole == 1) hostMembers.Remove(id);
                // Losing the host stops networking, and the loop breaks because NetStop has
                // cleared netPeers.
                if (netRole == 2 && id == netSession) { bool wld = InWorld; NetStop(true); Say(wld ? "Le monde public ne repond plus (serveur coupe ?)." : "L'hote a ferme la partie.", Color.Orange); break; }
            }
        }

        /// <summary>
        /// The order of writes below forms the packet layout; reordering or inserting a field
        /// changes what every peer decodes.
        /// </summary>
        void NetSend(bool bye)
        {
            var ms = new System.IO.MemoryStream();
            var w = new System.IO.BinaryWriter(ms);
            w.Write(NetMagic);
            w.Write(netId);
            w.Write(bye);
            w.Write((byte)netRole);
            w.Write(netSession);
            w.Write(NetShownName());
            // cache / gare : personne ne vous voit sur la carte ni dans les rues
            bool hidden = title || inside != null || (rideState == 2 && pcar == null) || pasOf != 0;
            w.Write(hidden);
            Car mc = pcar;
            w.Write(mc != null ? mc.x : px);
            w.Write(mc != null ? mc.y : py);
            // Velocity comes from the car's angle and speed, and is zero on foot.
            w.Write(mc != null ? (float)Math.Cos(mc.ang) * mc.spd : 0);
            w.Write(mc != null ? (float)Math.Sin(mc.ang) * mc.spd : 0);
            w.Write(pdir);
            w.Write(panim > 0);
            w.Write(punchT > 0.12f);
            w.Write(curW);
            w.Write(mc != null ? mc.type : -1);
            w.Write(mc != null ? mc.variant : 0);
            w.Write(mc != null ? mc.ang : 0f);
            // In a car its altitude is sent, on foot jetAlt.
            w.Write(mc != null ? mc.alt : jetAlt);
            w.Write((int)health);
            // The look count is written as a byte, and each entry is cut to a byte.
            w.Write((byte)look.Length);
            foreach (int l in look) w.Write((byte)l);
            // voiture abandonnee
            Car lc = (mc == null && lastCar != null && !lastCar.wreck && !lastCar.netGhost
                     && cars.Contains(lastCar)) ? lastCar : null;
            // The car fields follow only when the flag is true, so the layout depends on it.
            w.Write(lc != null);
            if (lc != null) { w.Write((byte)lc.type); w.Write((byte)lc.variant); w.Write(lc.x); w.Write(lc.y); w.Write(lc.ang); }
            // An inside with no building counts as not inside.
            bool ins = inside != null && !title && inside.b != null;
            w.Write(ins);
            if (ins) { w.Write(inside.b.id); w.Write(inside.name ?? ""); w.Write(ipx); w.Write(ipy); }
            // Only the host adds the lock flag, world time, up to 30 member ids and the PvP rules.
            if (netRole == 1)
            {
                w.Write(hostCode != "");                      // la partie est verrouillee par un mot de passe
                w.Write(time); w.Write(day);                 // l'hote donne l'heure du monde
                // The count is capped at 30 like the loop below, so count and ids always agree.
                w.Write((byte)Math.Min(30, hostMembers.Count));
                int k = 0;
                foreach (int id in hostMembers) { if (k++ >= 30) break; w.Write(id); }
                w.Write(pvpOn);
                w.Write(friendlyFire);
            }
            // The team and the fields after it follow the host block and are always sent.
            w.Write((byte)netTeam);                              // notre equipe PvP (0 libre)
            w.Write(sleepWait);
            w.Write(pasOf);
            w.Flush();
            NetBroadcast(ms.ToArray(), null);
        }
    }
}
