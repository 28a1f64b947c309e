/*
 * Keeps one System.Random per string key so that named streams do not disturb each other. A key's
 * stream is created on first use with a seed from UnityEngine.Random. ResetSeed swaps that stream
 * for one built from a fixed seed, so later draws on that key repeat the same sequence.
 */
using UnityEngine;
using System.Collections.Generic;
using System;



//-----------------
//-----------------
class RandomManager
{
	static Dictionary<string, System.Random> random_list = new Dictionary<string, System.Random>();
	//-----------------
	public static int Random( string type, int min, int max )
	{
		if ( !random_list.ContainsKey( type ) )
		{
			random_list[ type ] = new System.Random( UnityEngine.Random.Range( 0, (int)DateTime.Now.Ticks ) );
		}
		
		// max is inclusive because Next excludes its upper bound, so Random(t, 0, 1) yields 0 or
		// 1, and RandomTrueFalse maps 0 to true.
		return random_list[ type ].Next( min, max + 1 );
	}
	//----------------
	public static double RandomDouble(string type)
	{
		if (!random_list.ContainsKey(type))
		{
			random_list[type] = new System.Random(UnityEngine.Random.Range(0, (int)DateTime.Now.Ticks));
		}

		return random_list[type].NextDouble();
	}
	//-------------
	// reset seed
	//-------------
	public static void ResetSeed( string type, int seed_number )
	{
		if ( random_list.ContainsKey(type) )
		{
			random_list.Remove(type);
		}
		random_list[ type ] = new System.Random( seed_number );
	}

    public static bool RandomTrueFalse(string type)
    {
        if (Random(type, 0, 1) == 0)
            return true;
        return false;
    }

    private const int KEY_ACCURACY = 1000000;
    private const float KEY_ACCURACY_RECIPROCAl = 0.000001f;

    // 代替 Random<float></>
    public static float RandomRatioZeroToOne(string type)
    {
        int ratio = Random(type, 0, KEY_ACCURACY);
        // For example, 250000 * 0.000001 gives about 0.25, and both 0 and about 1 can occur.
        float key_ratio = ratio * KEY_ACCURACY_RECIPROCAl;
        return key_ratio;
    }
}
