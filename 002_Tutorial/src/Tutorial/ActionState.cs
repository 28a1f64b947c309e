namespace Tutorial
{
	/// <summary>
	/// Progress of a tutorial action: not started, running, finished.
	/// </summary>
	public enum ActionState
	{
		Ready,
		Doing,
		Done,
	}
}
