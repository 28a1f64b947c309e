/*
 * String helpers for a byte-size estimate of letter-or-digit text, an ASCII alphanumeric test, and
 * glob-style matching where '*' matches any run of characters and '?' exactly one. The
 * case-insensitive matcher lowercases both strings and hands them to the two-argument matcher.
 * That matcher checks the literal prefix before the first star, then scans greedily, backtracking
 * only to the most recent star.
 */
using System;
using System.Linq;

public class StringUtil
{
	
	static public int countBytes( string text )
    {
        //Return either the size of the input string or -1 if there are
        // non alphanumeric charictors in it.
		
        int sum = text.Length * 2;
        char[] arr = text.ToCharArray();

        for ( int i = 0; i < arr.Length; i++ )
        {
            char c = arr[ i ];
            // Each ASCII letter or digit takes one off the two counted per character, so "ab1"
            // gives 6-3 = 3. char.IsNumber also accepts other Unicode digits, while a non-ASCII
            // letter keeps its full 2.
            if ( char.IsNumber( c ) || ( c >= 'a' && c <= 'z' ) || ( ( c >= 'A' && c <= 'Z' ) ) )
                sum--;
			
            // The first character that is not a letter or digit ends the scan with -1, e.g. "a b"
            // returns -1 at the space.
            if ( !char.IsLetterOrDigit( text, i ) )
            {
                return -1;
            }
        }

        return sum;
    }

    /// <summary>
    /// Null or empty text gives false, and the c &lt; 128 test rejects non-ASCII letters and
    /// digits, so "é" fails.
    /// </summary>
    static public bool isAlphaNumeric( string text )
    {
        // Returns a bool if the text is entirely alphanumeric
        if ( !string.IsNullOrEmpty( text ) && text.All( c => char.IsLetterOrDigit( c ) && c < 128 ) )
        {
            return true;
        }
        return false;
    }
	
	/// <summary>
	/// Determines whether the specified path is a wild card path.
	/// </summary>
	/// <returns>
	/// <c>true</c> if the specified path is a wild card path; otherwise, <c>false</c>.
	/// </returns>
	/// <param name='path'>
	/// Path to check.
	/// </param>
	static public bool ContainsWildCard( string path )
	{
		// Only '*' and '?' count, the same two symbols the matcher treats specially.
		return path.Contains( "*" ) || path.Contains( "?" );
	}
	
	/// <summary>
	/// Wildcards the match.
	/// </summary>
	/// <returns>
	/// The match.
	/// </returns>
	/// <param name='str'>
	/// String.
	/// </param>
	/// <param name='compare'>
	/// Compare.
	/// </param>
	/// <param name='ignoreCase'>
	/// Ignore case.
	/// </param>
	static public bool WildcardMatch( string str, string compare, bool ignoreCase )
	{
		// ToLower uses the current culture, so both inputs are folded the same way before the
		// case-sensitive match.
		if( ignoreCase )
		{
			// Lets shortcut this
			return WildcardMatch( str.ToLower(), compare.ToLower() );
		}
		
		return WildcardMatch( str, compare );
	}
	
	/// <summary>
	/// Wildcards the match.
	/// </summary>
	/// <returns>
	/// The match.
	/// </returns>
	/// <param name='str'>
	/// String.
	/// </param>
	/// <param name='compare'>
	/// Compare.
	/// </param>
	static public bool WildcardMatch( string str, string compare )
	{
		// A null or empty pattern matches only the empty string.
		if( string.IsNullOrEmpty( compare ) )
		{
			return str.Length == 0;
		}
		
		int i = 0;
		int j = 0;
		
		int len = str.Length;
		int len2 = compare.Length;
		int backStarIndex;
		int backTraceIndex;
		
		// move characters until the next asterisk
		while( i < len && ( j < len2 && compare[ j ] != '*' ) )
		{
			// Before the first star, the pattern must match position by position, with '?'
			// accepting any one character.
			char x = compare[ j ];
			if( x != '?' && x != str[ i ] )
			{
				//pattern doesnt match at all
				return false;
			}
			j++;
			i++;
		}
		
		// These zero defaults are never used to backtrack: the second loop only runs when the
		// first stopped at a star, which sets both before any mismatch.
		backTraceIndex = 0;
		backStarIndex = 0;
		
		while( i < len && j < len2 ) // now try to match the remainder of the pattern
		{
			char x = compare[ j ];
			
			// wild case: remember the positions to backtrack to
			if( x == '*' )
			{
				j++;
				
				// A star at the very end of the pattern matches whatever remains of str.
				if( j == len2 )
				{
					return true;
				}
				
				// Remember the pattern position just after the star and the next string position
				// to retry; each later mismatch lets the star swallow one more character.
				backStarIndex = j;
				backTraceIndex = i + 1;
			}
			else if( x == '?' || x == str[ i ] )
			{
				// normal or question case: continue the inner loop
				j++;
				i++;
			}
			else
			{
				// current chars don't match: backtrack
				j = backStarIndex; // backtrack to last star
				// Example "a*c" against "abc": the prefix matches 'a', the star records j=2 and
				// retry i=2, 'c' fails on 'b', so i jumps to 2, 'c' matches, and both indices end
				// at 3.
				i = backTraceIndex;
				backTraceIndex++;  // failed fo find match here, advance string index and try again
			}
		}
		
		// skip wildcards
		while( j < len2 && compare[ j ] == '*' )
		{
			j++;
		}
		
		// Both strings must be fully consumed, with trailing stars already skipped: "ab*" matches
		// "ab", but "ab?" against "ab" stops with j short and gives false.
		return ( j == len2 ) && ( i == len );
	}
}
