/*
 * Gold pickup that adds its stack count to the local player's gold and labels itself with that
 * amount.
 */
using UnityEngine;

//Gold, Mold
public class TorchItemBehaviour_Gold : TorchItemBehaviour
{
    public override void Use(TorchCharacterController charController)
    {
        TorchPCLocalController pc = (TorchPCLocalController)charController;
        if (null == pc)
        {
            return;
        }

        pc.UpdateGold(_stackCount);
    }

    override public void DisplayItemName()
    {
        // Label is the stack count followed by " G"; e.g. a stack of 150 shows as "150 G".
        string strDisplay = _stackCount.ToString() + " G";
        _uiController.ShowItemName(transform, strDisplay);        
    }
}
