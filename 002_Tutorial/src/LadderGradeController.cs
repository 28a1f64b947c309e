/*
 * Shows a ladder grade on the attached UIButton. Grades 1 to 18 fall into six groups of three, and
 * each group has its own material. Within a group, the position is drawn as one to three "I"
 * characters. Apply runs on enable, on start, and whenever a new grade is passed in.
 */
using UnityEngine;

public class LadderGradeController : MonoBehaviour
{
	public Material _matBronze;
	public Material _matSilver;
	public Material _matGold;
	public Material _matDiamond;
	public Material _matChallenger;
	public Material _matChampion;

	int _ladderGrade = 0;

	void OnEnable()
	{
		Apply();
	}

	void Start()
	{
		Apply();
	}

	public void Apply(uint ladderGrade)
	{
		_ladderGrade = (int)ladderGrade;
		Apply();
	}

	void Apply()
	{
		UIButton button = transform.GetComponent<UIButton>();

		// Values outside 1 to 18 keep whatever material the button already had.
		if( 1 <= _ladderGrade && _ladderGrade <= 3 )
			button.SetMaterial(_matBronze);
		else if( 4 <= _ladderGrade && _ladderGrade <= 6 )
			button.SetMaterial(_matSilver);
		else if( 7 <= _ladderGrade && _ladderGrade <= 9 )
			button.SetMaterial(_matGold);
		else if( 10 <= _ladderGrade && _ladderGrade <= 12 )
			button.SetMaterial(_matDiamond);
		else if( 13 <= _ladderGrade && _ladderGrade <= 15 )
			button.SetMaterial(_matChallenger);
		else if( 16 <= _ladderGrade && _ladderGrade <= 18 )
			button.SetMaterial(_matChampion);

		button.Text = string.Empty;
		// For grade 5, (5 - 1) % 3 + 1 = 2 gives "II". For grade 0, the C# remainder of -1 is -1,
		// so the count is 0 and the text stays empty.
		for( int i = (_ladderGrade - 1) % 3 + 1; i > 0; --i )
			button.Text += "I";
	}
}
