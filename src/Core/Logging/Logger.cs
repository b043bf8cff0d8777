namespace Nest.Core.Logging
{
    /// <summary>
    /// Writes the library's log lines to the console.
    /// </summary>
    public static class Logger
    {
        public static void Log(string message)
        {
            System.Console.WriteLine(message);
        }
    }
}
