/*
 * Entry point: runs the bootstrapper, then shows each view registered in RegionMain and prints its
 * description.
 */
using System;

namespace Shell
{
    public static class Program
    {
        /// <summary>Starts the system and shows each screen.</summary>
        public static void Main()
        {
            var shell = new Bootstrapper();
            shell.Run();
            foreach (var view in shell.ShowViews())
                Console.WriteLine(Bootstrapper.Describe(view));
        }
    }
}
