/*
 * Starts the game as the Unity player would: loads the scene, then runs the frame loop on the
 * commands typed on standard input until quit, the end of input or Application.Quit.
 */
using System;
using UnityEngine;

namespace Example
{
    public static class Program
    {
        public static void Main()
        {
            new GameScene().Load();
            PlayerConsole console = new PlayerConsole(Console.Out);
            Console.Out.WriteLine(PlayerConsole.Help);
            Engine.Step();
            console.Run(Console.In);
        }
    }
}
