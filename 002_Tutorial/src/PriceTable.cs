/*
 * Holds game-wide prices and costs as static fields, which the two UpdateTable overloads fill from
 * server PriceContext messages. The room-entry message sets most values, and the login message
 * sets the guild creation costs. A field is overwritten only when the incoming value is positive,
 * so a zero keeps whatever was stored before. Stored values start at 0, except the two exp fields.
 * Incoming values are cast to int before being stored.
 */
using UnityEngine;

public class PriceTable
{
    /// <summary>
    /// Like the other fields without an initializer, this stays 0 until a message brings a positive
    /// value for it.
    /// </summary>
    public static int HPPotion_Gold;
    
    public static int MPPotion_Gold;

    public static int CreateGuild_Gem;

    public static int CreateGuild_Gold;

    public static int CampaignResurrect_Gem;

    public static int BossRaidResurrect_Gem;

    public static int DeathMatchResurrect_Gem;

    public static int DeathMatchSoloResurrect_Gem;

    public static int CraftListRefresh_Gem;

    public static int Roulette_Gem;

    public static int Identify_Gem;

    public static int ExpBooster_Gem;

    public static int ExpBooster_Gold;

    public static int SpdBooster_Gem;

    public static int CampaignNormal_Energy;
    public static int CampaignHard_Energy;
    public static int CampaignVeryHard_Energy;
    public static int CampaignCrack_Energy;

    public static int DailyDungeon_Energy;
    public static int DailyDungeonResurrect_Gem;
    public static int DailyDungeonRerun_Gem;

    public static int Labyrinth_Energy;
    public static int LabyrinthResurrect_Gem;
    public static int RuneListRefresh_Gem;

    public static int BossRaidAwakenSummonCost;
    public static int BossRaidAwakenEnterCost;

    /// <summary>
    /// These start at 200 and keep that value until a room-entry message brings a positive one.
    /// </summary>
    public static int enchantGemExp = 200;
    public static int fusionExpGem = 200;

    /// <summary>
    /// A null context leaves every field unchanged.
    /// </summary>
    public static void UpdateTable(obritia.Game.EnterRoomAns.PriceContext pc)
    {
        if(null == pc) { return; }


        // For example, an hpPotionGold of 0 leaves HPPotion_Gold at its earlier value instead of
        // setting it to 0.
        if(0 < pc.hpPotionGold) { HPPotion_Gold = (int)pc.hpPotionGold; }

        if(0 < pc.mpPotionGold) { MPPotion_Gold = (int)pc.mpPotionGold; }

        if (0 < pc.campaignResurrectGem) { CampaignResurrect_Gem = (int)pc.campaignResurrectGem; }

        if (0 < pc.bossRaidResurrectGem) { BossRaidResurrect_Gem = (int)pc.bossRaidResurrectGem; }

        if (0 < pc.deathMatchResurrectGem) { DeathMatchResurrect_Gem = (int)pc.deathMatchResurrectGem; }

        if (0 < pc.deathMatchSoloResurrectGem) { DeathMatchSoloResurrect_Gem = (int)pc.deathMatchSoloResurrectGem; }

        if (0 < pc.craftListRefreshGem) { CraftListRefresh_Gem = (int)pc.craftListRefreshGem; }

        if (0 < pc.rouletteGem) { Roulette_Gem = (int)pc.rouletteGem; }

        if (0 < pc.identifyGem) { Identify_Gem = (int)pc.identifyGem; }

        if (0 < pc.expBoosterGem) { ExpBooster_Gem = (int)pc.expBoosterGem; }

        if (0 < pc.expBoosterGold) { ExpBooster_Gold = (int)pc.expBoosterGold; }

        if (0 < pc.spdBoosterGem) { SpdBooster_Gem = (int)pc.spdBoosterGem; }

        if (0 < pc.campaignNormalEnergy) { CampaignNormal_Energy = (int)pc.campaignNormalEnergy; }

        if (0 < pc.campaignHardEnergy) { CampaignHard_Energy = (int)pc.campaignHardEnergy; }

        if (0 < pc.campaignVeryHardEnergy) { CampaignVeryHard_Energy = (int)pc.campaignVeryHardEnergy; }

        if (0 < pc.campaignCrackEnergy) { CampaignCrack_Energy = (int)pc.campaignCrackEnergy; }


        if (0 < pc.dailyDungeonEnergy) { DailyDungeon_Energy = (int)pc.dailyDungeonEnergy; }

        if (0 < pc.dailyDungeonRerunGem) { DailyDungeonRerun_Gem = (int)pc.dailyDungeonRerunGem; }


        if (0 < pc.labyrinthEnergy) { Labyrinth_Energy = (int)pc.labyrinthEnergy; }

        if (0 < pc.labyrinthResurrectGem) { LabyrinthResurrect_Gem = (int)pc.labyrinthResurrectGem; }


        // The rune list cost is read from runeCraftRefreshGem.
        if (0 < pc.runeCraftRefreshGem) { RuneListRefresh_Gem = (int)pc.runeCraftRefreshGem; }


        // Both awaken costs come from the stone counts in the message.
        if (0 < pc.bossRaidAwakenSummonStone) { BossRaidAwakenSummonCost = (int)pc.bossRaidAwakenSummonStone; }

        if (0 < pc.bossRaidAwakenEnterStone) { BossRaidAwakenEnterCost = (int)pc.bossRaidAwakenEnterStone; }


        if (0 < pc.enchantGemExp) { enchantGemExp = (int)pc.enchantGemExp; }

        if (0 < pc.fusionExpGem) { fusionExpGem = (int)pc.fusionExpGem; }
    }


    /// <summary>
    /// The login context carries only the guild creation prices; every other field is left as it is
    /// here.
    /// </summary>
    public static void UpdateTable(obritia.Comm.CommLoginAns.PriceContext pc)
    {
        if (null == pc) { return; }


        if (0 < pc.createGuildGold) { CreateGuild_Gold = (int)pc.createGuildGold; }
        
        if (0 < pc.createGuildGem) { CreateGuild_Gem = (int)pc.createGuildGem; }
    }
}
