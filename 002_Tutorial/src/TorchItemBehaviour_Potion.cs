/*
 * Handles potion use in two ways. Without server control it restores HP or mana locally, counts
 * the use, plays a random sound and runs the base stack update. Under server control it only
 * checks that a potion of that kind remains and sends a use request to the server.
 */
using UnityEngine;

//potion HP MP
public class TorchItemBehaviour_Potion : TorchItemBehaviour
{
    public AudioClip[] _useSounds = null;

    public override void Use(TorchCharacterController charController)
    {
        if (!JDConfig.Instance.IsServerControl())
        {
            // 싱글만..
            if (_itemData.category == TorchItemDef.ItemCategory.HealthPotion)
            {
                if (CampaignManager.Instance.CurHpPotion <= 0) return;

                // The restore percentage is 50 plus the stat bonus times 100; e.g. a bonus of 0.2
                // gives 70, so a character with 1000 max HP gains 700.
                float addHpRatio = 50.0f + (PridaRix.JDGameData.CharStat.AddHpPotionPer * 100); // per 100
                float increaseVal = (float)charController._MaxHP * (addHpRatio / 100f);

                charController.AddHP(increaseVal);                                           
                // Only the use counter is increased here. The remaining-count check above reads
                // CurHpPotion from CampaignManager.
                CampaignManager.Instance.UseHpPotion++;
            }
            else if (_itemData.category == TorchItemDef.ItemCategory.ManaPotion)
            {
                if (CampaignManager.Instance.CurMpPotion <= 0) return;

                float addMpRatio = 50.0f + (PridaRix.JDGameData.CharStat.AddMpPotionPer * 100); // per 100
                float increaseVal = (float)charController._MaxMana * (addMpRatio / 100f);

                charController.AddMana(increaseVal);                                        
                CampaignManager.Instance.UseMpPotion++;
            }

            // Sound
            if (_useSounds != null && _useSounds.Length > 0)
            {
                // The sound plays at the local player's position rather than the item's, with a
                // clip picked at random.
                AudioManager.Instance.Play3DSound(_useSounds[Random.Range(0, _useSounds.Length)], ObjectManager.Instance.GetLocalPC().position, 1.0f, 1.0f, -1.0f, -1.0f);
            }	

            // Base Use lowers the inventory stack and refreshes the item UI, and it runs only in
            // this local branch.
            base.Use(charController);
        }
        else
        {
            // 멀티에서 수량 체크
            if (_itemData.category == TorchItemDef.ItemCategory.HealthPotion)
            {
                if (CampaignManager.Instance.CurHpPotion <= 0)
                    return;
            }
            else if (_itemData.category == TorchItemDef.ItemCategory.ManaPotion)
            {
                if (CampaignManager.Instance.CurMpPotion <= 0)
                    return;
            }
            // Categories other than the two potions skip the count check and are sent straight to
            // the server.
            Network.Instance.SendUseItem(0, _itemData.id, 1);
        }
    }
}
