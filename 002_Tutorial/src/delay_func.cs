/// <summary>
/// A callback run later (UnityUtil.DelayCallBack, DelayFrameCallBack).
/// </summary>
public delegate void delay_func();
