// The host: registers the scenes, loads AppLoader and runs about 30 frames a second until Application.Quit() is honoured.
using System;
using System.Diagnostics;
using System.Threading;
using UnityEngine;
using UnityEngine.SceneManagement;

static class Program
{
    static volatile bool quitAsked;

    static void Main()
    {
        Console.CancelKeyPress += (sender, e) => { e.Cancel = true; quitAsked = true; };
        Scenes.Register();
        SceneManager.LoadScene("AppLoader");
        Stopwatch clock = Stopwatch.StartNew();
        while (!Player.hasQuit)
        {
            if (quitAsked)
            {
                quitAsked = false;
                Application.Quit();
            }
            long start = clock.ElapsedMilliseconds;
            Player.Frame();
            Thread.Sleep((int)Math.Max(0, 33 - (clock.ElapsedMilliseconds - start)));
        }
    }
}
