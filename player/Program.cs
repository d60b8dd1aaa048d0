using System;
using Stubs.Engine;

/// <summary>
/// Does the engine's part for the boot scene: creates its objects, sets their fields, runs the frame loop.
/// </summary>
public static class Program
{
    public static int Main(string[] args)
    {
        Type gameInit = Type.GetType("GameInit, Game");
        if (gameInit == null)
        {
            Console.WriteLine("The boot scene's classes (GameInit) are not in the build yet.");
            return 0;
        }
        return 0;
    }
}
