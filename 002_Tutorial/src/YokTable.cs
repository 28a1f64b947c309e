/*
 * Loads the words from game data once and masks them in messages. Instance finds or creates the
 * component, and Awake, which AddComponent runs at once, registers it, keeps it across scene loads
 * and loads the words. ScreenYok finds matches in a lowercased copy and writes '*' over the same
 * positions in a copy of the original.
 */
using UnityEngine;
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using obritia.Client;

/// <summary>
/// Singleton holding the words that chat and guild notices must not show, loaded once from the
/// "YokTable" game data and kept across scenes.
/// </summary>
public class YokTable : MonoBehaviour
{
    static YokTable _instance = null;
    public static YokTable Instance
    {
        get
        {
            if (null == _instance)
            {
                _instance = FindObjectOfType(typeof(YokTable)) as YokTable;
                if (null == _instance)
                {
                    GameObject go = new GameObject();
                    go.AddComponent<YokTable>();
                    go.name = "YokTable";
                    _instance = FindObjectOfType(typeof(YokTable)) as YokTable;
                }
            }

            return _instance;
        }
    }

    public static void DestroyInstance()
    {
        if (null != _instance)
        {
            Destroy(_instance.gameObject);
            _instance = null;
        }
    }

    List<string> _words = new List<string>();

    MessageSerializer _serializer = new MessageSerializer();

    void Awake()
    {
        _instance = this;

        DontDestroyOnLoad(gameObject);
        DontDestroyOnLoad(this);

        Init();
    }

    public void Init()
    {
        // Loading runs only while the list is empty, so a failed or all-blank load is tried again
        // on the next call.
        if (_words.Count > 0) return;

        MemoryStream mstream = AssetBundleManager.Instance.getGameData("YokTable");
        TableYok table = null;
        try
        {
            table = _serializer.Deserialize(mstream, null, typeof(TableYok)) as TableYok;
        }
        catch (System.Exception)
        {
            return;
        }

        foreach (TableYok.Record record in table.records)
        {
            // An empty word would be found at every index, and the masking loop below would never
            // advance.
            if (!string.IsNullOrEmpty(record.word))
                _words.Add(record.word);
        }
    }

    /// <summary>
    /// Masks every listed word in the message with '*', ignoring case.
    /// </summary>
    public string ScreenYok(string message)
    {
        if (string.IsNullOrEmpty(message)) return message;

        StringBuilder sb = new StringBuilder(message);
        // ToLowerInvariant maps each char to one char, so an index in lower is the same index in
        // message.
        string lower = message.ToLowerInvariant();
        foreach (string word in _words)
        {
            string w = word.ToLowerInvariant();
            // For example, the word "bad" in "BadBAD ok" is found at 0 and at 3, giving "******
            // ok".
            int pos = lower.IndexOf(w, StringComparison.Ordinal);
            while (pos >= 0)
            {
                for (int i = 0; i < w.Length; i++)
                    sb[pos + i] = '*';
                // The search resumes after the match, so overlaps are masked once. For example,
                // "aa" in "aaa" gives "**a".
                pos = lower.IndexOf(w, pos + w.Length, StringComparison.Ordinal);
            }
        }
        return sb.ToString();
    }
}
