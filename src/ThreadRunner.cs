/*
 * Runs an action on a new foreground thread, which keeps the process alive until the action ends.
 */
using System;
using System.Threading;

internal static class ThreadRunner
{
    public static void Start(Action action)
    {
        new Thread(() => action()) { IsBackground = false }.Start();
    }
}
