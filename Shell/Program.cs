using System;

namespace Shell
{
    public static class Program
    {
        /// <summary>Starts the system and shows each screen; an argument names one module to show alone.</summary>
        public static void Main(string[] args)
        {
            var shell = new Bootstrapper();
            shell.Run(args.Length > 0 ? args[0] : null);
            foreach (var view in shell.ShowViews())
                Console.WriteLine(Bootstrapper.Describe(view));
        }
    }
}
