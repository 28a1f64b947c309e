using UnityEngine;

/// <summary>
/// The clock of a timed stage (single time attack, crack, tower floor, boss raid, daily dungeon,
/// labyrinth): counts the rest time down, shows it on the in-game UI's timer, and keeps the wave
/// and tower level of the run. StopTimer(false) pauses it (ResumeTimer goes on); StopTimer(true)
/// ends the run. The rest time stays readable for the result dialogs.
/// </summary>
public class TimeAttackContext : MonoBehaviour
{
	private static TimeAttackContext _instance = null;
	public static TimeAttackContext Instance
	{
		get
		{
			if (_instance == null)
			{
				_instance = FindObjectOfType(typeof(TimeAttackContext)) as TimeAttackContext;
				if (_instance == null)
				{
					GameObject go = new GameObject();
					go.name = "TimeAttackContext";
					_instance = go.AddComponent<TimeAttackContext>();
				}
			}
			return _instance;
		}
	}

	public int Wave = 1;
	public int TowerLevel = 1;

	private float _totalTime = 0;
	private float _restTime = 0;
	private bool _started = false;
	private bool _running = false;
	private int _totalMobCount = 0;

	void Awake()
	{
		_instance = this;
		DontDestroyOnLoad(gameObject);
	}

	void OnDestroy()
	{
		if (_instance == this)
			_instance = null;
	}

	void Update()
	{
		if (!_running)
			return;

		_restTime = Mathf.Max(0, _restTime - Time.deltaTime);
		showTimer();
	}

	/// <summary>
	/// Starts a run of totalTime seconds at most, with timeAtStart seconds on the clock.
	/// </summary>
	public void StartTimeAttack(float totalTime, float timeAtStart)
	{
		_totalTime = totalTime;
		_restTime = Mathf.Min(timeAtStart, totalTime);
		_started = true;
		_running = true;
		showTimer();
	}

	public void StopTimer(bool end = false)
	{
		_running = false;
		if (end)
			_started = false;
	}

	public void ResumeTimer()
	{
		if (_started)
			_running = true;
	}

	public bool IsStarted()
	{
		return _started;
	}

	public bool IsTimeExpired()
	{
		return _started && _restTime <= 0;
	}

	public float GetRestTime()
	{
		return _restTime;
	}

	public void SyncTime(float restTime)
	{
		_restTime = (_totalTime > 0) ? Mathf.Min(restTime, _totalTime) : restTime;
		showTimer();
	}

	public void SetTotalMobCount(int count)
	{
		_totalMobCount = count;
	}

	/// <summary>
	/// A gained-time effect has reached the timer: show the clock as it is now.
	/// </summary>
	public void OnFinishTimeGainEffect()
	{
		showTimer();
	}

	private void showTimer()
	{
		UIRootController ui = UIRootController.Instance;
		if (null == ui || null == ui._btnTimer)
			return;

		ui._btnTimer.gameObject.SetActive(_started);
		TorchStringTable st = TorchStringTable.Instance;
		string timerText = string.Format(st.GetString("min_sec", true), (int)(_restTime / 60), (int)(_restTime % 60));
		ui._btnTimer.Text = st.GetString("remain_time", true) + " " + timerText;
	}
}
