/*
 * Shows a loading page as a persistent singleton and passes a scene-loading AsyncOperation to that
 * page for monitoring. ShowLoadingPage, a coroutine, picks a prefab name from JDConfig's intro
 * flag, level index, theme and room type. It then waits for AssetBundleManager to load the loading
 * assets, instantiates the prefab from Resources and calls LoadingController.Show. StartLoading
 * later hands the operation to that controller's Monitor and clears the title message. _page is
 * the only shared state: while it is set, ShowLoadingPage does nothing, and while it is unset,
 * StartLoading returns false.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

using obritia.Game;

// 로딩 페이지 관리.. 싱글턴으로 상주한다
public class TorchLoadingManager : MonoBehaviour {

    private GameObject      _page = null;       // 생성된 로딩페이지.
    
    //----
    private static TorchLoadingManager _instance = null;
    public static TorchLoadingManager Instance {
        get {
            if (_instance == null)
            {
                _instance = FindObjectOfType(typeof(TorchLoadingManager)) as TorchLoadingManager;
                if (_instance == null)
                {
                    // As with JDConfig, this relies on the LoadingManager prefab carrying this
                    // component. Its Awake registers the instance before the second search.
                    GameObject prefab = Resources.Load("LoadingManager") as GameObject;
                    GameObject go = Instantiate(prefab) as GameObject;
                    _instance = FindObjectOfType(typeof(TorchLoadingManager)) as TorchLoadingManager;
                }
            }

            return _instance;
        }
    }

    //-------------
    void Awake()
    {
        // Has no duplicate check, so the most recently awoken instance replaces _instance.
        _instance = this;
        DontDestroyOnLoad(transform.gameObject);
        DontDestroyOnLoad(this);
    }

    public GameObject GetCurrLoadingPage()
    {
        return _page;
    }

    /// <summary>
    /// Checks in priority order: the intro, then the fixed level indexes 103, 801 and 110, then a
    /// themed random pick for single and crack rooms, then the room type, and finally the village
    /// page.
    /// </summary>
    private string getPrefabName(bool isIntro)
    {
        if(isIntro)
        {
            return "Loading_Intro";
        }

        // 특정 스테이지. 
        uint idx = JDConfig.Instance._levelIndex;
        switch (idx)
        {
            case 103:       // 도감.
            case 801:       // 도감.
                {
                    return "Loading_Skill";
                }

            case 110:       // 장비구슬 도전과제.
                {
                    return "Loading_Item";
                }

        }

        if( JDConfig.Instance.IsSingleNormal() || 
            JDConfig.Instance.IsCrack())      
        {
            uint theme = JDConfig.Instance.GetTheme();     // 스테이지별 배경번호

            // 일반스테이지인 경우
            switch(theme)
            {
                case 1:     // 숲.
                    {
                        // Random.Range with int arguments returns 0 to 99, so values below 30 give
                        // a 30 percent chance. Otherwise the break falls through to the room-type
                        // choice.
                        int percent = UnityEngine.Random.Range(0, 100);
                        if (percent < 30)
                        {
                            return "Loading_Skill";
                        }
                    }
                    break;

                case 2:     // 사막.
                case 3:     // 용암.
                    {
                        int percent = UnityEngine.Random.Range(0, 100);
                        if (percent < 30)
                        {
                            return "Loading_Item";
                        }
                    }
                    break;
            }
        }

        // 일반 스테이지
        switch (JDConfig.Instance._roomType)
        {
            // None uses the village page, the same as the fallback.
            case RoomType.None:
                {
                    return "Loading_Village";
                }

            case RoomType.Single_Normal:
                {
                    return "Loading_Single";
                }

       
            case RoomType.Multi_Crack:
                {
                    return "Loading_Single";
                }

            case RoomType.Daily_Dungeon:
                {
                    return "Loading_Single";
                }


            case RoomType.Multi_BossRaid:          // 보스 레이바
            case RoomType.Multi_BossRaid_Menu:
                {
                    return "Loading_BossRaid";
                }

            case RoomType.Multi_Village:          // 멀티 마을.
                {
                    return "Loading_Village";
                }
                

            case RoomType.PVP_Solo:                
            case RoomType.PVP_Solo_Menu:            
            case RoomType.PVP_Avatar:              
            case RoomType.PVP_Old:                  
            case RoomType.PVP_Old_Menu:             
            case RoomType.PVP_Juggernaut:         
                {
                    return "Loading_DeathMatch";
                }
                
        }

        // Room types not listed above, such as Multi_Labyrinth and Multi_Tower, get the village
        // page.
        return "Loading_Village";
    }

    public IEnumerator ShowLoadingPage(bool isIntro = false)
    {
        if (null != _page)
        {
            yield break;        // p만들어진상태에서 또 만들려고 한다면..최초 MainMenu에서 NetworkLoading에서 만들었는데, 또 요청하면 만들지말자.
        }

        // The prefab name is chosen from JDConfig's state as it is at this moment, before the
        // asset load yields.
        string prefabName = getPrefabName(isIntro);

        // Waits for the loading assets to finish before Resources.Load, so the prefab can be
        // found.
        yield return StartCoroutine(AssetBundleManager.Instance.LoadLoadingAsset());    // 로딩 에셋 로딩..

        GameObject prefab = Resources.Load(prefabName) as GameObject;
        if (null == prefab)
        {
            // If the prefab is missing, _page stays null, and StartLoading then returns false so
            // the scene still loads.
            yield break;        // 로딩페이지가 없어도 진행.. 플레이할 수 있도록.
        }

        _page = Instantiate(prefab) as GameObject;     // 로딩페이지 만듬.
        if( null == _page )
        {
            yield break;
        }

        // 로딩페이지 형태만들고, 진행시키기 시작
        LoadingController pageController = _page.GetComponent<LoadingController>();
        pageController.Show( isIntro );        // 로딩 페이지.
    }

    public bool IsShow()
    {
        return _page != null ? true : false;
    }

    /// <summary>
    /// Returns false without a page, so the caller only loads the scene. Otherwise the page's
    /// controller follows the operation's progress.
    /// </summary>
    public bool StartLoading(AsyncOperation op, bool isIntro = false)
    {
        if( null == _page )        // 페이지 없으면.. 그냥..
        {
            return false;        // 씬로딩..만해준다.
        }

        // 로딩상태 기본화면 그려준 것을 따라 모니터링.
        LoadingController pageController = _page.GetComponent<LoadingController>(); 
        pageController.Monitor(op);                    
     
        // 타이틀 메세지 삭제.
        if(null != TorchTitleMessage.Instance)
        {
            // Clears any title message left on screen once monitoring begins.
            TorchTitleMessage.Instance.Clear();
        }

        return true;
    }
}
