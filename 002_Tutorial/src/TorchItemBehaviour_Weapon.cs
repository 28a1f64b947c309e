/*
 * Weapon item data holder with minimum and maximum attack and options keyed by option name, adding
 * no behaviour beyond the base item.
 */
using UnityEngine;
using System.Collections.Generic;
using obritia.Common;
using obritia.Client;

// Weapon, 3C, 2H weapon
public class TorchItemBehaviour_Weapon : TorchItemBehaviour
{
    public uint _attackMinVal;
    public uint _attackMaxVal;
    public Dictionary<TorchItemDef.ItemData.OptionName, ItemOption> _options = new Dictionary<TorchItemDef.ItemData.OptionName, ItemOption>();
}
