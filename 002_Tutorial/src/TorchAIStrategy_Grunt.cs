/*
 * Uses the base TorchAIStrategy behaviour unchanged, adding nothing.
 */
using UnityEngine;

public class TorchAIStrategy_Grunt : TorchAIStrategy {
}
