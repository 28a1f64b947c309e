/*
 * Loads a table of localized strings, plus the matching font asset and material, for the player's
 * language, and exposes them through a singleton that is found or spawned on demand. GetLangId
 * resolves the language once, from saved settings or else from the system language, and saves the
 * result back. Awake calls Init, which builds the table from a Resources asset only while the
 * table is empty. processBuildLookUpTable later switches language by loading a bundled table and
 * rebuilding. Font lookups cache their Resources loads in the per-language FontContext fields, so
 * later calls reuse them.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;
using System.IO;

[ExecuteInEditMode]
public class TorchStringTable : MonoBehaviour {
	
	[System.Serializable]
	public class FontContext
	{
		public TextAsset	 _font;
		public Material		 _fontMat;
	}
	
	public FontContext 		_koreanFont;
	public FontContext 		_englishFont;
	public FontContext		_japaneseFont;
	public FontContext 		_chineseFont;
	public FontContext		_westernSharedFont;
	public FontContext		_eastAsiaSharedFont;
	public FontContext		_thailandFont;
	public FontContext		_turkeyFont;
	public FontContext		_currencyFont;
	/// <summary>
	/// Set by updateFontContext to one of the per-language objects, not a copy of it, so filling
	/// this in also fills that language's field.
	/// </summary>
	[HideInInspector] public FontContext		_currFontContext;
	/// <summary>
	/// Stays e_Undefined until GetLangId resolves it, which makes that resolution happen only once.
	/// </summary>
	obritia.Common.Lang		_langId = obritia.Common.Lang.e_Undefined;
	
	/// <summary>
	/// While true, Instance returns null and Awake and Start do nothing.
	/// </summary>
	static bool				_quit = false;
	
	/// <summary>
	/// Maps each string key to its text in the current language; an empty table counts as not
	/// initialized.
	/// </summary>
	Dictionary<string, string> _table = new Dictionary<string, string>();
	
#region Singleton
	static TorchStringTable m_instance = null;
	public static TorchStringTable Instance
	{
		get
		{
			if (_quit) return null;
			
			// Looks for an existing component first. If there is none, it spawns the StringTable
			// prefab from Resources and searches again; if the prefab carries no such component,
			// null is returned.
			if( _instance == null)
			{
				_instance = FindObjectOfType(typeof(TorchStringTable)) as TorchStringTable;
				if(_instance == null)
				{
					GameObject genPrefab = Resources.Load("StringTable") as GameObject;
					GameObject obj = (GameObject)Instantiate(genPrefab);
					
					_instance = FindObjectOfType(typeof(TorchStringTable)) as TorchStringTable;
					
					genPrefab = null;
				}
			}						
			return _instance;
		}
	}
	
	static TorchStringTable _instance
	{
		get
		{
			return m_instance;
		}
		set
		{
			m_instance = value;
		}
	}
	
	void Awake()
	{
		if (_quit) return;
		
		// Each Awake overwrites the singleton, so the most recently awakened component becomes
		// Instance.
		_instance = this;
		Init();
	}
	
	void Start()
	{
		if (_quit) return;
		
		// The component also runs in edit mode, so it is kept across scene loads only while
		// playing.
		if(Application.isPlaying)
		{
			DontDestroyOnLoad(this);
			DontDestroyOnLoad(this.transform.gameObject);
		}
	}
#endregion

	public void Init()
	{
		PridaRix.JDGameData.GetInstallId();
		// Builds only while the table is empty, so repeated calls do not reload it.
		if (IsInited() == false) {
			buildLookUpTable();
		}
	}
	
	public bool IsInited()
	{
		return _table.Count > 0 ? true : false;
	}
    
    /// <summary>
    /// Maps a language to the base name of its font resources; unlisted languages, English
    /// included, use Quattrocento.
    /// </summary>
    static public string GetFontName(obritia.Common.Lang langId)
    {
        string fontName = "Quattrocento";

		// check font name
		switch(langId)
		{
		case obritia.Common.Lang.e_Ko:
			fontName = "NanumGothic";
			break;
			
		case obritia.Common.Lang.e_Ja:
			fontName = "Japanese";
			break;
			
		case obritia.Common.Lang.e_ZhHans:
		case obritia.Common.Lang.e_ZhHant:
			fontName = "Chinese";
			break;

		case obritia.Common.Lang.e_Ru:
		case obritia.Common.Lang.e_De:
		case obritia.Common.Lang.e_Fr:
		case obritia.Common.Lang.e_It:
		case obritia.Common.Lang.e_Es:
		case obritia.Common.Lang.e_Pt:
			fontName = "WesternShared";
			break;

		case obritia.Common.Lang.e_Id:
		case obritia.Common.Lang.e_Vi:
		case obritia.Common.Lang.e_Ms:
			fontName = "EastAsiaShared";
			break;
		
		case obritia.Common.Lang.e_Th:
			fontName = "Thailand";
			break;
			
		case obritia.Common.Lang.e_Tr:
			fontName = "Turkish";
			break;
        }
		
        return fontName;
    }

	/// <summary>
	/// Same mapping as GetFontName, used by this component's Resources fallbacks.
	/// </summary>
	string getFontName(obritia.Common.Lang langId)
	{
		string fontName = "Quattrocento";
		
		// check font name
		switch(langId)
		{
		case obritia.Common.Lang.e_Ko:
			fontName = "NanumGothic";
			break;
			
		case obritia.Common.Lang.e_Ja:
			fontName = "Japanese";
			break;
			
		case obritia.Common.Lang.e_ZhHans:
		case obritia.Common.Lang.e_ZhHant:
			fontName = "Chinese";
			break;

		case obritia.Common.Lang.e_Ru:
		case obritia.Common.Lang.e_De:
		case obritia.Common.Lang.e_Fr:
		case obritia.Common.Lang.e_It:
		case obritia.Common.Lang.e_Es:
		case obritia.Common.Lang.e_Pt:
			fontName = "WesternShared";
			break;

		case obritia.Common.Lang.e_Id:
		case obritia.Common.Lang.e_Vi:
		case obritia.Common.Lang.e_Ms:
			fontName = "EastAsiaShared";
			break;
		
		case obritia.Common.Lang.e_Th:
			fontName = "Thailand";
			break;
			
		case obritia.Common.Lang.e_Tr:
			fontName = "Turkish";
			break;
		}
		
		return fontName;
	}
	
	void updateFontContext()
	{
		obritia.Common.Lang langId = GetLangId();

		// to update, set _currFontContext._font and _currFontContext._fontMat
		switch(langId)
		{
		case obritia.Common.Lang.e_Ko:
			_currFontContext = _koreanFont;
			break;

		case obritia.Common.Lang.e_Ja:
			_currFontContext = _japaneseFont;
			break;
			
		case obritia.Common.Lang.e_ZhHans:
		case obritia.Common.Lang.e_ZhHant:
			_currFontContext = _chineseFont;
			break;

		case obritia.Common.Lang.e_Ru:
		case obritia.Common.Lang.e_De:
		case obritia.Common.Lang.e_Fr:
		case obritia.Common.Lang.e_It:
		case obritia.Common.Lang.e_Es:
		case obritia.Common.Lang.e_Pt:
			_currFontContext = _westernSharedFont;
			break;

		case obritia.Common.Lang.e_Id:
		case obritia.Common.Lang.e_Vi:
		case obritia.Common.Lang.e_Ms:
			_currFontContext = _eastAsiaSharedFont;
			break;
		
		case obritia.Common.Lang.e_Th:
			_currFontContext = _thailandFont;
			break;
			
		case obritia.Common.Lang.e_Tr:
			_currFontContext = _turkeyFont;
			break;
			
		default:
			_currFontContext = _englishFont;
			break;
		}
		
		// If either the font or the material is missing, both are reloaded by name and written
		// into the chosen context, which also replaces any value assigned in the Inspector.
		if(null == _currFontContext._font || null == _currFontContext._fontMat)
		{
			string fontName = getFontName(langId);
			
			TextAsset fontAssets = Resources.Load(fontName) as TextAsset;
			_currFontContext._font = fontAssets;
			
			Material fontMat = Resources.Load(fontName+"Mat") as Material;
			_currFontContext._fontMat = fontMat;
		}
	}

	void buildLookUpTable()
	{
		// The table must be cleared first because buildTable uses Dictionary.Add, which throws on
		// a key that is already present.
		_table.Clear();
		updateFontContext();

		BuildStringTable();
	}

	void BuildStringTable()
	{
		// Loads the table bundled in Resources; RebuildStringTable is the entry point for tables
		// loaded elsewhere.
		TextAsset bindata = Resources.Load("LocalizedStringTable_Logo", typeof(TextAsset)) as TextAsset;
		buildTable(bindata);
	}
	
	public void RebuildStringTable(TextAsset bindata)
	{
		_table.Clear();
		buildTable(bindata);
	}
	
	void buildTable(TextAsset bindata)
	{
		// Copies the asset's bytes into a stream rewound to the start for the serializer; bindata
		// must not be null.
		MemoryStream ms = new MemoryStream();
		ms.Write( bindata.bytes, 0, bindata.bytes.Length );
		ms.Position = 0;
		obritia.Client.TableString tableInst = null;
		try
		{
			tableInst = _serializer.Deserialize(ms, null, typeof(obritia.Client.TableString)) as obritia.Client.TableString;
		}
		catch
		{
			// If deserialization fails, the method returns and leaves the table as the caller left
			// it, which is empty for both callers.
			return;
		}
		
		// load local table data
		long langIndex = (long)GetLangId();
		foreach(obritia.Client.TableString.Record table in tableInst.records){
			
			// Language enum values act as 1-based column numbers, so a language whose value is 3
			// reads localString[2].
			string s = table.localString[(int)(langIndex - 1)];		// po translation in utf8
			// An empty translation falls back to column 1, which the code treats as English.
			if(s.Length == 0) {
				s = table.localString[1];							// default: english
			}
			// Add throws if two records share a key.
			_table.Add(table.key, s);
		}
		
		ms.Dispose();
	}
    
	
	/// <summary>
	/// Deserializes the binary table in buildTable; the same instance serves every rebuild.
	/// </summary>
	MessageSerializer _serializer = new MessageSerializer();
	
	public obritia.Common.Lang GetLangId()
	{
		// Resolves the language once: the saved setting comes first, then the system language. The
		// result is saved so that later launches read it directly.
		if (_langId == obritia.Common.Lang.e_Undefined) {
			_langId = (obritia.Common.Lang)(PridaRix.JDGameData.Settings_Lang);
			if (_langId == obritia.Common.Lang.e_Undefined) {
                _langId = obritia.Common.Lang.e_En;

				switch (Application.systemLanguage) {
				case SystemLanguage.Korean:
                    _langId = obritia.Common.Lang.e_Ko;
					break;
					
				case SystemLanguage.English:
                    _langId = obritia.Common.Lang.e_En;
					break;
					
				case SystemLanguage.Japanese:
                    _langId = obritia.Common.Lang.e_Ja;
					break;
					
				case SystemLanguage.ChineseSimplified:
                    _langId = obritia.Common.Lang.e_ZhHans;
					break;
					
				case SystemLanguage.ChineseTraditional:
                    _langId = obritia.Common.Lang.e_ZhHant;
					break;

				case SystemLanguage.Chinese:
					// Generic Chinese is split using the platform's language string: "zh_CN", or
					// anything starting with "zh-Hans", is Simplified, and everything else is
					// Traditional.
					string language = Hive.Instance.GetSystemLanguage();
					if ("zh_CN" == language || language.StartsWith("zh-Hans")) {
						_langId = obritia.Common.Lang.e_ZhHans;
					} else {
						_langId = obritia.Common.Lang.e_ZhHant;
					}
					break;

				// additional for western language
				case SystemLanguage.German:
					_langId = obritia.Common.Lang.e_De;
					break;

				case SystemLanguage.French:
					_langId = obritia.Common.Lang.e_Fr;
					break;

				case SystemLanguage.Italian:
					_langId = obritia.Common.Lang.e_It;
					break;

				case SystemLanguage.Spanish:
					_langId = obritia.Common.Lang.e_Es;
					break;

				case SystemLanguage.Portuguese:
					_langId = obritia.Common.Lang.e_Pt;
					break;

				case SystemLanguage.Russian:
					_langId = obritia.Common.Lang.e_Ru;
					break;

				// additional for SEA language
				case SystemLanguage.Indonesian:
					_langId = obritia.Common.Lang.e_Id;
					break;

				case SystemLanguage.Vietnamese:
					_langId = obritia.Common.Lang.e_Vi;
					break;

				case SystemLanguage.Thai:
					_langId = obritia.Common.Lang.e_Th;
					break;
					
				case SystemLanguage.Turkish:
					_langId = obritia.Common.Lang.e_Tr;
					break;

				// Default : English
				default:
					// Unlisted system languages use the first two letters of the platform's
					// language string: "ms" selects Malay and anything else selects English.
					string language2 = Hive.Instance.GetSystemLanguage();
					if(language2.Substring(0,2) == "ms") {
						_langId = obritia.Common.Lang.e_Ms;
					} else {
						_langId = obritia.Common.Lang.e_En;
					}

					break;
				}

				PridaRix.JDGameData.Settings_Lang = (int)_langId;
				PridaRix.JDGameData.FlushSettings();
			}
		}

		return _langId;
	}
	
	/// <summary>
	/// Coroutine that switches language; it does nothing when langId already matches. _langId is
	/// set first so that updateFontContext picks fonts for the new language.
	/// </summary>
	public IEnumerator processBuildLookUpTable(obritia.Common.Lang langId)
	{
		if(_langId != langId)
		{
			_langId = langId;
			
			updateFontContext();

			// Waits for the bundle holding the table to load, then waits for the asynchronous
			// asset request before reading its result.
			yield return StartCoroutine(AssetBundleManager.Instance.processLoadAssetBundleByAssetName("LocalizedStringTable"));
			AssetBundleRequest abReq = AssetBundleManager.Instance.getGameObjectAsync("LocalizedStringTable", typeof(TextAsset));

			yield return abReq;
			
			TextAsset bindata = abReq.asset as TextAsset;
			// If the asset is missing, the old strings stay, even though the language, fonts and
			// saved setting have already switched.
			if(null != bindata)
			{
				// Rebuilds on the singleton, which may be a different component from the one
				// running this coroutine.
				Instance.RebuildStringTable(bindata);
			}
			// The bundle is unloaded once the table has been copied into the dictionary.
			AssetBundleManager.Instance.unloadAssetBundleByAssetName("LocalizedStringTable");
			
			PridaRix.JDGameData.Settings_Lang = (int)_langId;
			PridaRix.JDGameData.FlushSettings();
		}
	}
	
	public bool ContainsKey(string key)
	{
		return _table.ContainsKey(key);
	}

	/// <summary>
	/// A missing key returns an empty string. By default the two-character sequence backslash-n
	/// becomes a newline, so stored text A\nB (a backslash, then n) renders on two lines.
	/// </summary>
	public string GetString(string key, bool parseMultiLine = true)
	{
		string s = string.Empty;
		if (!_table.TryGetValue(key, out s))
		{
			return string.Empty;
		}
		
		// for multi-word
		return parseMultiLine ? s.Replace("\\n", "\n") : s;
	}

	/// <summary>
	/// Loads the font asset by its base name; the result is null if Resources has no such
	/// TextAsset.
	/// </summary>
	TextAsset createFontAsset(obritia.Common.Lang langId)
	{
		string fontName = getFontName(langId);
		return Resources.Load( fontName ) as TextAsset;
	}

	Material createFontMat(obritia.Common.Lang landId)
	{
		string fontName = getFontName(landId);
		return Resources.Load( fontName + "Mat" ) as Material;
	}

	/// <summary>
	/// Returns the font for a language, loading it from Resources on first use and caching it in
	/// that language's context. Unlisted languages get the current context's font without any load.
	/// </summary>
	public TextAsset GetFont(obritia.Common.Lang langId)
	{
		TextAsset t = null;
		
		// select asset
		switch(langId)
		{
		case obritia.Common.Lang.e_Ko:
	    	t = _koreanFont._font;
			if(null == t)
			{
				_koreanFont._font = createFontAsset(langId);
				t = _koreanFont._font;
			}
			break;
			
		case obritia.Common.Lang.e_Ja:
			t = _japaneseFont._font;
			if(null == t)
			{
				_japaneseFont._font = createFontAsset(langId);
				t = _japaneseFont._font;
			}
			break;
			
		case obritia.Common.Lang.e_ZhHans:
		case obritia.Common.Lang.e_ZhHant:
			t = _chineseFont._font;
			if(null == t)
			{
				_chineseFont._font = createFontAsset(langId);
				t = _chineseFont._font;
			}
			break;
			
		case obritia.Common.Lang.e_Ru:
		case obritia.Common.Lang.e_De:
		case obritia.Common.Lang.e_Fr:
		case obritia.Common.Lang.e_It:
		case obritia.Common.Lang.e_Es:
		case obritia.Common.Lang.e_Pt:
			t = _westernSharedFont._font;
			if(null == t)
			{
				_westernSharedFont._font = createFontAsset(langId);
				t = _westernSharedFont._font;
			}
			break;
			
		case obritia.Common.Lang.e_En:
			t = _englishFont._font;
			if(null == t)
			{
				_englishFont._font = createFontAsset(langId);
				t = _englishFont._font;
			}
			break;

		case obritia.Common.Lang.e_Id:
		case obritia.Common.Lang.e_Vi:
		case obritia.Common.Lang.e_Ms:
			t = _eastAsiaSharedFont._font;
			if(null == t)
			{
				_eastAsiaSharedFont._font = createFontAsset(langId);
				t = _eastAsiaSharedFont._font;
			}
			break;
			
		case obritia.Common.Lang.e_Th:
			t = _thailandFont._font;
			if(null == t)
			{
				_thailandFont._font = createFontAsset(langId);
				t = _thailandFont._font;
			}
			break;
			
		case obritia.Common.Lang.e_Tr:
			t = _turkeyFont._font;
			if(null == t)
			{
				_turkeyFont._font = createFontAsset(langId);
				t = _turkeyFont._font;
			}
			break;
			
		default:
			t = _currFontContext._font;
			break;
		}
		
		return t;
	}

	/// <summary>
	/// Mirrors GetFont, including the per-language cache and the current-context fallback for
	/// unlisted languages.
	/// </summary>
	public Material GetFontMaterial(obritia.Common.Lang langId)
	{
		Material m = _englishFont._fontMat;

		// select Material
		switch(langId)
		{
		case obritia.Common.Lang.e_Ko:
			m = _koreanFont._fontMat;
			if(null == m)
			{
				_koreanFont._fontMat = createFontMat(langId);
				m = _koreanFont._fontMat;
			}
			break;
			
		case obritia.Common.Lang.e_Ja:
			m = _japaneseFont._fontMat;
			if(null == m)
			{
				_japaneseFont._fontMat = createFontMat(langId);
				m = _japaneseFont._fontMat;
			}
			break;
			
		case obritia.Common.Lang.e_ZhHans:
		case obritia.Common.Lang.e_ZhHant:
			m = _chineseFont._fontMat;
			if(null == m)
			{
				_chineseFont._fontMat = createFontMat(langId);
				m = _chineseFont._fontMat;
			}
			break;
			
		case obritia.Common.Lang.e_Ru:
		case obritia.Common.Lang.e_De:
		case obritia.Common.Lang.e_Fr:
		case obritia.Common.Lang.e_It:
		case obritia.Common.Lang.e_Es:
		case obritia.Common.Lang.e_Pt:
			m = _westernSharedFont._fontMat;
			if(null == m)
			{
				_westernSharedFont._fontMat = createFontMat(langId);
				m = _westernSharedFont._fontMat;
			}
			break;
			
		case obritia.Common.Lang.e_En:
			m = _englishFont._fontMat;
			if(null == m)
			{
				_englishFont._fontMat = createFontMat(langId);
				m = _englishFont._fontMat;
			}
			break;

		case obritia.Common.Lang.e_Id:
		case obritia.Common.Lang.e_Vi:
		case obritia.Common.Lang.e_Ms:
			m = _eastAsiaSharedFont._fontMat;
			if(null == m)
			{
				_eastAsiaSharedFont._fontMat = createFontMat(langId);
				m = _eastAsiaSharedFont._fontMat;
			}
			break;
			
		case obritia.Common.Lang.e_Th:
			m = _thailandFont._fontMat;
			if(null == m)
			{
				_thailandFont._fontMat = createFontMat(langId);
				m = _thailandFont._fontMat;
			}
			break;
			
		case obritia.Common.Lang.e_Tr:
			m = _turkeyFont._fontMat;
			if(null == m)
			{
				_turkeyFont._fontMat = createFontMat(langId);
				m = _turkeyFont._fontMat;
			}
			break;
			
		default:
			m = _currFontContext._fontMat;
			break;
		}

		return m;
	}

	public TextAsset GetDefaultFont()
	{
		return GetFont(GetLangId());
	}

	public Material GetDefaultFontMaterial()
	{
		return GetFontMaterial(GetLangId());
	}
	
	/// <summary>
	/// Returns the same material as GetDefaultFontMaterial.
	/// </summary>
	public Material GetDefaultFontMaterial_DrawAlways()
	{
		return GetFontMaterial(GetLangId());
	}
}
