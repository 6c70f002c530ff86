// Replacement for an outside library that can't be had. The hub is a windowed program with no
// console: Show points Console output at standard output, Hide points it at nothing.
using System;
using System.IO;

namespace IntelUtils
{
    public static class ConsoleManager
    {
        public static void Show()
        {
            Console.SetOut(new StreamWriter(Console.OpenStandardOutput()) { AutoFlush = true });
        }

        public static void Hide()
        {
            Console.SetOut(TextWriter.Null);
        }
    }
}
