/*
 * Serializable item data: a stat holding a minimum and maximum value, and requirements pairing a
 * class with a level.
 */
using UnityEngine;
using System;

namespace TorchItemDef
{
    [Serializable]
    public class ItemStat
    {
        public float minValue;
        public float maxValue;
    }

    [Serializable]
    public class ItemReqs
    {
        public CharClass classReq;
        /// <summary>
        /// Write-only; assigning stores the value in the private field below.
        /// </summary>
        public int levelReq
        {
            set { _levelReq = value; }
        }
        private int _levelReq;
    }
}
