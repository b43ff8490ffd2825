/*
 * Draws the 16-pixel map tiles, keeps the player's name and appearance in a two-line profile file,
 * and runs the appearance editor with its on-screen keyboard and the F3 timing display. OpenCustom
 * takes copies of look and playerName, and CloseCustom(false) puts them back. Each frame,
 * CustomInput reads keys and hands control to KeyboardInput while kbOpen is set, and DrawCustom
 * then draws the editor from the same shared fields. The keyboard writes into whichever text field
 * kbCode and kbChat select, through KbText. The Dbg begin/end pairs must bracket each update and
 * each render.
 */
using System;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Drawing.Imaging;
using System.IO;

namespace GasyCity
{
    partial class Game
    {
        /// <summary>
        /// Draws one tile of type t with its top-left corner at (x, y), built only from FillR
        /// rectangles inside a 16 by 16 cell. An unknown type draws nothing. Type 8 has no
        /// background fill, so it appears over whatever was drawn there first.
        /// </summary>
        private void DrawBlock(int t, int x, int y)
        {
            switch (t)
            {
                case 1: // dock
                    FillR(x, y, 16, 16, U.C(150, 98, 52));
                    FillR(x, y, 16, 3, U.C(190, 135, 80));
                    // The loop draws plank seams at rows y+6 and y+11; the next step, 16, ends the
                    // loop.
                    for (int a = 6; a < 16; a += 5) FillR(x, y + a, 16, 1, U.C(105, 66, 34));
                    FillR(x + 5, y + 3, 1, 3, U.C(105, 66, 34));
                    FillR(x + 11, y + 8, 1, 3, U.C(105, 66, 34));
                    break;
                case 2: // mur de briques
                    FillR(x, y, 16, 16, U.C(176, 72, 48));
                    FillR(x, y, 16, 3, U.C(214, 120, 90));
                    for (int b = 0; b < 4; b++)
                    {
                        // Each of the four brick courses ends in a mortar line at ly: courses 0 to
                        // 3 give y+5, y+8, y+11 and y+14.
                        int ly = y + 3 + b * 3 + 2;
                        FillR(x, ly, 16, 1, U.C(220, 205, 180));
                        // Vertical joints fill the two rows above the mortar line. Even courses
                        // start at j=0 (joints at 0 and 8) and odd courses at j=4 (joints at 4 and
                        // 12), so the bricks are staggered.
                        for (int j = (b & 1) * 4; j < 16; j += 8) FillR(x + j, ly - 2, 1, 2, U.C(220, 205, 180));
                    }
                    break;
                case 3: // dallage
                    FillR(x, y, 16, 16, U.C(222, 206, 170));
                    FillR(x + 7, y, 1, 16, U.C(190, 172, 136));
                    FillR(x, y + 7, 16, 1, U.C(190, 172, 136));
                    break;
                case 4: // porte en bois
                    FillR(x, y, 16, 16, U.C(222, 206, 170));
                    FillR(x + 2, y, 12, 16, U.C(120, 70, 30));
                    FillR(x + 3, y + 1, 10, 14, U.C(160, 98, 44));
                    FillR(x + 10, y + 8, 2, 2, U.C(250, 210, 80)); // poignee
                    break;
                case 5: // fenetre
                    FillR(x, y, 16, 16, U.C(150, 98, 52));
                    FillR(x + 2, y + 3, 12, 11, U.C(120, 190, 235));
                    FillR(x + 7, y + 3, 2, 11, U.C(150, 98, 52));
                    FillR(x + 2, y + 8, 12, 1, U.C(150, 98, 52));
                    FillR(x + 3, y + 4, 3, 2, U.C(220, 245, 255));
                    break;
                case 6: // boutique: toit blanc + enseigne rouge
                    FillR(x, y, 16, 16, U.C(222, 206, 170));       // trottoir
                    FillR(x + 1, y + 1, 14, 14, U.C(110, 70, 40)); // fondation (outour marron)
                    FillR(x + 2, y + 2, 12, 4, U.C(245, 245, 240));  // toit blanc
                    FillR(x + 2, y + 6, 12, 8, U.C(200, 40, 50));   // enseigne rouge
                    FillR(x + 2, y + 9, 12, 1, U.C(160, 25, 35));   // separateur
                    break;
                case 7: // etal en bois
                    FillR(x, y, 16, 16, U.C(222, 206, 170));
                    FillR(x + 2, y + 3, 12, 8, U.C(140, 90, 45));        // cadre marron
                    FillR(x + 2, y + 3, 12, 2, U.C(175, 120, 65));       // corniche
                    FillR(x + 3, y + 11, 2, 3, U.C(100, 62, 30));        // pied (bois)
                    FillR(x + 11, y + 11, 2, 3, U.C(100, 62, 30));
                    break;
                case 8: // plante en pot
                    FillR(x + 5, y + 10, 6, 5, U.C(170, 90, 50));   // pot
                    FillR(x + 3, y + 3, 10, 7, U.C(50, 150, 60));   // feuillage
                    FillR(x + 5, y + 1, 6, 3, U.C(80, 185, 80));    // feuilles claires
                    FillR(x + 7, y + 4, 2, 2, U.C(240, 220, 80));   // fleur
                    break;
                case 9: // tole grise a rainures verticales
                    FillR(x, y, 16, 16, U.C(170, 176, 182));
                    // Grooves fall at x+1, x+5, x+9 and x+13, four pixels apart.
                    for (int i = 1; i < 16; i += 4) FillR(x + i, y, 1, 16, U.C(130, 136, 144));
                    FillR(x, y + 15, 16, 1, U.C(110, 116, 124));
                    break;
            }
        }

        private void BuildHud(Graphics g, float s, int dx, int dy, int dw, int dh) { }
        // ============ PROFILE : persisted ============
        private static string ProfilePath() { return Path.Combine(SaveRoot(), "profil.txt"); }
        private void LoadProfile()
        {
            try
            {
                if (File.Exists(ProfilePath()))
                {
                    string[] lines = File.ReadAllLines(ProfilePath());
                    if (lines.Length > 0) playerName = CleanName(lines[0]);
                    if (lines.Length > 1)
                    {
                        string[] parts = lines[1].Split(',');
                        int[] v = new int[parts.Length];
                        for (int i = 0; i < parts.Length; i++) int.TryParse(parts[i], out v[i]);
                        look = Art.FixApp(v);
                    }
                }
            }
            catch { }
            // Runs even when the file is missing or unreadable, so the player art always matches
            // look after loading.
            Art.SetPlayer(look);
            // An empty saved name leaves netName as it was.
            if (playerName != "") netName = playerName;
        }
        private void SaveProfile()
        {
            // Writes the same two-line layout that LoadProfile reads: the name, then the look
            // values joined by commas. A write failure is ignored.
            try { File.WriteAllLines(ProfilePath(), new[] { playerName, string.Join(",", Array.ConvertAll(look, x => x.ToString())) }); }
            catch { }
        }
        // ===================== PERSONNALISER ============================
        // Only letters, digits and a few signs are kept in the name (accents included).
        // Up to NAME_MAX characters.
        private static string CleanName(string s)
        { if (s == null) return ""; string u = ""; string t = s.Trim(); for (int i = 0; i < t.Length; i++) { char c = t[i]; if (char.IsLetterOrDigit(c) || c == ' ' || c == '-' || c == '\'' || c == '.' || c == '_') u += c; } return u.Length > NAME_MAX ? u.Substring(0, NAME_MAX) : u; }
        /// <summary>
        /// Shows a fixed placeholder while no name is set.
        /// </summary>
        public string ShownName() { return playerName != "" ? playerName : "Sans nom"; }
        /// <summary>
        /// Page 4 is the editor. look is cloned so that later edits to look cannot change the
        /// backup that a cancel restores.
        /// </summary>
        public void OpenCustom() { menuPage = 4; cuSel = 0; kbOpen = false; cuSpin = 0; cuBackup = (int[])look.Clone(); cuNameBackup = playerName; }
        // keep: the profile is saved ; if not we put back what was (cancel).
        private void CloseCustom(bool keep)
        {
            // On cancel, the saved array and name are put back and the sprite is rebuilt. On keep,
            // the name is cleaned first, and only a non-empty name updates netName and shows a
            // message.
            if (!keep) { look = cuBackup; playerName = cuNameBackup; Art.SetPlayer(look); }
            else { playerName = CleanName(playerName); SaveProfile(); if (playerName != "") { netName = playerName; Say("Profil enregistre : " + playerName, Color.Gold); } }
            menuPage = 0; kbOpen = false;
        }
        /// <summary>
        /// Gives the text shown for editor row r. Row 0 is the name, and rows 1 to 8 read look[r-1]
        /// through Art's name tables. Row 4 shows "-" while look[1] is 0, row 6 is a dress/trousers
        /// switch and row 8 a yes/no switch (yes only when the value is 1).
        /// </summary>
        private string CuValue(int r)
        {
            switch (r)
            {
                case 0: return playerName != "" ? playerName : "(touche E pour ecrire)";
                case 1: return Art.SkinN[look[0]];
                case 2: return Art.HatN[look[1]];
                case 3: return Art.HairN[look[2]];
                case 4: return look[1] == 0 ? "-" : Art.ClothN[look[3]];
                case 5: return Art.ClothN[look[4]];
                case 6: return look[5] != 0 ? "Robe" : "Pantalon";
                case 7: return Art.PantN[look[6]];
                case 8: return look[7] != 1 ? "Non" : "Oui";
            }
            return "";
        }
        // It returns the index in look[], or -1 if the row is not an appearance setting.
        private int CuIndex(int r) { return (r >= 1 && r <= 8) ? r - 1 : -1; }
        private void CustomInput(float dt)
        {
            // cuSpin also drives the mannequin's turning and the keyboard cursor blink, so it
            // keeps counting while the keyboard is open.
            cuSpin += dt;
            if (kbOpen) { KeyboardInput(); return; }
            // Escape or Backspace cancels the editor and restores the backup.
            if (Hit(27) || Hit(8)) { CloseCustom(false); return; }
            // Up, W or Z moves the selection up and wraps: from row 0 it goes to the last row.
            if (Hit(38) || Hit(87) || Hit(90)) cuSel = (cuSel + CuRows.Length - 1) % CuRows.Length;
            if (Hit(40) || Hit(83)) cuSel = (cuSel + 1) % CuRows.Length;
            int idx = CuIndex(cuSel); int d = 0;
            // Left, A or Q steps back; Right or D steps forward.
            if (Hit(37) || Hit(65) || Hit(81)) d = -1;
            if (Hit(39) || Hit(68)) d = 1;
            bool e = Hit(13) || Hit(32) || Hit(69);
            if (idx >= 0 && (d != 0 || e))
            {
                // Enter, Space or E on an appearance row steps forward, just as Right does.
                if (d == 0) d = 1;
                // Adding AppMax keeps the sum positive before the modulo. For example, with AppMax
                // 5 and value 0, stepping -1 gives (0-1+5)%5 = 4.
                look[idx] = (look[idx] + d + Art.AppMax[idx]) % Art.AppMax[idx];
                // For look[3] and look[4], value 12 is skipped for non-premium players by stepping
                // once more in the same direction. The message appears only when stepping forward.
                if ((idx == 3 || idx == 4) && look[idx] == 12 && !premium)
                { look[idx] = (look[idx] + d + Art.AppMax[idx]) % Art.AppMax[idx]; if (d > 0) Say("L'or est reserve aux joueurs Premium Mpanjaka (Echap > Code cadeau).", Color.Gold); }
                Art.SetPlayer(look); return;
            }
            // Opens the keyboard on the name with the cursor on the first key. Capitals start on
            // only when the name is empty.
            if (cuSel == 0 && e) { kbOpen = true; kbX = 0; kbY = 0; kbCaps = playerName == ""; return; }
            // Draws every value in [0, AppMax), then sets look[7] back to 0 in two of three cases,
            // because rnd.Next(3) is non-zero for 1 and 2.
            if (cuSel == 9 && e) { var rnd = new Random(); for (int i = 0; i < look.Length; i++) look[i] = rnd.Next(Art.AppMax[i]); if (rnd.Next(3) > 0) look[7] = 0; Art.SetPlayer(look); return; }
            if (cuSel == 10 && e) CloseCustom(true);
        }

        // ================= On-screen keyboard =============
        private string KbText
        {
            // kbCode 1 to 6 selects a code, search or amount field. With kbCode 0, kbChat chooses
            // between the chat text and the player name.
            get { return kbCode == 1 ? hostCode : kbCode == 2 ? joinCode : kbCode == 3 ? redeemText : kbCode == 4 ? roomInput : kbCode == 5 ? mmNameIn : kbCode == 6 ? mmAmtIn : kbChat ? chatText : playerName; }
            // Writes to the same field the getter reads, so a read-modify-write through KbText
            // always works on one field.
            set { if (kbCode == 1) hostCode = value; else if (kbCode == 2) joinCode = value; else if (kbCode == 3) redeemText = value; else if (kbCode == 4) roomInput = value; else if (kbCode == 5) mmNameIn = value; else if (kbCode == 6) mmAmtIn = value; else if (kbChat) chatText = value; else playerName = value; }
        }
        // It returns the maximum length of the text being typed.
        private int KbMax { get { return kbCode == 3 ? 16 : kbCode == 5 ? 30 : kbCode == 6 ? 7 : kbCode == 0 ? (kbChat ? 70 : NAME_MAX) : 8; } }

        // On-screen keyboard input; Escape closes it.
        private void KeyboardInput()
        {
            // Escape closes the keyboard and throws away any chat text and join code being typed.
            // Other fields keep what was typed. kbCode goes back to 0, so the next open edits the
            // name.
            if (Hit(27))
            { kbOpen = false; if (kbChat) { kbChat = false; chatText = ""; } if (kbCode == 2) { joinCode = ""; } kbCode = 0; return; }
            // The extra row after KbRows holds the special keys from KbSpecial.
            int rows = KbRows.Length + 1;
            if (Hit(38)) kbY = (kbY + rows - 1) % rows;
            if (Hit(40)) kbY = (kbY + 1) % rows;
            int cols = kbY < KbRows.Length ? KbRows[kbY].Length : KbSpecial.Length;
            // Moving to a shorter row clamps the column before left/right wrap so that it stays in
            // range.
            if (kbX >= cols) kbX = cols - 1;
            if (Hit(37)) kbX = (kbX + cols - 1) % cols;
            if (Hit(39)) kbX = (kbX + 1) % cols;
            // Backspace deletes the last character and skips the rest of this frame's input.
            if (Hit(8)) { if (KbText.Length > 0) KbText = KbText.Substring(0, KbText.Length - 1); return; }
            // When typed characters arrive through KeyChar, Enter validates directly.
            if (HasKeyChars && Hit(13)) { KbOk(); return; }
            if (Hit(13))
            {
                // On the special row, column 0 toggles capitals, column 1 types a space, column 2
                // deletes, and any further column confirms.
                if (kbY < KbRows.Length) TypeChar(KbRows[kbY][kbX]);
                else if (kbX == 0) kbCaps = !kbCaps;
                else if (kbX == 1) TypeChar(' ');
                else if (kbX == 2) { if (KbText.Length > 0) KbText = KbText.Substring(0, KbText.Length - 1); }
                else KbOk();
                return;
            }
            // Chat: the letters arrive through KeyChar only.
            if (kbChat && HasKeyChars) return;
            // Physical keyboard (PC): polls the pressed letters (1 tap = 1 letter)
            for (int k = 65; k <= 90; k++) if (Hit(k)) TypeChar((char)k);
            // Virtual key codes 48 to 57 map straight to the digits '0' to '9', just as 65 to 90
            // map to the uppercase letters that TypeChar then adjusts.
            for (int k = 48; k <= 57; k++) if (Hit(k)) TypeChar((char)k);
            // Numpad codes 96 to 105 are shifted down to '0' to '9', so 99 gives '3'.
            for (int k = 96; k <= 105; k++) if (Hit(k)) TypeChar((char)('0' + (k - 96))); // pave numerique
            if (Hit(32)) TypeChar(' ');
            // 189 and 109 are the main and numpad minus keys.
            if (Hit(189) || Hit(109)) TypeChar('-');
        }

        /// <summary>
        /// Confirms the text. Code fields go to CodeOk, chat is sent and cleared, and otherwise the
        /// name is cleaned.
        /// </summary>
        private void KbOk() { kbOpen = false; if (kbCode != 0) CodeOk(); else if (kbChat) { kbChat = false; ChatSend(chatText); chatText = ""; } else playerName = CleanName(playerName); }
        // Text input: adds a character typed on the PC keyboard (chat only).
        public void KeyChar(char c)
        {
            // Only chat takes KeyChar input; the other fields are typed through the key polling in
            // KeyboardInput.
            if (!kbOpen || !kbChat) return;
            // Control characters (code 31 or less) are dropped, and so is input once the field has
            // reached KbMax.
            if (c <= 31 || KbText.Length >= KbMax) return;
            KbText = KbText + c;
        }

        /// <summary>
        /// Appends one character under the field's rules. The length limit comes from KbMax: 16 for
        /// kbCode 3, 30 for 5, 7 for 6, 70 for chat, NAME_MAX for the name, and 8 for the others.
        /// </summary>
        private void TypeChar(char c)
        {
            string s = KbText;
            if (s.Length >= KbMax) return;
            // The amount field (kbCode 6) takes digits only.
            if (kbCode == 6 && !char.IsDigit(c)) return;
            // Spaces are allowed only in the name and in kbCode 5 fields, never as the first
            // character and never twice in a row.
            if (c == ' ' && ((kbCode != 0 && kbCode != 5) || s.Length == 0 || s.EndsWith(" "))) return;
            if (char.IsLetter(c))
            {
                // First letter (and, outside the chat, after a space/dash) forced in capital.
                bool up = kbCaps || kd[16] || s.Length == 0 || (!kbChat && (s.EndsWith(" ") || s.EndsWith("-")));
                // Field 3 is always uppercase, whatever the capital rules decide.
                if (!up && kbCode != 3) c = char.ToLower(c); else c = char.ToUpper(c);
                // kbCaps applies to a single letter unless kd[16] is held.
                if (kbCaps && !kd[16]) kbCaps = false;
            }
            KbText = s + c;
        }
        // The (possibly flipped) cached Bitmap of the sprite.
        private Bitmap CuBmp(Sprite s, bool flip)
        { var c = flip ? cuFlip : cuBmps; Bitmap b; if (!c.TryGetValue(s, out b)) { if (c.Count > 64) c.Clear(); b = Art.ToBmp(s); if (flip) b.RotateFlip(RotateFlipType.RotateNoneFlipX); c[s] = b; } return b; }
        // ============ APPEARANCE editor: the mannequin turns on himself ============
        private void DrawCustom(System.Drawing.Graphics g, float s, int dx, int dy, int dw, int dh)
        {
            // Title centred at the top of the menu area. All sizes scale with s.
            Txt(g, "-  PERSONNALISER  -", fM, Color.Gold, dx + dw / 2, dy + 88 * s, 1);
            // ----- left board: mannequin -----
            float bx = dx + dw * 0.10f, bw = dw * 0.30f, by = dy + 102 * s, bh = 150 * s;
            using (var b = new SolidBrush(Color.FromArgb(180, 10, 12, 18))) g.FillRectangle(b, bx, by, bw, bh);
            using (var p = new Pen(Color.FromArgb(150, 255, 220, 60), Math.Max(1, s))) g.DrawRectangle(p, bx, by, bw, bh);
            // floor
            using (var f = new SolidBrush(Color.FromArgb(255, 70, 110, 60))) g.FillRectangle(f, bx + 2 * s, by + bh * 0.62f, bw - 4 * s, bh * 0.38f - 2 * s);
            // character (turns with his animations) on floor level, scaled to the board
            int[] cyc = { 0, 2, 1, 3 }; int ang = cyc[(int)(cuSpin / 1.5f) & 3];
            // The four-step cycle 0, 2, 1, 3 changes every 1.5 s. Step 3 reuses row 2 mirrored.
            // The walk frame changes 6 times per second over 4 frames; for example, at cuSpin 4.0
            // the angle index is 2 (row 1) and the frame is 24&3 = 0.
            int ro = ang == 3 ? 2 : ang; bool flip = ang == 3; int frm = (int)(cuSpin * 6f) & 3;
            // CuBmp keeps one cache for plain and one for mirrored bitmaps and clears a cache once
            // it holds more than 64 entries, so frames are not turned into bitmaps again on every
            // draw.
            Sprite ps = Art.Person[0][ro][frm]; Bitmap bm = CuBmp(ps, flip);
            // k scales sprite pixels to the screen. The sprite's feet sit at fy, three quarters of
            // the way down the board, which is inside the floor band that starts at 62%.
            float k = 4.5f * s, pw = ps.W * k, ph = ps.H * k, cx = bx + bw / 2, fy = by + bh * 0.75f;
            using (var sh = new SolidBrush(Color.FromArgb(90, 0, 0, 0)))
                g.FillEllipse(sh, cx - 6 * k / 1.4f, fy - 1.5f * k, 12 * k / 1.4f, 3 * k);
            // Nearest-neighbour sampling with a half-pixel offset keeps the enlarged pixels sharp.
            // The previous modes are saved here and restored after the draw.
            var im = g.InterpolationMode; var pm = g.PixelOffsetMode;
            g.InterpolationMode = InterpolationMode.NearestNeighbor;
            g.PixelOffsetMode = PixelOffsetMode.Half;
            g.DrawImage(bm, new RectangleF(cx - pw / 2, fy - ph + 2 * k, pw, ph));
            g.InterpolationMode = im; g.PixelOffsetMode = pm;
            Txt(g, ShownName(), fM, Color.FromArgb(120, 200, 255), cx, by + 8 * s, 1);

            // ----- right board: the rows -----
            float vx = dx + dw * 0.43f, vw = dw * 0.47f;
            using (var b = new SolidBrush(Color.FromArgb(170, 8, 10, 14))) g.FillRectangle(b, vx, by, vw, bh);
            using (var p = new Pen(Color.FromArgb(120, 255, 220, 60), Math.Max(1, s))) g.DrawRectangle(p, vx, by, vw, bh);
            // The row height is shared out over the board height minus 10*s of padding.
            float rh = (bh - 10 * s) / CuRows.Length;  // rows keep the same size
            for (int r = 0; r < CuRows.Length; r++)
            {
                // The current row gets a dimmer highlight and no outline while the keyboard has
                // the focus.
                float ry = by + 5 * s + r * rh; bool sel = (r == cuSel) && !kbOpen;
                // Row 4 is greyed while look[1] is 0, and row 3 while it is not, which matches the
                // "-" that CuValue shows.
                bool grey = (r == 4 && look[1] == 0) || (r == 3 && look[1] != 0);
                if (r == cuSel)
                { using (var b = new SolidBrush(Color.FromArgb(sel ? 170 : 90, 200, 40, 30))) g.FillRectangle(b, vx + 3 * s, ry, vw - 6 * s, rh - 1 * s); if (sel) using (var p = new Pen(Color.FromArgb(255, 255, 220, 60), Math.Max(1, s))) g.DrawRectangle(p, vx + 3 * s, ry, vw - 6 * s, rh - 1 * s); }
                // Rows 9 and above (random and save) are action rows: they are centred, gold and
                // have no value.
                Color rc = grey ? Color.FromArgb(110, 110, 110) : (r >= 9 ? Color.FromArgb(255, 220, 60) : Color.FromArgb(225, 225, 225));
                float ty = ry + (rh - 9 * s) / 2;
                if (r >= 9) Txt(g, CuRows[r], fM, rc, vx + vw / 2, ty - 1 * s, 1);
                else
                {
                    Txt(g, CuRows[r], fS, rc, vx + 8 * s, ty + 1 * s, 0);
                    string val = CuValue(r); int ci = CuIndex(r);
                    float vright = vx + vw - 10 * s;
                    if (ci >= 0 && !grey)
                    {
                        val = "< " + val + " >";  // it invites the selection
                        // colour swatch of the current choice, in front of the arrows
                        int cv = ci == 0 ? Art.SkinP[look[0]] : ci == 2 ? Art.HairP[look[2]] : ci == 3 ? Art.ClothP[look[3]] : ci == 4 ? Art.ClothP[look[4]] : ci == 6 ? Art.PantP[look[6]] : 0;
                        if (cv != 0) { using (var b = new SolidBrush(Color.FromArgb(255, (cv >> 16) & 255, (cv >> 8) & 255, cv & 255))) g.FillRectangle(b, vx + vw * 0.42f, ty, 9 * s, 8 * s); using (var p = new Pen(Color.FromArgb(200, 255, 255, 255), Math.Max(1, s * 0.6f))) g.DrawRectangle(p, vx + vw * 0.42f, ty, 9 * s, 8 * s); }
                    }
                    // The value is right-aligned. An empty name shows its placeholder in grey.
                    Txt(g, val, fS, r == 0 && playerName == "" ? Color.FromArgb(150, 150, 150) : (sel ? Color.FromArgb(255, 240, 160) : Color.White), vright, ty + 1 * s, 2);
                }
            }
            // ----- on-screen keyboard -----
            if (kbOpen) DrawKeyboard(g, s, dx, dy, dw, dh);
            // ----- help - pushed to the bottom (away from the board) -----
            string help = kbOpen ? "Fleches : choisir une touche   E / ENTREE : taper   Echap : fermer   (clavier du PC aussi)" : "Haut/Bas : choisir   Gauche/Droite : changer   E / ENTREE : valider   Echap : annuler";
            Txt(g, help, fS, Color.Silver, dx + dw / 2, dy + dh - 14 * s, 1);
        }
        // == On-screen keyboard: letter rows + special keys, arrows to move, ENTER to type ==
        private void DrawKeyboard(System.Drawing.Graphics g, float s, int dx, int dy, int dw, int dh)
        {
            // Letter rows are laid out as ten fixed-width keys; the special row spreads its keys
            // over the same total width.
            float key = 22 * s, kh = 15 * s, gap = 2.5f * s;
            float rowW = 10 * key + 9 * gap, mx = dx + dw / 2 - rowW / 2, my = dy + 120 * s;
            int rows = KbRows.Length + 1;
            using (var b = new SolidBrush(Color.FromArgb(235, 12, 14, 22))) g.FillRectangle(b, mx - 10 * s, my - 34 * s, rowW + 20 * s, rows * (kh + gap) + 44 * s);
            using (var p = new Pen(Color.FromArgb(255, 255, 220, 60), Math.Max(1, s))) g.DrawRectangle(p, mx - 10 * s, my - 34 * s, rowW + 20 * s, rows * (kh + gap) + 44 * s);
            // The cursor toggles between "_" and a space every half second of cuSpin.
            string cur = KbText + (((int)(cuSpin * 2f) & 1) == 0 ? "_" : " ");
            // The label before the text follows the same kbCode/kbChat choice as KbText.
            Txt(g, (kbCode == 3 ? "Code : " : kbCode == 4 ? "Code de la partie : " : kbCode == 5 ? "Nom du joueur : " : kbCode == 6 ? "Montant (Ar) : " : kbCode != 0 ? "Mot de passe : " : kbChat ? "Message : " : "Ton nom : ") + cur, fM, Color.FromArgb(120, 200, 255), dx + dw / 2, my - 25 * s, 1);
            for (int r = 0; r < rows; r++)
            {
                bool special = r == KbRows.Length;
                int cols = special ? KbSpecial.Length : KbRows[r].Length;
                // Special keys share the row width: (rowW - (cols-1)*gap) / cols.
                float w2 = special ? (rowW - (cols - 1) * gap) / cols : key;
                for (int c = 0; c < cols; c++)
                {
                    float x = mx + c * (w2 + gap), y = my + r * (kh + gap);
                    bool sel = r == kbY && c == kbX;
                    // The caps key stays green while kbCaps is on, unless the selection is on it.
                    Color bk = sel ? Color.FromArgb(230, 200, 40, 30) : (special && c == 0 && kbCaps ? Color.FromArgb(220, 60, 120, 60) : Color.FromArgb(220, 40, 44, 56));
                    using (var b = new SolidBrush(bk)) g.FillRectangle(b, x, y, w2, kh);
                    using (var p = new Pen(sel ? Color.FromArgb(255, 255, 220, 60) : Color.FromArgb(110, 255, 255, 255), Math.Max(1, s * 0.7f))) g.DrawRectangle(p, x, y, w2, kh);
                    string lab = special ? KbSpecial[c] : KbRows[r][c].ToString();
                    // Shows letters in lowercase when TypeChar would lower them (name field only,
                    // ignoring kd[16]).
                    if (!special && kbCode == 0 && char.IsLetter(lab[0]) && !kbCaps && KbText.Length > 0 && (kbChat || (!KbText.EndsWith(" ") && !KbText.EndsWith("-"))))
                        lab = lab.ToLower();  // shows the next letter in minuscule
                    Txt(g, lab, special ? fS : fM, Color.White, x + w2 / 2, y + (kh - (special ? 8 : 11) * s) / 2, 1);
                }
            }
        }

        // ================= PERFORMANCE INDICATOR (F3) ==================
        private void DbgUpdateBegin()
        {
            // Starts timing this update. F3 (key 114) toggles the display and resets the minimum
            // FPS.
            dbgUpdStart = dbgClock.Elapsed.TotalMilliseconds;
            if (hit[114]) { dbgOn = !dbgOn; dbgMinFps = 999f; }
        }
        private void DbgUpdateEnd()
        {
            // Adds this update's duration to a running total that DbgRenderBegin averages every
            // half second.
            dbgUpdAcc += dbgClock.Elapsed.TotalMilliseconds - dbgUpdStart;
            dbgUpdN++;
        }
        private void DbgRenderBegin()
        {
            double now = dbgClock.Elapsed.TotalMilliseconds;
            dbgRenStart = now;
            dbgFrames++;
            // The frame time is measured from the previous render start; the first frame, with no
            // previous time, is skipped.
            if (dbgLastFrame > 0) dbgFrameMs = (float)(now - dbgLastFrame);
            dbgLastFrame = now;
            // Every 500 ms or more, FPS is recomputed from the frame count; for example, 31 frames
            // in 500 ms give 62 FPS. The average update and render times are taken, then all
            // counters are reset.
            if (now - dbgFpsT >= 500.0)
            {
                dbgFps = (float)(dbgFrames * 1000.0 / (now - dbgFpsT));
                dbgFrames = 0; dbgFpsT = now;
                dbgUpdMs = dbgUpdN > 0 ? dbgUpdAcc / dbgUpdN : 0;
                dbgRenMs = dbgRenN > 0 ? dbgRenAcc / dbgRenN : 0;
                dbgUpdAcc = dbgRenAcc = 0; dbgUpdN = dbgRenN = 0;
                // The minimum FPS only counts readings above 1 taken after gt passes 3.
                if (dbgFps > 1f && dbgFps < dbgMinFps && gt > 3f) dbgMinFps = dbgFps;
            }
        }
        private void DbgRenderEnd()
        {
            // The render time counts only the span since DbgRenderBegin in the same frame.
            dbgRenAcc += dbgClock.Elapsed.TotalMilliseconds - dbgRenStart;
            dbgRenN++;
        }
    }
}
