/*
 * Holds small records for chat and journal lines, a job catalogue that maps each job id to French
 * and Malagasy names through one shared index, a bitmap header struct, and a repair step that
 * restores a car's health and then posts a chat line.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using System.Drawing;
using System.Drawing.Imaging;

namespace GasyCity {
    // ---------- chat/journal entities ----------
    class ChatLine { public string who; public string text; public float t; public bool me; public bool sys; }
    class JLine { public string time; public string who; public string text; public int kind; }

    // ---------- jobs ----------
    static class JB {
        /// <summary>
        /// Each id is the index into Name and Mg, so reordering ids or array entries mismatches
        /// names.
        /// </summary>
        public const int FERMIER = 0, ELEVEUR = 1, PECHEUR = 2, COMMERCANT = 3, FONCTIONNAIRE = 4, BANQUIER = 5,
            CHAUFFEUR = 6, MEDECIN = 7, MECANO = 8, PROF = 9, ETUDIANT = 10, GUIDE = 11, DOCKER = 12, TOURISTE = 13,
            EMPLOYE = 14, MARCHAND = 15, POMPISTE = 16;
        /// <summary>
        /// Must equal the length of both name arrays.
        /// </summary>
        public const int N = 17;
        public static string[] Name = { "Fermier", "Eleveur de zebus", "Pecheur", "Commercant", "Fonctionnaire", "Banquier",
            "Chauffeur de taxi", "Medecin", "Mecanicien", "Enseignant", "Etudiant", "Guide touristique", "Docker",
            "Touriste", "Employe de Cencotrincs", "Marchand du marche", "Pompiste" };
        public static string[] Mg = { "Mpamboly", "Mpiompy", "Mpanjono", "Mpivarotra", "Mpiasam-panjakana", "Mpiasan'ny banky", "Mpamily taxi", "Dokotera", "Mpanamboatra fiara", "Mpampianatra", "Mpianatra", "Mpitari-dalana", "Mpitondra entana", "Mpizahatany", "Mpiasa", "Mpivarotra", "Mpivarotra lasantsy" };
    }
    partial class Game {
        // ---------- tap zones ----------
        struct TapZ { public System.Drawing.RectangleF r; public Action a; }
        /// <summary>
        /// Field order and sizes follow the Windows BITMAPINFOHEADER.
        /// </summary>
        struct BMIH { public int biSize; public int biWidth; public int biHeight; public short biPlanes; public short biBitCount; public int biCompression; public int biSizeImage; public int biXPelsPerMeter; public int biYPelsPerMeter; public int biClrUsed; public int biClrImportant; }
        /// <summary>The game and the mechanic a RepairJob reports through.</summary>
        private sealed class RepairTalk { public Game game; public Ped p; }
        private sealed class RepairJob {
            public Game.RepairTalk talk;
            public Car c;
            public RepairJob() {
            }
            /// <summary>
            /// talk and c must be assigned first; the result is always true.
            /// </summary>
            public bool Repair() {
                // Restores full health by copying the base hp held in CT for this car's type.
                c.hp = CT[c.type].hp;
                talk.game.Say(string.Concat(talk.p.pname, " : \"Vita ! Mandeha tsara izao.\""), System.Drawing.Color.LightGreen);
                return true;
            }
        }
    }
}
