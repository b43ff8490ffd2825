/*
 * Runs the game's weather, the weapon shop and hand-to-hand cash gifts between networked players,
 * all as parts of the shared Game class. Each day PlanWeather draws a fixed forecast from that
 * day's number, and WeatherTick uses it to drive the rain, ground wetness, wind, lightning and
 * cyclone flags. MudMul, WeatherText, WeatherForecast and WeatherOverlay then read those flags to
 * slow cars, describe the sky and darken the 480x270 pixel buffer. The cash path runs CashTry,
 * then OpenCash, then VolaGiveCash, sharing mmCashId, while VolaSave and VolaLoad keep the daily
 * transfer count and history across sessions.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;

namespace GasyCity {
	partial class Game {
		/// <summary>
		/// True for a ped without gPers that is either kind 3 or within 60 of the player.
		/// </summary>
		bool CopOrNearPed(Ped p){ return !p.gPers && (p.kind == 3 || U.Dist(p.x, p.y, px, py) < 60f); }
		static bool PoliceCar(Car c){ return c.driver == 3 && !c.gPers; }
		static bool WeaponPickup(Pickup p){ return p.wt > 0 && p.wt != 10; }
		static bool WeaponOrTreasurePickup(Pickup p){ return p.wt > 0; }

		/// <summary>
		/// Builds the shop list: each weapon 1 to 9 the player lacks can be bought, which also
		/// loads its ammo and equips it. Owned weapons from index 2 up get an ammo refill. Owned
		/// weapon 1 gets no entry. The jetpack is sold once, then offered as a refuel.
		/// </summary>
		List<ShopItem> GunShopItems(){   // boutique d'armes : armes, munitions, jetpack
			List<ShopItem> L = new List<ShopItem>();
			for(int i = 1; i < 10; i++){
				// The copy is needed because a C# for loop shares one i across all iterations, so
				// every delegate would otherwise see the final value 10.
				int wi = i;
				if(!hasW[wi]) L.Add(new ShopItem(WN[wi], WPrice[wi], delegate(){
					hasW[wi] = true; ammo[wi] += WAmmoN[wi]; curW = wi;
					Say("Tu as : " + WN[wi], Color.Gold); return true; }));
				else if(wi >= 2) L.Add(new ShopItem("Munitions " + WN[wi] + " (+" + WAmmoN[wi] + ")", WAmmoPrice[wi], delegate(){
					ammo[wi] += WAmmoN[wi]; Say("+" + WAmmoN[wi] + " munitions", Color.Gold); return true; }));
			}
			if(!hasJet) L.Add(new ShopItem("JETPACK (touche J pour voler)", 250000,
				()=>{ hasJet=true; jetFuel=100; Say("Tu as un JETPACK ! Touche J (bouton JET sur telephone) pour decoller.", Color.Gold); return true; }));
			else L.Add(new ShopItem("Recharge du jetpack (" + (int)jetFuel + "% -> 100%)", JET_REFUEL,
				delegate(){ return JetRefuel(); }));
			L.Add(new ShopItem("Fermer", 0, null));
			return L;
		}

		/// <summary>
		/// Returns false whenever the player is offline, driving, jetpacking, indoors, in a shop or
		/// has a non-zero pasOf, so E stays free for other actions.
		/// </summary>
		bool CashTry(){   // [E] a cote d'un joueur a pied : lui donner directement des billets
			if(!netOn || pcar != null || pasOf != 0 || jetOn || inside != null || shop != null)
				return false;
			NetPlayer best = null;
			// Only peers within 30 of the player qualify, and the closest one wins.
			float bd = 30f;
			foreach(NetPlayer p in netPeers.Values){
				if(p.id == WORLD_HOST || IsBot(p) || p.inside || p.inB || p.carType >= 0
					|| p.sleeping || p.pasOf != 0) continue;
				float d = U.Dist(p.x, p.y, px, py);
				if(d < bd){ bd = d; best = p; }
			}
			if(best == null) return false;
			// The prompt is set before the key test, so it shows while standing near a peer even
			// when E is not pressed.
			prompt = "[E] Donner de l'argent a " + best.name;
			if(!Hit((int)Keys.E)) return false;
			// Clears the key so no later handler acts on the same press.
			hit[(int)Keys.E] = false;
			OpenCash(best.id);
			return true;
		}
		void OpenCash(int id){
			mmCashId = id;
			// The list builder looks the peer up by mmCashId on every build, so a peer who leaves
			// while the menu is open turns it into a notice.
			OpenShop("Donner de l'argent", delegate(){
				List<ShopItem> L = new List<ShopItem>();
				NetPlayer p;
				if(!netPeers.TryGetValue(mmCashId, out p)){
					L.Add(VInfo("Ce joueur est parti.")); L.Add(new ShopItem("Fermer", 0, null)); return L;
				}
				L.Add(VInfo("A " + p.name + " : billets de main a main, sans frais"));
				foreach(int a in CashAmounts){
					int amt = a;
					L.Add(new ShopItem("Donner " + Fmt(amt) + " Ar", 0, delegate(){ VolaGiveCash(amt); return false; }));
				}
				L.Add(new ShopItem("Autre montant...", 0, delegate(){ mmCash = true; VolaKb(6); return false; }));
				L.Add(new ShopItem("Annuler", 0, null));
				return L;
			});
		}
		void VolaGiveCash(int a){
			NetPlayer p;
			if(!netPeers.TryGetValue(mmCashId, out p)){
				Say("Ce joueur est parti.", Color.Salmon); return; }
			// Allows 48 rather than the 30 used to pick the peer, so a small step after opening
			// the menu does not cancel the gift.
			if(U.Dist(p.x, p.y, px, py) > 48f || p.carType >= 0 || p.inside){
				Say("Approche-toi de " + p.name + " pour lui donner des billets.", Color.Salmon); return; }
			// Rejects a single gift above 500000 before checking money.
			if(a > 500000){ Say("Maximum " + Fmt(500000) + " Ar d'un coup.", Color.Salmon); return; }
			if(money < a){ Say("Tu n'as pas " + Fmt(a) + " Ar sur toi.", Color.Salmon); return; }
			// Closes the menu before sending.
			shop = null;
			VolaUdpSend(p, a, 0, true);
		}
		void AddBills(float x0,float y0,float x1,float y1){
			for(int k=0;k<10;k++){
				// Lifetimes run from 0.45 to 0.63 s, and the gap is divided by them so each bill
				// covers roughly x1-x0 over its life, plus jitter. Every third bill is pale green.
				float t = 0.45f + k*0.02f;
				AddPart(x0+rnd.Next(-3,4), y0+rnd.Next(-3,4),
					(x1-x0)/t + rnd.Next(-12,13), (y1-y0)/t + rnd.Next(-25,6),
					t, (k%3==0 ? U.C(200,235,160) : U.C(70,160,90)), 3);
			}
		}

		void VolaSave(Action<string,object> A){
			VolaDayCheck();
			A("mmDay", mmDay); A("mmSent", mmSent);
			// The seen list is comma-joined and the history is pipe-joined, and VolaLoad splits on
			// the same characters, so entries must not contain them.
			A("mmSeen", String.Join(",", mmSeen.ToArray()));
			A("mmh", String.Join("|", mmHist.ToArray()));
		}
		void VolaLoad(Dictionary<string,string> d){
			string v;
			if(d.TryGetValue("mmSeen", out v))
				foreach(string id in v.Split(',')) if(id.Length>=6 && !mmSeen.Contains(id)) mmSeen.Add(id);
			while(mmSeen.Count > 60) mmSeen.RemoveAt(0);
			// An empty or missing saved history leaves the current one alone, and at most 20
			// non-blank entries load.
			if(d.TryGetValue("mmh", out v) && v != ""){ mmHist.Clear();
				foreach(string h in v.Split('|')) if(h.Trim()!="" && mmHist.Count<20) mmHist.Add(h); }
			// The sent total is restored only if it was saved today, and Math.Max keeps a higher
			// in-memory count from being lowered.
			if(d.TryGetValue("mmDay", out v) && v == System.DateTime.Now.ToString("yyyy-MM-dd")){
				mmDay = v; int nd;
				if(d.TryGetValue("mmSent", out v) && int.TryParse(v, out nd)) mmSent = Math.Max(mmSent, nd);
			}
		}

		// === METEO : saisons, pluie, sol boueux, vent ===
		public bool RainySeason(){ int m = Today().Month; return m >= 11 || m <= 4; }   // nov-avril : saison des pluies
		public string SeasonName(){ return RainySeason() ? "Saison des pluies" : "Saison seche"; }
		/// <summary>
		/// Because the generator is seeded from the day, replanning the same day always gives the
		/// same forecast, so WeatherForecast and WeatherTick agree.
		/// </summary>
		void PlanWeather(){   // prevision du jour
			wxDay = day;
			System.Random r = new System.Random(day * 7919 + 13);
			bool rs = RainySeason();
			rainStart = rainEnd = -1;
			if(r.NextDouble() < (rs ? 0.65 : 0.12)){
				// In the rainy season a draw under 0.65 brings rain. For example, a second draw of
				// 0.5 starts it at 14.5h, and it lasts 0.8 to 3.0 hours.
				rainStart = (rs ? 12.5f : 15f) + (float)r.NextDouble() * 4f;
				rainEnd = rainStart + 0.8f + (float)r.NextDouble() * 2.2f;
				rainPow = 0.45f + (float)r.NextDouble() * 0.5f;
			}
			int m = Today().Month;   // cyclone rare, surtout janvier-mars
			double rcyc = (m >= 1 && m <= 3) ? 0.08 : (rs ? 0.03 : 0);
			// An active cyclone keeps its cycStart and cycEnd when the day rolls over, so one that
			// runs to 30h carries on past midnight.
			if(!cyclone && r.NextDouble() < rcyc){
				cycStart = 12f; cycEnd = 30f;
				cycName = CycNames[r.Next(CycNames.Length)];
				cycWarned = false;
			}else if(!cyclone) cycStart = cycEnd = -1f;
		}
		float RegionRain(float x, float y){
			int tx = (int)(x / 16f), ty = (int)(y / 16f);
			// Tiles are 16 px. For example, x = 8000 gives tx 500 and the wetter east factor of
			// 1.2.
			if(ty > 400 && tx < 330) return 0.25f;   // l'Ouest sec : moins de pluie
			if(tx > 400) return 1.2f;                // l'Est humide : toujours un peu plus
			return 1f;
		}
		void WeatherTick(float dt){
			if(wxDay != day) PlanWeather();
			float h = Hour();
			float th = (h < 7f && cycEnd > 24f && wxDay == day && cyclone) ? h + 24f : h;   // avant 7h du matin = suite de la nuit du cyclone
			if(cycStart >= 0f){
				if(!cycWarned && h >= cycStart - 4f && h < cycStart){
					cycWarned = true;
					Say("ALERTE CYCLONIQUE : le cyclone " + cycName + " arrive sur la cote Est vers " + (int)cycStart + "h ! Bateaux interdits.", Color.OrangeRed);
				}
				bool on = th >= cycStart && th < cycEnd;
				if(on && !cyclone){
					cyclone = true;
					Say("Le cyclone " + cycName + " frappe Madagascar ! Vent violent, pluie torrentielle, bateaux a quai.", Color.OrangeRed);
					evKind = 0; evTown = 2; evGood = 1; evMul = 0f;
					evLeft = (cycEnd - cycStart) * 60f;
					evText = "Cyclone " + cycName + " : la peche est arretee a Toamasina !";
					Log(evText);
				}
				// The cyclone ends only in a morning hour after its window, so it clears at about
				// 7h once th has fallen back below cycStart.
				if(!on && cyclone && h >= 6f && h < 12f){   // cyclone fini : le soleil revient (ca traine en journee)
					cyclone = false; cycStart = cycEnd = -1f;
					Say("Le cyclone " + cycName + " s'eloigne. Le soleil revient...", Color.LightGreen);
				}
			}
			float target = 0f;
			if(rainStart >= 0f && h >= rainStart && h < rainEnd) target = rainPow;
			// The cyclone overrides the daily shower, then the region factor applies. In the west,
			// 1 × 0.25 is raised back to 0.7, and in the east 1.2 is capped to 1.
			if(cyclone) target = 1f;
			target *= RegionRain(px, py);
			if(cyclone) target = Math.Max(target, 0.7f);   // cyclone : jamais de cote Est sec
			target = Math.Min(1f, target);
			// Each second closes about 25% of the gap. For example, with target 0.9, rain 0 and dt
			// 0.1, rain becomes 0.0225.
			rain += (target - rain) * Math.Min(1f, dt * 0.25f);   // le ciel monte/descend en douceur
			// At full rain the ground goes from dry to soaked in 40 seconds. Under 0.2 rain it
			// only dries.
			wet = Math.Min(1f, Math.Max(0f, wet + (rain > 0.2f ? rain * dt / 40f : -dt / 300)));   // le sol se detrempe sous la pluie, 5 min pour secher
			// Wind is negative, so it pushes toward lower x: −26 when U.Dist from tile column 450
			// is under 120, and −14 elsewhere.
			windX = cyclone ? (U.Dist(px / 16f, 0f, 450f, 0f) < 120f ? -26 : -14) : 0;
			if(flashT > 0f) flashT -= dt;
			// The chance per tick is one in the argument to Next, and stronger rain shrinks that
			// argument, so lightning becomes more frequent.
			if(rain > 0.6f && inside == null && rnd.Next((int)(900f - rain * 500f)) == 0){
				flashT = 0.12f; thunderT = 1f + (float)rnd.NextDouble();   // eclair, tonnerre un peu apres
			}
			if(thunderT > 0f){ thunderT -= dt; if(thunderT <= 0f) shake = Math.Max(shake, 1.5f); }
			if(cyclone && inside == null && !title){   // vent cyclonique : on te pousse, les voitures aussi
				// Walk and CarFree gate each push, so a blocked body simply stays put.
				if(pcar == null){ float nx = px + windX * dt; if(Walk(nx, py)) px = nx; }
				foreach(Car c in cars){
					if(c.wreck || c.type == (int)TransportType.Boat || c.type == (int)TransportType.Plane)
						continue;
					float nx = c.x + windX * 0.35f * dt;
					if(CarFree(c, nx, c.y, c.ang)) c.x = nx;
				}
			}
		}
		public float MudMul(Car c){   // sol boueux hors des routes : ca ralentit
			// Dry ground, boats and planes are never slowed, even in a cyclone.
			if(wet < 0.2f || c.type == (int)TransportType.Boat || c.type == (int)TransportType.Plane)
				return 1f;
			byte seg = w.At((int)(c.x / 16f), (int)(c.y / 16f));
			if(seg == (byte)OsmSeg.HIGHWAY || seg == (byte)OsmSeg.TRACK || seg == (byte)OsmSeg.PATH)
				return cyclone ? 0.85f : 1f;   // sur route : seul le cyclone ralentit
			// Off-road with wet at 1, a rickshaw keeps 85% speed and other cars 50%. For example,
			// wet 0.6 gives a car 0.7.
			float k = c.type == (int)TransportType.Rickshaw ? 0.15f : 0.5f;
			return 1f - k * wet;
		}
		public string WeatherText(){
			// Checks run in priority order: cyclone, storm, rain, mud, then the time of day.
			if(cyclone) return "CYCLONE " + cycName.ToUpper() + " !";
			if(rain > 0.7f) return "Orage";
			if(rain > 0.25f) return "Pluie";
			if(wet > 0.4f) return "Apres la pluie (pistes boueuses)";
			float h = Hour();
			if(h >= 19f || h < 6f) return "Nuit claire";
			return RainySeason() ? "Chaud et humide" : "Ensoleille";
		}
		public string WeatherForecast(){
			if(wxDay != day) PlanWeather();
			string t = SeasonName() + ". ";
			if(cycStart >= 0f || cyclone)
				t += "ALERTE : cyclone " + cycName + " sur la cote Est" + (cyclone ? " en ce moment !" : " vers " + (int)cycStart + "h !");
			else if(rainStart >= 0f) t += "Averses prevues vers " + (int)rainStart + "h a Tana" + (RainySeason() ? ", pistes boueuses ensuite." : ".");
			else t += "Pas de pluie prevue aujourd'hui.";
			return t;
		}
		void WeatherOverlay(){   // assombrit le monde + gouttes de pluie
			// A cyclone darkens to 0.72. Rain at 1 gives 0.8. A value within 0.01 of 1 skips the
			// pixel pass.
			float a = cyclone ? 0.72f : 1f - rain * 0.2f;
			if(flashT > 0f) a = 1.6f;   // eclair : ecran eclaire
			if(Math.Abs(a - 1f) > 0.01f)
				for(int k = 0; k < buf.Length; k++){
					int c = buf[k];
					int rr = Math.Min(255, (int)(((c >> 16) & 255) * a));
					int gg = Math.Min(255, (int)(((c >> 8) & 255) * a));
					// Blue gets an extra 0.05 when darkening. For example, at 0.72 blue scales by
					// 0.77.
					int b2 = Math.Min(255, (int)((c & 255) * (a < 1f ? a + 0.05f : a)));   // la pluie reste bleutee
					// Forces an opaque alpha and rebuilds each pixel from the scaled channels.
					buf[k] = unchecked((int)0xFF000000) | (rr << 16) | (gg << 8) | b2;
				}
			if(rain < 0.05f) return;
			int drops = (int)(rain * (cyclone ? 420 : 260));
			float slX = cyclone ? -0.9f : -0.25f;   // la pluie tombe de biais dans le vent
			int colL = U.C(175, 190, 215), colR = U.C(140, 160, 190);
			for(int k = 0; k < drops; k++){
				// Multiplying the index by a fixed odd constant gives each drop a stable hash, so
				// drops keep their lanes from frame to frame and only move with gt.
				uint h = (uint)k * 2654435761u;
				float wx = (h % 1000) / 1000f * 600f;
				float speed = 260 + ((h >> 10) % 120);
				float wy = (((h >> 3) % 1000) / 1000f * 270f + gt * speed) % 290f - 10f;
				// The double modulo keeps x non-negative before the offset, and pixels outside
				// 480x270 are skipped below.
				float x = ((wx + wy * slX - gt * 20f * slX) % 600f + 600f) % 600f - 60f;   // deborde des 2 cotes
				for(int t = 0; t < 6; t++){   // goutte = petit trait descendant
					int x2 = (int)(x + slX * t), y2 = (int)(wy + t);
					if(x2 < 0 || y2 < 0 || x2 >= 480 || y2 >= 270) continue;
					buf[y2 * 480 + x2] = t < 3 ? colL : colR;
				}
				// Only every eighth drop can splash, and only on frames where the time-based sum
				// is divisible by 5. Both side pixels stay inside the row because of the range
				// check.
				if((k & 7) == 0){   // flaque : petit splash au point d'impact
					int fx = (int)((h >> 5) % 480u), fy = (int)(((h >> 13) + (uint)(gt * 7f)) % 270u);
					if(((int)(gt * 10f) + k) % 5 == 0 && fx > 0 && fx < 479){
						buf[fy * 480 + fx] = colL; buf[fy * 480 + fx - 1] = colR; buf[fy * 480 + fx + 1] = colR;
					}
				}
			}
		}
		// auto-test des intemperies : teleporte a Tana, force pluie puis cyclone, capture, affiche les chiffres
		public string TestWeather(Action<float> run, Action<string> shot){
			string log = "";
			// The day and clock are saved here and restored at the end, and wxDay = -1 forces a
			// fresh forecast afterwards.
			int d0 = day;
			float t0 = time;
			TestGoto((w.market.X + 7) * 16, (w.market.Y + 15) * 16 + 8);
			// Setting wxDay equal to day stops WeatherTick from replanning and overwriting the
			// forced values.
			day = 2; wxDay = day;
			rainStart = 13f; rainEnd = 17f; rainPow = 0.9f; cycStart = cycEnd = -1f; cyclone = false;
			time = 14f * 60f;   // 14h, averse
			rain = 0f; wet = 0f;
			run(25f);
			log += DateStr() + " 14h : " + SeasonName() + ", meteo = " + WeatherText()
				+ " (pluie " + rain.ToString("0.00") + ", sol mouille " + wet.ToString("0.00") + ")\r\n";
			shot("ma_pluie.png");
			// piste boueuse : vitesse avec un sol detrempe
			wet = 1f;
			Car car = new Car(); car.type = (int)TransportType.TukTuk; car.x = 4800f; car.y = 2248f;
			log += "vitesse max sur piste boueuse : " + (int)(MudMul(car) * 100) + " % (charrette : ";
			car.type = (int)TransportType.Rickshaw;
			log += (int)(MudMul(car) * 100) + " %)\r\n";
			day = 3; wxDay = day;   // jour suivant : cyclone a partir de 12h
			// Setting cycWarned skips the alert message during the run.
			rainStart = rainEnd = -1; cycStart = 12f; cycEnd = 30f; cycName = "Kalo"; cycWarned = true; cyclone = false;
			time = 13f * 60f;
			run(20f);
			log += "13h : cyclone = " + cyclone + ", meteo = " + WeatherText() + ", vent = " + windX + "\r\n";
			log += "previsions : " + WeatherForecast() + "\r\n";
			shot("mb_cyclone.png");
			cyclone = false; cycStart = cycEnd = -1f; rain = 0f; wet = 0f; rainStart = rainEnd = -1f;
			// Clears the fishing event that the cyclone start had set.
			evTown = -1; evMul = 1f;
			day = d0; time = t0; wxDay = -1;
			return log;
		}
	}
}
