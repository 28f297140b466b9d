using System;

namespace WindowsFormsApplication3
{
    /// <summary>
    /// Loads the preferences, optionally changes the room to join, prints a few values and saves.
    /// </summary>
    static class Program
    {
        static void Main(string[] args)
        {
            ApplicationSettingsManager settings = ApplicationSettings.Instance;
            settings.LoadAppSettings();
            if (args.Length > 0)
            {
                settings.RoomJoin = args[0];
            }
            Console.WriteLine("Room: {0}, servers: {1}, version: {2}, options key: {3}",
                settings.RoomJoin, settings.ServersList.Count, settings.Version, settings.OptionsHotKey);
            Console.WriteLine("Saved: {0}", settings.SaveAppSettings());
        }
    }
}
