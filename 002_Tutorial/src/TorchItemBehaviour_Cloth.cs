/*
 * Item behaviour for wearable armor pieces. Using one passes its item data to the character's
 * customizer, which loads the matching appearance part.
 */
using UnityEngine;
using System.Collections.Generic;
using obritia.Common;

// Cloth - body, shoulder, feet, gloves, helmet
public class TorchItemBehaviour_Cloth : TorchItemBehaviour
{
    /// <summary>
    /// Set name, armor value and options keyed by option name are public data for other code, and
    /// Use reads none of them.
    /// </summary>
    public string _wearingSetName;
    public uint _armorVal;
    public Dictionary<TorchItemDef.ItemData.OptionName, ItemOption> _options = new Dictionary<TorchItemDef.ItemData.OptionName, ItemOption>();


    public override void Use(TorchCharacterController charController)
    {
        // A character without a customizer component ignores the item.
        TorchCharacterCustomizer customizer = charController.transform.GetComponent<TorchCharacterCustomizer>();
        if (null == customizer) return;

        customizer.LoadCustomizingPart(_itemData);
    }
}
