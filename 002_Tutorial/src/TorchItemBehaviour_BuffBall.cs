using UnityEngine;
using obritia.Common;

// Buff Ball
public class TorchItemBehaviour_BuffBall : TorchItemBehaviour
{    
}
