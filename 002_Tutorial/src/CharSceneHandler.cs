using UnityEngine;

using System.Collections;


public class CharSceneHandler : MonoBehaviour {

    public CharSceneHandler()
    {
    }

	/// <summary>
	/// Loading has to run as a coroutine, because the prefab load may take several frames.
	/// </summary>
	private void Awake() 
	{	
		StartCoroutine( processStart() );
	}


	private IEnumerator processStart() 
	{
		// The spinner stays up until the menu is on the stack, and it is hidden only at the end of
		// processStart.
		TorchSpinner.Instance.ShowSpinner(true);

		// should be loaded in splash scene, but we add codes to load if missing
		if ( null == CharBackgroundController.GetPrefab() ) {
			yield return StartCoroutine( CharBackgroundController.ProcessLoadPrefab() );
		}

		// The background is created from the prefab, so the prefab must be loaded before this
		// point.
		CharBackgroundController.CreateBackgroundObj(true);

        UIStackManager uim = UIStackManager.Instance;

        GameObject menu = uim.InstantiateWithCachedPrefab("Menu_Char", null);
		if ( null != menu ) {
	        // The menu is pushed only when instantiation worked; if it failed, the scene shows
	        // just the background.
	        uim.AddNearest("UISTACK_CHAR", menu, 0f);
        }


		// The prefab is only needed to create the background, so it is released right after.
		CharBackgroundController.UnloadPrefab();

		TorchSpinner.Instance.ShowSpinner(false);

        yield break;
	}

} // end of class
