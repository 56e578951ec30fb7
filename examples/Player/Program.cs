// The start of the program, in place of Unity's player and its first scene (scenes are not written):
// it creates the objects Launcher, with the Launcher component, and GameManager, then runs frames until
// Application.Quit(). Standard input: "click <path>" sends NGUI's OnClick to that active object, "quit" ends.
using System;
using System.Threading;
using UnityEngine;

static class Program
{
    static void Main()
    {
        new GameObject("GameManager");
        new GameObject("Launcher").AddComponent<Launcher>();
        // Console.ReadLine blocks, so commands are read on a background thread and handed to the
        // frame loop through Engine.Post; scene objects are touched only on the main thread.
        new Thread(ReadCommands) { IsBackground = true }.Start();
        Engine.Run();
        // The app's process ends, and with it the threads the game left running, as on the phone.
        Environment.Exit(0);
    }

    static void ReadCommands()
    {
        string line;
        while ((line = Console.ReadLine()) != null)
        {
            string path = line.StartsWith("click ") ? line.Substring(6) : null;
            if (line == "quit")
            {
                Engine.Post(Application.Quit);
            }
            else if (path != null)
            {
                Engine.Post(() =>
                {
                    // Find skips inactive objects and their children, so clicking one of them only
                    // logs.
                    GameObject target = GameObject.Find(path);
                    if (target == null)
                    {
                        Debug.Log("no active object " + path);
                    }
                    else
                    {
                        target.SendMessage("OnClick");
                    }
                });
            }
        }
    }
}
