/*
 * Sets up the village scene: Awake hides the ambient player object, and Start shows it again and
 * starts the village music, creates the local player if none exists, then initialises the scene
 * handler and sets the menu phase.
 */
using UnityEngine;

public class VillageScene : MonoBehaviour {
	
	public AudioClip _ambientVillage;
	public Transform _ambientPlayer;
	
	void Awake()
	{
		if (null != _ambientPlayer)
			(_ambientPlayer as Transform).gameObject.SetActiveRecursively(false);
	}
	
	// Use this for initialization
	void Start () 
	{
		if (null != _ambientPlayer)
		{
			(_ambientPlayer as Transform).gameObject.SetActiveRecursively(true);
			AudioManager.Instance.PlayBackGroundMusic(_ambientVillage, 0.1f, 0.85f);
		}
		
		CreateLocalPC();
			
		ProtoLevelSceneHandler.Instance.Init();
		JDConfig.Instance.SetMenuPhase(true, false);
	}
	
	void CreateLocalPC()
	{
		// The player is created only once, from the class of the selected character.
		if (null == ObjectManager.Instance.GetLocalPC())
			SceneManager.CreateLocalPC(PridaRix.JDGameData.GetSelectedCharData().classType);
	}
}
