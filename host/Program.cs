// The start: does the engine's part for scene 0 and no more. It builds the scene's objects as the
// scene file would, runs frames at 60 per second until a scene load is asked for, and prints it.
using System;
using UnityEngine;
using UnityEngine.UI;

static class Program
{
    static int Main()
    {
        Engine.Reset();

        // Objects are built inactive and switched on once their fields are set, as a scene loads.
        var splashObject = new GameObject("SplashScreen");
        splashObject.SetActive(false);
        var splash = splashObject.AddComponent<SplashScreen>();
        splash.alert = NewImage("Alert");
        splash.alert2 = NewImage("Alert2");
        splash.levelToLoad = 1;

        var faderObject = new GameObject("Fader");
        faderObject.SetActive(false);
        faderObject.AddComponent<Image>();
        faderObject.AddComponent<Fader>();

        faderObject.SetActive(true);
        splashObject.SetActive(true);
        Console.WriteLine("Scene 0 started: splash screen");

        if (!Engine.RunUntil(() => Engine.SceneLoads.Count > 0, 60f))
        {
            Console.WriteLine("No scene was asked for within 60 s.");
            return 1;
        }
        Console.WriteLine($"After {Time.time:F2} s the splash asked for scene {Engine.SceneLoads[0].buildIndex}.");
        return 0;
    }

    static Image NewImage(string name) => new GameObject(name).AddComponent<Image>();
}
