/*
 * Registers a Xamarin.Forms dependency that passes text straight to the process console, with or
 * without a trailing line break.
 */
using VelneNia.DependencyInterfaces;
using System;
using Xamarin.Forms;

[assembly: Xamarin.Forms.Dependency(typeof(Shared.DependencyServices.ConsoleWriter))]

namespace Shared.DependencyServices
{
    public class ConsoleWriter : IConsoleWriter
    {
        public void Write(string value)
        {
            Console.Write(value);
        }

        public void WriteLine(string value)
        {
            Console.WriteLine(value);
        }
    }
}
