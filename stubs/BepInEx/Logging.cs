/*
 * Stand-in for BepInEx.Logging.ManualLogSource: each call writes one line to standard output in
 * BepInEx's console form, "[Level  : Source] text", and flushes.
 */
namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info", data);

        public void LogWarning(object data) => Write("Warning", data);

        public void LogError(object data) => Write("Error", data);

        public void LogDebug(object data) => Write("Debug", data);

        private void Write(string level, object data)
        {
            // System.Console by full name: the game's stand-ins define a global Console class.
            System.Console.Out.WriteLine($"[{level,-7}: {SourceName}] {data}");
            System.Console.Out.Flush();
        }
    }
}
