/*
 * When the current character's controller collider enters this trigger, no mission is set and the
 * character can move, the shop opens with this trigger's exit point. The character is then aligned
 * in the shop, the player's actions are cancelled, the shop music starts and CurrentShopID becomes
 * the spawn point.
 */
using UnityEngine;

public class AccessoryShopTrigger : MonoBehaviour
{
    public AccessoryShop shop;
    public Transform ExitPos;
    public int CurrentShopID;

    void OnTriggerEnter(Collider col)
    {
        if(GMRewrite.currentMission)
        {
            return;
        }

        // Only the current character's own controller collider counts, so any other collider
        // entering is ignored.
        if (col.Equals(GMRewrite.currentCharacter.ccont))
        {
            var e = GMRewrite.currentCharacter;

            if(e.canMove)
            {
                
                shop.Exit = ExitPos.gameObject;
                shop.ToggleEnabled(true);
                shop.AlignCharacter(e);
                (e as PlayerController).CancelEverything(false);
                AudMgr.PlayBGM(AudMgr.instance.LegendsShopMusic);
                
                
                GMRewrite.spawnPoint = CurrentShopID;
                
            }
        }
    }
}
