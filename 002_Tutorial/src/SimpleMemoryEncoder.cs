/*
 * Masks integers held in memory by XOR with a seed fixed once per instance in the constructor.
 * Because XOR undoes itself, Decode on the same instance restores what Encode produced, for both
 * int and uint.
 */
using UnityEngine;

public class SimpleMemoryEncoder
{
	private int _seed;
	
	public SimpleMemoryEncoder()
	{
		_seed = (int) ( Time.time * 100000 ) + Random.Range( 234, 39284729 );
		// The & mask keeps the seed non-negative and below 32768, so only the low 15 bits of an
		// encoded value ever change.
		_seed = ( ( _seed * Random.Range( 234123, 348473 ) + 7639122 ) >> 13 ) & 32683;
	}
	
	public int Encode( int target )
	{
		target ^= _seed;
		return target;
	}
	
	public int Decode( int target )
	{
		target ^= _seed;
		return target;
	}
	
	public uint Encode( uint target )
	{
		target ^= (uint) _seed;
		return target;
	}
	
	public uint Decode( uint target )
	{
		target ^= (uint) _seed;
		return target;
	}
}
