/*
 * Hosts the game in a double-buffered window and drives it from the Windows Forms idle event.
 * While no messages are pending, Frame advances the game by the measured elapsed time and
 * repaints, and OnPaint hands the Graphics to the game. Key handlers share the game's kd (held)
 * and hit (newly pressed) arrays, while chat typing routes characters through KeyChar instead.
 */
using System;
using System.Diagnostics;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace GasyCity {
 class GameForm : Form {
  const double FRAME=1.0/144.0;
  [DllImport("winmm.dll")] static extern uint timeBeginPeriod(uint p);
  [DllImport("user32.dll")] static extern bool PeekMessage(out NativeMsg m,IntPtr h,uint f0,uint f1,uint rm);
  [StructLayout(LayoutKind.Sequential)] struct NativeMsg { public IntPtr h; public uint msg; public IntPtr w; public IntPtr l; public uint time; public Point p; }
  Game game;
  Stopwatch sw=Stopwatch.StartNew();
  double last;
  Timer timer;
  bool full; FormWindowState prevState;
  public GameForm() {
   Text="Gasy City - Nosy Mena";
   SetStyle(ControlStyles.UserPaint|ControlStyles.Opaque|ControlStyles.AllPaintingInWmPaint|ControlStyles.OptimizedDoubleBuffer,true);
   BackColor=Color.Black; ClientSize=new Size(1280,720);
   StartPosition=FormStartPosition.CenterScreen;
   KeyPreview=true;
   game=new Game();
   WindowState=FormWindowState.Maximized;
   game.fastBlit=true; Game.HasKeyChars=true; // WinForms delivers real typed chars
   // Requests 1 ms timer resolution so the Sleep(1) in Frame waits close to one millisecond rather
   // than a coarser system tick. Without winmm.dll (Mono) a timer drives the frames instead.
   try { timeBeginPeriod(1); }
   catch(Exception) { timer=new Timer(); timer.Interval=1; timer.Tick+=delegate { if(!IsDisposed) Frame(); }; timer.Start(); }
   // Runs frames only while the message queue is empty, so input and paint messages are still
   // handled between frames; the IsDisposed check ends the loop after Close.
   Application.Idle+=delegate {
    while(AppIdle() && !IsDisposed) Frame();
   };
  }
  /// <summary>
  /// PeekMessage without a remove flag only inspects the queue; false means nothing is waiting.
  /// Without user32.dll (Mono) it answers false and the timer runs the frames.
  /// </summary>
  static bool AppIdle() { NativeMsg m; try { return !PeekMessage(out m,IntPtr.Zero,0,0,0); } catch(Exception) { return false; } }
  void Frame() {
   double now=sw.Elapsed.TotalSeconds;
   // Before a frame interval has passed, yields the thread: a 1 ms sleep when far from the next
   // frame, Sleep(0) when close, so the frame isn't overshot.
   if(now-last<FRAME){System.Threading.Thread.Sleep(now-last<0.004944444444444444?1:0);return;}
   // Clamps stalls to 0.05 s; a 0.2 s hitch becomes 0.05, which then runs as two 0.025 s updates.
   float dt=(float)(now-last); last=now; if(dt>0.05f) dt=0.05f;
   try {
    if(dt>0.025f){
     game.Update(dt/2); game.Update(dt/2); // two half-steps: smoother motion
    } else game.Update(dt);
   } catch(Exception e){Program.Log(e);}
   if(game.quit){Close();return;}
   Invalidate(); Update();
  }
  protected override bool IsInputKey(Keys k){return true;}
  protected override void OnFormClosing(FormClosingEventArgs e){try{game.AutoSaveNow();}catch{}base.OnFormClosing(e);}
  protected override bool ProcessCmdKey(ref Message msg,Keys k){
   Keys c=k&Keys.KeyCode;
   if(c==Keys.Left||c==Keys.Right||c==Keys.Up||c==Keys.Down||c==Keys.Space||c==Keys.Return||c==Keys.Tab){
    if(msg.Msg==0x100&&c==Keys.Space&&game.ChatTyping){game.KeyChar(' ');return true;} // touche Espace = caractère dans le chat
    // Returning true marks these keys handled here on key-down; hit is set only on the up-to-down
    // transition, so auto-repeat keeps kd set without a second press.
    if(msg.Msg==0x100){int ki=(int)c&255;if(!game.kd[ki])game.hit[ki]=true;game.kd[ki]=true;return true;}
   }
   return base.ProcessCmdKey(ref msg,k);
  }
  protected override void OnKeyDown(KeyEventArgs e) {
   int vi=(int)e.KeyCode & 255;
   if(e.KeyCode==Keys.F11){ToggleFull();return;}
   if(!game.kd[vi]) game.hit[vi]=true; game.kd[vi]=true;
   if(e.KeyCode==Keys.ShiftKey) game.kd[16]=true;
   e.Handled=true;
   // Outside chat, suppressing the key press keeps OnKeyPress from firing, so characters reach the
   // game only while chatting.
   if(!game.ChatTyping) e.SuppressKeyPress=true;
  }
  protected override void OnKeyPress(KeyPressEventArgs e) { if(game.ChatTyping) game.KeyChar(e.KeyChar); e.Handled=true; }
  protected override void OnKeyUp(KeyEventArgs e) { int vi=(int)e.KeyCode & 255; game.kd[vi]=false; if(e.KeyCode==Keys.ShiftKey) game.kd[16]=false; }
  /// <summary>
  /// Clears every held key on focus loss, since key-up events sent to another window would leave
  /// keys stuck down.
  /// </summary>
  protected override void OnDeactivate(EventArgs e) { for(int i=0;i<256;i++) game.kd[i]=false; base.OnDeactivate(e); }
  void ToggleFull() {
   full=!full;
   if(full){
    // Passing through Normal makes the maximize apply again with the border removed.
    prevState=WindowState; FormBorderStyle=FormBorderStyle.None; WindowState=FormWindowState.Normal; WindowState=FormWindowState.Maximized;
   }else{ FormBorderStyle=FormBorderStyle.Sizable; WindowState=prevState; }
  }
  protected override void OnMouseUp(MouseEventArgs e) {
   if(e.Button==MouseButtons.Left) game.Tap(e.X,e.Y);
   base.OnMouseUp(e);
  }
  /// <summary>
  /// Wheel up (positive Delta) swipes -1, wheel down swipes +1.
  /// </summary>
  protected override void OnMouseWheel(MouseEventArgs e) { game.Swipe(e.Delta>0?-1:1); base.OnMouseWheel(e); }
  protected override void OnPaint(PaintEventArgs e) {
   try { game.Render(e.Graphics,ClientSize.Width,ClientSize.Height); } catch(Exception ex){Program.Log(ex);}
  }
 }
}
