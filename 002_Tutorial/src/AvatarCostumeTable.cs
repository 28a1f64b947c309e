/*
 * Turns avatar effect tiers into percentage bonuses. Init stores the tier list and its highest
 * count. GetAddStatPer clamps the weapon and costume counts to that maximum and picks the tier
 * whose count matches exactly. Until Init runs, every bonus is zero.
 */
using System;
using System.Collections.Generic;

public class AvatarCostumeTable
{
    public class AvatarCostumeStat
    {
        public float addArmorPer;
        public float addDPSPer;
        public float addHPPer;
    }

    /// <summary>
    /// Set only by Init; while it is null, GetAddStatPer returns an all-zero result.
    /// </summary>
    static private List<obritia.Login.LoginAns.AvatarEffect> _avatarEffectList = null;
    static private uint _maxCount = 0;
    static public void Init(List<obritia.Login.LoginAns.AvatarEffect> list)
    {
        _avatarEffectList = list;

        foreach (var avatarEffect in _avatarEffectList)
        {
            // _maxCount is static and is not reset here, so a second Init can only raise it, never
            // lower it.
            _maxCount = Math.Max(avatarEffect.count, _maxCount);
        }
    }

    static public uint GetMaxAvatarCount()
    {
        return _maxCount;
    }

    static public AvatarCostumeStat GetAddStatPer(uint weaponCount, uint costumeCount)
    {
        var ret = new AvatarCostumeStat() { addArmorPer = 0.0f, addDPSPer = 0.0f, addHPPer = 0.0f };
        if (null == _avatarEffectList)
        {
            return ret;
        }

        // Example: with _maxCount 5, weaponCount 7 and costumeCount 3 become 5 and 3, and
        // combineCount is 3. DPS comes from the tier with count 5, and armor and HP from the tier
        // with count 3.
        weaponCount = System.Math.Min(weaponCount, _maxCount);
        costumeCount = System.Math.Min(costumeCount, _maxCount);

        var combineCount = System.Math.Min(weaponCount, costumeCount);
        // Matching needs exact equality, so a count with no tier keeps its bonus at 0. If two
        // tiers share a count, the later one wins.
        foreach (var avatarEffect in _avatarEffectList)
        {
            if (avatarEffect.count == weaponCount)
            {
                // The table stores hundredths of a percent-style value; 250 becomes 2.5.
                ret.addDPSPer = avatarEffect.addDPSPer100 / 100.0f;
            }

            if (avatarEffect.count == costumeCount)
            {
                ret.addArmorPer = avatarEffect.addArmorPer100 / 100.0f;
            }

            if (avatarEffect.count == combineCount)
            {
                ret.addHPPer = avatarEffect.addHPPer100 / 100.0f;
            }
        }

        return ret;
    }
}
