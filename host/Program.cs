/*
 * Builds the game scene, advances it in fixed 0.05-second frames until frame time reaches the
 * limit (10 seconds unless set), prints a status line at each whole second, then unloads the
 * scene.
 */
using System;
using Brinetor;
using UnityEngine;

namespace Host
{
    /// <summary>
    /// Starts a new game and runs the player loop, printing a status line each second of frame time.
    /// Usage: dotnet run --project host [-- --seconds N]
    /// </summary>
    public static class Program
    {
        const float frameTime = 0.05f;

        public static int Main(string[] args)
        {
            float seconds = 10;
            // Stopping one short of the end keeps args[i + 1] in range, so a trailing "--seconds"
            // with no value is ignored.
            for (int i = 0; i < args.Length - 1; i++)
            {
                if (args[i] == "--seconds")
                    seconds = float.Parse(args[i + 1], System.Globalization.CultureInfo.InvariantCulture);
            }

            GameScene.Build();
            int nextSecond = 1;
            while (Time.time < seconds)
            {
                GameScene.Frame(frameTime);
                // The small tolerance keeps rounding in the summed 0.05 steps from delaying a
                // status line by a frame when time lands just under a whole second.
                if (Time.time >= nextSecond - 1e-4f)
                {
                    PrintStatus();
                    nextSecond++;
                }
            }
            GameScene.Unload();
            return 0;
        }

        static void PrintStatus()
        {
            Sim sim = SimManager.instance.sim;
            // With no sim there is no game data to report.
            if (sim == null)
            {
                Console.WriteLine($"{Time.time,5:0}s  no game");
                return;
            }
            SimData data = sim.simData;
            Console.WriteLine($"{Time.time,5:0}s  game time {data.dateTime:yyyy-MM-dd HH:mm:ss}  steps {sim.stepCount}  units {data.units.Count}  buildings {data.buildings.Count}  enemies {data.enemies.Count}");
        }
    }
}
