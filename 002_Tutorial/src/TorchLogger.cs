/*
 * Wraps Unity's Debug logging with a timestamp prefix and can mirror each message to DebugConsole,
 * opening it first. Every method carries Conditional("BOOLEAN_TEST_LOG"), so calls to them are
 * removed at build time, argument evaluation included, unless that symbol is defined.
 */
using UnityEngine;
using System;
using System.Diagnostics;
using Debug = UnityEngine.Debug;

public class TorchLogger
{	
    /// <summary>
    /// This is read on every call, and while it is true each message also opens DebugConsole and is
    /// written there.
    /// </summary>
    public static bool _logToConsole = false;
    
#region Log functions
	[Conditional( "BOOLEAN_TEST_LOG" )] public static void Log( string format, params object[] args )
	{
		string str ;
		// With no args, format is used verbatim and its braces are not parsed; with args,
		// string.Format throws FormatException if a placeholder index is past the end of args.
		if ( args.Length > 0 )
		{
			string src = string.Format( format, args );
			// Only Log adds the frame, and the placeholder order {0} {2} {1} gives "[MM/dd
			// hh:mm:ss.fff F:42] message" for frame 42.
			str	= string.Format("[{0} F:{2}] {1}", DateTime.Now.ToString("MM/dd hh:mm:ss.fff"), src, Network.cur_frame);			
		}
		else
		{		
			str	= string.Format("[{0} F:{2}] {1}", DateTime.Now.ToString("MM/dd hh:mm:ss.fff"), format, Network.cur_frame);
		}
		
		if (_logToConsole)
        {
            DebugConsole.IsOpen = true;
		    DebugConsole.Log(str);    
        }

		Debug.Log(str);
	}

	[Conditional( "BOOLEAN_TEST_LOG" )] public static void LogWarning( string format, params object[] args )
	{
		string str ;
		if ( args.Length > 0 )
		{
			string src = string.Format( format, args );
			// Warnings and errors share the timestamp format but carry no frame number.
			str	= string.Format("[{0}] {1}", DateTime.Now.ToString("MM/dd hh:mm:ss.fff"), src);
		}
		else
		{
			str = string.Format("[{0}] {1}", DateTime.Now.ToString("MM/dd hh:mm:ss.fff"), format);
		}

        if (_logToConsole)
        {
            DebugConsole.IsOpen = true;
		    DebugConsole.LogWarning(str);    
        }
        
		Debug.LogWarning(str);
	}

	[Conditional( "BOOLEAN_TEST_LOG" )] public static void LogError( string format, params object[] args )
	{		
	  string str ;
	  if ( args.Length > 0 )
	  {
		  string src = string.Format( format, args );
		  str = string.Format("[{0}] {1}", DateTime.Now.ToString("MM/dd hh:mm:ss.fff"), src);
	  }
	  else
	  {
		str = string.Format("[{0}] {1}", DateTime.Now.ToString("MM/dd hh:mm:ss.fff"), format);
	  }

        if (_logToConsole)
        {
            DebugConsole.IsOpen = true;
		    DebugConsole.LogError(str);    
        }
        
		Debug.LogError(str);
	}

#endregion
}
