// The host's part of the game: as the Unity player does after the first scene loads, it calls the
// [RuntimeInitializeOnLoadMethod] methods (the Bootstrapper, which creates the managers) and steps frames.
using System;
using UnityStandIn;

class Program
{
    static void Main(string[] args)
    {
        float seconds = args.Length > 0 && float.TryParse(args[0], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out float s) ? s : 3f;
        Host.EchoLog = true;
        Host.RunInitializers(typeof(Bootstrapper).Assembly);
        Host.Run(seconds);
        Console.WriteLine($"[Host] stepped {UnityEngine.Time.frameCount} frames ({seconds} s)");
    }
}
