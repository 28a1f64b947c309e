using UnityEngine;
using obritia.Common;

// Accessary
public class TorchItemBehaviour_Accessary : TorchItemBehaviour 
{
}
