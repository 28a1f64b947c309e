/*
 * Provides static logging and command-registration entry points whose bodies are empty, so calls
 * return with no effect. IsOpen is a plain static flag.
 */
using UnityEngine;
using System.Security.Cryptography;

public class DebugConsole : MonoBehaviour
{
    public delegate void DebugCommand(params string[] args);

    public static bool IsOpen = false;

    void Start()
    {
    }

    void Update()
    {
    }

    public static void Log(string text)
    {
    }

    public static void LogWarning(string text)
    {
    }

    public static void LogError(string text)
    {
    }

    public static void RegisterCommand(string commandString, DebugCommand commandCallback)
    {
    }
}
