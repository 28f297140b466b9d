/*
 * These tests exercise the settings manager against real files. NewHome points XDG_CONFIG_HOME at
 * a fresh temp folder, and Load then builds a manager that reads the .settings file there, so a
 * later Load sees what an earlier manager saved. The tests cover first-run defaults, a save and
 * load round trip, upgrading a file with an old version, recovery from an unreadable file, and XML
 * round trips of SerializableDictionary.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using System.Xml.Serialization;
using Xunit;

namespace WindowsFormsApplication3
{
    /// <summary>
    /// One class, so that no two tests change XDG_CONFIG_HOME at the same time; each test keeps
    /// its settings file in a temp folder of its own.
    /// </summary>
    public class ApplicationSettingsTests
    {
        /// <summary>
        /// Points ApplicationData at a new temp folder; managers created after this use it.
        /// </summary>
        static string NewHome()
        {
            // A random folder name keeps each test's settings file apart from every other test's.
            string home = Path.Combine(Path.GetTempPath(), Path.GetRandomFileName());
            Directory.CreateDirectory(home);
            Environment.SetEnvironmentVariable("XDG_CONFIG_HOME", home);
            return home;
        }

        static ApplicationSettingsManager Load()
        {
            ApplicationSettingsManager settings = new ApplicationSettingsManager();
            // Every test that calls Load expects success, even the one whose settings file cannot
            // be read and falls back to defaults.
            Assert.True(settings.LoadAppSettings());
            return settings;
        }

        [Fact]
        public void FirstRunGivesDefaultsAndSavesOnce()
        {
            string home = NewHome();
            ApplicationSettingsManager settings = ApplicationSettings.Instance;
            settings.LoadAppSettings();

            Assert.Equal(7, settings.ServersList.Count);
            Assert.Equal(Keys.F9, settings.ScreenShotKey);
            Assert.Equal(Keys.F12, settings.AlignHotKey);
            Assert.Equal(Keys.F11, settings.FullscreenHotKey);
            Assert.Equal(Keys.F1, settings.OptionsHotKey);
            Assert.Equal(1160, settings.Version);
            // The first save after defaults are loaded is expected to write. The second returns
            // false because nothing changed in between, so the result tells whether a write
            // happened.
            Assert.True(settings.SaveAppSettings());
            Assert.Single(Directory.GetFiles(home, "*.settings", SearchOption.AllDirectories));
            Assert.False(settings.SaveAppSettings());
        }

        [Fact]
        public void SavedValuesLoadBack()
        {
            NewHome();
            ApplicationSettingsManager settings = Load();
            // Saving here first means the true results below come from the edits that follow, not
            // from the first-run defaults.
            settings.SaveAppSettings();
            settings.RoomJoin = "lobby";
            settings.AlignHotKey = Keys.F5;
            // Adding to the dictionary itself must count as a change. With the 7 default servers
            // this gives the 8 checked below.
            settings.ServersList.Add("Local", "http://localhost/loader.swf");
            Assert.True(settings.appSettingsChanged);
            Assert.True(settings.SaveAppSettings());

            ApplicationSettingsManager loaded = Load();
            Assert.Equal("lobby", loaded.RoomJoin);
            Assert.Equal(Keys.F5, loaded.AlignHotKey);
            Assert.Equal(8, loaded.ServersList.Count);
            Assert.Equal("http://localhost/loader.swf", loaded.ServersList["Local"]);
            // A file that was just loaded and not edited is expected to need no save.
            Assert.False(loaded.SaveAppSettings());
        }

        [Fact]
        public void LoadUpgradesOldVersionAndRestoresDefaults()
        {
            NewHome();
            ApplicationSettingsManager old = Load();
            // Version 1000 is below 1160, so the next Load treats the file as old. ServerIndex,
            // RoomJoin and KongVersion are expected to survive the upgrade, while FileTimeFormat,
            // Quality and OptionsHotKey go back to their defaults.
            old.Version = 1000;
            old.ServerIndex = 3;
            old.RoomJoin = "old room";
            old.KongVersion = 42;
            old.FileTimeFormat = "yyyy";
            old.Quality = 0;
            old.OptionsHotKey = Keys.F5;
            old.SaveAppSettings();

            ApplicationSettingsManager upgraded = Load();
            Assert.Equal(1160, upgraded.Version);
            Assert.Equal(3, upgraded.ServerIndex);
            Assert.Equal("old room", upgraded.RoomJoin);
            Assert.Equal(42, upgraded.KongVersion);
            Assert.Equal("MM-dd-yyyy HHmmss_fff", upgraded.FileTimeFormat);
            Assert.Equal(2, upgraded.Quality);
            Assert.Equal(Keys.F1, upgraded.OptionsHotKey);
            Assert.True(upgraded.SaveAppSettings());

            // This file already has the current version, yet Keys.None hot keys are expected to
            // load back as F1 and F11. The server list without the defaults is expected to be
            // replaced by the 7 defaults, not merged, so Local disappears.
            upgraded.OptionsHotKey = Keys.None;
            upgraded.FullscreenHotKey = Keys.None;
            upgraded.ServersList = new SerializableDictionary<string, string> { { "Local", "http://localhost/loader.swf" } };
            upgraded.SaveAppSettings();

            ApplicationSettingsManager restored = Load();
            Assert.Equal(Keys.F1, restored.OptionsHotKey);
            Assert.Equal(Keys.F11, restored.FullscreenHotKey);
            Assert.Equal(7, restored.ServersList.Count);
            Assert.False(restored.ServersList.ContainsKey("Local"));
            Assert.True(restored.appSettingsChanged);
        }

        [Fact]
        public void UnreadableFileShowsMessageThenDefaults()
        {
            string home = NewHome();
            Load().SaveAppSettings();
            File.WriteAllText(Directory.GetFiles(home, "*.settings", SearchOption.AllDirectories).Single(), "not xml");
            int closed = 0;
            // A Windows Forms timer ticks only while this thread runs a message loop, so it can
            // fire during Load only if Load shows a modal form. The handler closes every open form
            // and counts them. ToList copies OpenForms because closing a form changes that
            // collection.
            Timer timer = new Timer { Interval = 200 };
            timer.Tick += delegate
            {
                foreach (Form form in Application.OpenForms.Cast<Form>().ToList())
                {
                    form.Close();
                    closed++;
                }
            };
            timer.Start();
            ApplicationSettingsManager settings = Load();
            timer.Stop();

            Assert.Equal(1, closed);
            Assert.Equal("reddit", settings.RoomJoin);
            Assert.Equal(7, settings.ServersList.Count);
            Assert.True(settings.appSettingsChanged);
        }

        [Fact]
        public void DictionaryWritesAndReadsItself()
        {
            XmlSerializer serializer = new XmlSerializer(typeof(SerializableDictionary<string, int>));
            SerializableDictionary<string, int> dictionary = new SerializableDictionary<string, int> { { "a", 1 }, { "b", 2 } };
            StringWriter writer = new StringWriter();
            serializer.Serialize(writer, dictionary);
            // The serializer is expected to write the entries under a dictionary element.
            Assert.Contains("<dictionary>", writer.ToString());

            SerializableDictionary<string, int> read = (SerializableDictionary<string, int>)serializer.Deserialize(new StringReader(writer.ToString()));
            // Sorting by key compares the contents without relying on enumeration order.
            Assert.Equal(dictionary.OrderBy(pair => pair.Key), read.OrderBy(pair => pair.Key));
            // An empty dictionary element is expected to read back as an empty dictionary.
            Assert.Empty((SerializableDictionary<string, int>)serializer.Deserialize(new StringReader("<dictionary />")));
        }
    }
}
