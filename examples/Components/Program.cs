// A short example of the MobileGameDemo library: a few of its components on objects of the engine
// stand-in, driven by its frames for about a second, printing what they did.
using System;
using System.Threading;
using MobileGameDemo;
using UnityEngine;

static class Program
{
    static void Main()
    {
        GameObject arrow = new GameObject("arrow");
        TweenCurvePosScript tween = arrow.AddComponent<TweenCurvePosScript>();
        tween.to = new Vector3(100, 50, 0);
        tween.lastTime = 0.5f;
        tween.onFinished = () => Console.WriteLine("tween finished");

        GameObject spinner = new GameObject("spinner");
        spinner.AddComponent<UISprite>();
        spinner.AddComponent<Waitting>();

        DelayPlaySound sound = new GameObject("sound").AddComponent<DelayPlaySound>();
        sound.audioClip = new AudioClip { name = "fanfare" };
        sound.delay = 0.3f;

        bool done = false;
        LifeTimeCount timer = new GameObject("timer").AddComponent<LifeTimeCount>();
        timer.lifeTime = 1;
        timer.mHandle = () => done = true;

        for (int frame = 1; !done; frame++)
        {
            Engine.Step();
            if (frame % 10 == 0)
            {
                Console.WriteLine(string.Format("frame {0}: arrow at {1}, spinner shows {2}", frame, arrow.transform.localPosition, spinner.GetComponent<UISprite>().spriteName));
            }
            Thread.Sleep(15);
        }
        Console.WriteLine("timer called its handler after " + timer.lifeTime + " s");
    }
}
