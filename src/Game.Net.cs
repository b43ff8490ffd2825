/*
 * Builds the text rows of the multiplayer menu from the current network state and lists known
 * hosts. mpView 0 is the main page, 2 the host setup page, and any other value the host browser.
 * The rows are rebuilt on every call, so their number and order change with netOn, netRole, pvpOn
 * and hostCode.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace GasyCity { partial class Game {
    public int NetId { get { return netId; } }

    // ================= ECRAN MULTIJOUEUR (MENU) ===================
    public void OpenMulti() { menuPage = 5; mpView = 0; mpSel = 0; }
    List<string> MultiRows() {
        var rows = new List<string>();
        if (mpView == 0) {
            if (!netOn || !InWorld) rows.Add("Monde public (serveur, ouvert 24h/24)");
            rows.Add("Mode : " + OnlineLabel() + (netOn ? "" : "   (changer)"));
            rows.Add(netOnline ? "Heberger une partie en ligne" : "Heberger une partie");
            rows.Add(netOnline ? "Rejoindre avec un code" : "Rejoindre une partie");
            rows.Add("Mon equipe : " + TeamName[netTeam]);
            // netRole 1 gets editable PvP toggles; netRole 2 sees only a summary of the host's or
            // server's rules.
            if (netRole == 1) { rows.Add("Mode PvP : " + (pvpOn ? "ON" : "OFF")); if (pvpOn) rows.Add("Feu allie : " + (friendlyFire ? "ON" : "OFF")); }
            else if (netRole == 2) rows.Add((InWorld ? "Regles du serveur : " : "Regles de l'hote : ") + (pvpOn ? "PvP, feu allie " + (friendlyFire ? "ON" : "OFF") : "pas de PvP"));
            if (netOn) rows.Add("Quitter le multijoueur");
            rows.Add("Retour");
        } else if (mpView == 2) {
            if (netOnline) rows.Add("Code de la partie : " + netRoom + "   (nouveau code)");
            rows.Add("Mot de passe : " + (hostCode == "" ? "aucun (partie ouverte)" : hostCode));
            if (hostCode != "") rows.Add("Enlever le mot de passe");
            rows.Add("Mode PvP : " + (pvpOn ? "ON (les joueurs peuvent se tirer dessus)" : "OFF (cooperation)"));
            if (pvpOn) rows.Add("Feu allie : " + (friendlyFire ? "ON (on peut blesser son equipe)" : "OFF (equipe protegee)"));
            rows.Add("Mon equipe : " + TeamName[netTeam]);
            rows.Add("Lancer la partie (je suis l'hote)");
            rows.Add("Retour");
        } else {
            // In the world view the count is players − 1 and turns plural from three players:
            // players = 3 shows "2 joueurs".
            if (InWorld) foreach (var h in HostList()) rows.Add(h.name + "  (" + (h.players - 1) + " joueur" + (h.players > 2 ? "s" : "") + " en ligne)");
            else foreach (var h in HostList()) rows.Add("Partie de " + h.name + "  (" + h.players + " joueur" + (h.players > 1 ? "s" : "") + ")" + (h.locked ? "  [mot de passe]" : ""));
            rows.Add("Retour");
        }
        return rows;
    }
    /// <summary>
    /// Copies netHosts and sorts the copy by name with ordinal comparison, so rows keep a fixed
    /// order whatever the dictionary order.
    /// </summary>
    List<NetHost> HostList() {
        var l = new List<NetHost>(netHosts.Values);
        l.Sort((a, b) => string.Compare(a.name, b.name, StringComparison.Ordinal));
        return l;
    }
}}
