using System;
using System.Diagnostics;
using System.Threading;

/// <summary>
/// A player's game: the host's frames at 60 a second in real time, with the commands typed on
/// standard input. The end of the input quits.
/// </summary>
public static class Program
{
    public static void Main()
    {
        Host.Build();
        new Thread(() =>
        {
            string line;
            while ((line = Console.ReadLine()) != null) Host.Enqueue(line);
            Host.Enqueue("quit");
        }) { IsBackground = true }.Start();
        var clock = Stopwatch.StartNew();
        for (long frame = 1; !Host.Quit; frame++)
        {
            Host.Tick();
            long wait = frame * 1000 / 60 - clock.ElapsedMilliseconds;
            if (wait > 0) Thread.Sleep((int)wait);
        }
    }
}
