/*
 * Grants a weapon, selects it on first gain, and adds twice its ammo count on every call.
 */
namespace GasyCity
{
    partial class Game
    {
        public void GiveWeapon(int wi){if(!hasW[wi]){hasW[wi]=true;curW=wi;}ammo[wi]+=WAmmoN[wi]*2;}
    }
}
