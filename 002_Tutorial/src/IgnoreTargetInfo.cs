/*
 * Holds a target Transform, a tick count that starts at 3, and a last-check timestamp.
 */
using System;
using UnityEngine;

public class IgnoreTargetInfo
{
    public int ignore_tick = 3;
    public DateTime last_check_time;
    public Transform transform;
}
