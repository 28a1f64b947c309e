/*
 * Serializable group pairing drop contexts with a drop count range, where the maximum starts at 1.
 */
using UnityEngine;
using System;

namespace TorchItemDef
{
    [Serializable]
    public class ItemDropGroup
    {
        public int minDropCount;
        public ItemDropContext[] _listItemDrops;
        public int maxDropCount = 1;
    }
}
