/*
 * Tests of the GuildPack plug-in, which a shared fixture loads once into this process: it writes a
 * config file, loads the plug-in, starts the game with a list of materials and binds the plug-in's
 * own config entry. The tests named Job and a number depend on state left by earlier ones, since
 * the live reload rewrites the file and the last one destroys the plug-in, so an orderer keeps
 * them in declaration order. The other tests start a second game, or child example processes, to
 * check a missing-resource warning and the refusal of peers that are too old.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using BepInEx.Configuration;
using GuildPack;
using GuildPackExample;
using ServerSync;
using UnityEngine;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;
using Object = UnityEngine.Object;

namespace GuildPack.Tests
{
    // The plug-in is loaded once per process, so its tests run in the order they are written.
    public class DeclarationOrder : ITestCaseOrderer
    {
        /// <summary>
        /// A metadata token follows the order the compiler emitted the methods in, which keeps
        /// declaration order within one class; the default xUnit order does not.
        /// </summary>
        public IEnumerable<T> OrderTestCases<T>(IEnumerable<T> testCases) where T : ITestCase =>
            testCases.OrderBy(test => test.TestMethod.Method.ToRuntimeMethod().MetadataToken);
    }

    /// <summary>
    /// xUnit creates this fixture once for PluginTests and hands the same instance to every test,
    /// so changes made by one test remain visible to the next.
    /// </summary>
    public class LoadedPlugin
    {
        public readonly string ConfigFile;
        public readonly GameObject Plugin;
        public readonly ObjectDB ObjectDB;
        public readonly ConfigEntry<bool> ForceServerConfig;

        public LoadedPlugin()
        {
            string folder = Directory.CreateTempSubdirectory("guildpack").FullName;
            ConfigFile = Path.Combine(folder, "quaririx.GuildPack.cfg");
            // The file is written before the plug-in loads, so the plug-in reads false rather than
            // falling back to a default.
            File.WriteAllText(ConfigFile, "[General]\nForce Server Config = false\n");
            Plugin = Program.LoadPlugin(folder);
            ObjectDB = Program.StartGame(Program.Materials);
            // Job1 expects false here, so the value the file holds wins over the default true
            // passed to Bind.
            ForceServerConfig = Plugin.GetComponent<GuildPackPlugin>().Config.Bind("General", "Force Server Config", true);
        }
    }

    [TestCaseOrderer("GuildPack.Tests.DeclarationOrder", "tests")]
    public class PluginTests : IClassFixture<LoadedPlugin>
    {
        private readonly LoadedPlugin _loaded;

        public PluginTests(LoadedPlugin loaded)
        {
            _loaded = loaded;
        }

        /// <summary>
        /// Polls every 50 ms and fails the test with "timed out" once 20 seconds have gone by;
        /// ExampleProcess waits through this too.
        /// </summary>
        internal static void WaitFor(Func<bool> condition)
        {
            Stopwatch watch = Stopwatch.StartNew();
            while (!condition())
            {
                Assert.True(watch.Elapsed < TimeSpan.FromSeconds(20), "timed out");
                Thread.Sleep(50);
            }
        }

        /// <summary>
        /// Swaps the console writer for the whole process and never restores it, so a later capture
        /// takes over from an earlier one; the plug-in's log lines are read back from here.
        /// </summary>
        private static StringWriter CaptureLog()
        {
            StringWriter log = new();
            Console.SetOut(log);
            return log;
        }

        /// <summary>
        /// Formats each requirement as name, amount, a slash and the amount per level, adding "
        /// kept" when it is not recovered, e.g. "Bronze 1/0 kept".
        /// </summary>
        private static string Costs(IEnumerable<Piece.Requirement> resources) =>
            string.Join(", ", resources.Select(r => $"{r.m_resItem.gameObject.name} {r.m_amount}/{r.m_amountPerLevel}{(r.m_recover ? "" : " kept")}"));

        /// <summary>
        /// Single throws unless exactly one recipe makes the named item.
        /// </summary>
        private Recipe RecipeOf(ObjectDB objectDB, string item) => objectDB.m_recipes.Single(r => r.m_item.gameObject.name == item);

        [Fact]
        public void Job1LoadKeepsTheValueInTheFile()
        {
            Assert.False(_loaded.ForceServerConfig.Value);
            // The load rewrote the file, adding the entry's description comment around the value.
            Assert.Equal("[General]\n\n## Force Server Config [Synced with Server]\nForce Server Config = false\n\n",
                File.ReadAllText(_loaded.ConfigFile));
        }

        [Fact]
        public void Job2BannersAndFlagsAreInTheHammersTable()
        {
            // Every piece the hammer can build: 16 pieces, of which the first 8 have one cost and
            // the last 8 another.
            List<GameObject> table = _loaded.ObjectDB.GetItemPrefab("Hammer")!.GetComponent<ItemDrop>().m_itemData.m_shared.m_buildPieces!.m_pieces;
            Assert.Equal(16, table.Count);
            // Each piece must also be registered among the ZNetScene prefabs.
            Assert.Subset(_loaded.ObjectDB.gameObject.GetComponent<ZNetScene>().m_prefabs.ToHashSet(), table.ToHashSet());
            Piece banner = table[0].GetComponent<Piece>();
            Assert.Equal("Banner Black", Localization.instance.Localize(banner.m_name));
            Assert.Equal("A Sons of Odin Guild Banner.", Localization.instance.Localize(banner.m_description));
            Assert.All(table.Take(8), p => Assert.Equal("Bronze 1/0 kept, Iron 1/0 kept, DeerHide 4/0 kept", Costs(p.GetComponent<Piece>().m_resources)));
            Assert.All(table.Skip(8), p => Assert.Equal("Bronze 2/0 kept, Iron 2/0 kept, DeerHide 5/0 kept", Costs(p.GetComponent<Piece>().m_resources)));
        }

        [Fact]
        public void Job3ShieldsAndCapesAreCrafted()
        {
            ObjectDB objectDB = _loaded.ObjectDB;
            // Drops the first Materials.Length + 1 entries of m_items, so that only the items that
            // follow them are counted.
            List<GameObject> items = objectDB.m_items.Except(objectDB.m_items.Take(Program.Materials.Length + 1)).ToList();
            Assert.Equal(25, items.Count);
            Assert.Subset(objectDB.gameObject.GetComponent<ZNetScene>().m_prefabs.ToHashSet(), items.ToHashSet());
            // 25 items but only 24 recipes: CapeADM is the one item without a recipe, as the next
            // assert checks.
            Assert.Equal(24, objectDB.m_recipes.Count);
            Assert.DoesNotContain(objectDB.m_recipes, r => r.m_item.gameObject.name == "CapeADM");

            Recipe shield = RecipeOf(objectDB, "ClanShieldBlack");
            Assert.Equal("Clan Shield Black", Localization.instance.Localize(shield.m_item.m_itemData.m_shared.m_name));
            Assert.Equal(("forge", 3), (shield.m_craftingStation!.gameObject.name, shield.m_minStationLevel));
            // The first number is the amount needed to craft and the second the extra amount per
            // upgrade level, e.g. Iron 5 to craft and 2 more per level.
            Assert.Equal("Iron 5/2, Silver 5/2, FineWood 5/1, LeatherScraps 5/1", Costs(shield.m_resources));
            Recipe cape = RecipeOf(objectDB, "CapeBlack");
            Assert.Equal(("piece_workbench", 1), (cape.m_craftingStation!.gameObject.name, cape.m_minStationLevel));
            Recipe iceCape = RecipeOf(objectDB, "CapeBlackIce");
            Assert.Equal(("forge", 2), (iceCape.m_craftingStation!.gameObject.name, iceCape.m_minStationLevel));
        }

        [Fact]
        public void AResourceThatObjectDBLacksIsWarnedOfAndLeftOut()
        {
            StringWriter log = CaptureLog();
            // A second game started without Silver; the shield's costs should match Job3's list
            // with Silver removed.
            ObjectDB objectDB = Program.StartGame(Program.Materials.Where(m => m != "Silver"));

            Assert.Contains("[Warning:ItemManager] The required item 'Silver' does not exist in ObjectDB", log.ToString());
            Assert.Equal("Iron 5/2, FineWood 5/1, LeatherScraps 5/1", Costs(RecipeOf(objectDB, "ClanShieldBlack").m_resources));
        }

        [Fact]
        public void Job4LiveReloadTakesTheFilesValueAndLogsOneThatDoesNotConvert()
        {
            StringWriter log = CaptureLog();
            // The plug-in watches its file, so WaitFor polls until the reload takes the new true.
            File.WriteAllText(_loaded.ConfigFile, "[General]\nForce Server Config = true\n");
            WaitFor(() => _loaded.ForceServerConfig.Value);

            // "maybe" is not a bool, so the reload logs errors and the entry keeps the true from
            // the step before.
            File.WriteAllText(_loaded.ConfigFile, "[General]\nForce Server Config = maybe\n");
            WaitFor(() => log.ToString().Contains("[Error:GuildPack] Please check your config entries for spelling and format!"));
            Assert.Contains("[Error:GuildPack] There was an issue loading your quaririx.GuildPack.cfg", log.ToString());
            Assert.True(_loaded.ForceServerConfig.Value);
        }

        [Fact]
        public void PeersBelowTheMinimumVersionAreRefusedOnEitherSide()
        {
            const string refusal = "[Warning:ServerSync] Disconnecting a peer with GuildPack version 0.0.1: 0.0.2 or later is required";
            // Reads the plug-in's private static ConfigSync by reflection; lowering its version
            // makes this process the older side of each connection.
            ConfigSync configSync = (ConfigSync)typeof(GuildPackPlugin).GetField("ConfigSync", BindingFlags.NonPublic | BindingFlags.Static)!.GetValue(null)!;
            configSync.CurrentVersion = "0.0.1";
            try
            {
                string port = ExampleProcess.FreePort();
                // First half: the child serves and this process connects as the client; the child
                // logs the refusal and drops it, and the stub removes the peer once its stream
                // ends.
                ExampleProcess server = new(null, "server", port);
                server.WaitFor("Listening on port");
                ZNet client = ZNet.Connect("127.0.0.1", int.Parse(port));
                server.WaitFor(refusal);
                WaitFor(() => client.GetPeers().Count == 0);
                // Shutdown also clears ZNet.instance, so the second half begins with no network
                // left over.
                client.Shutdown();
                server.Stop();

                port = ExampleProcess.FreePort();
                // Second half: this process serves and a child client refuses it.
                ZNet olderServer = ZNet.StartServer(int.Parse(port));
                ExampleProcess newerClient = new(null, "client", "127.0.0.1", port);
                newerClient.WaitFor(refusal);
                WaitFor(() => olderServer.GetPeers().Count == 0);
                newerClient.Stop();
                olderServer.Shutdown();
            }
            finally
            {
                // Restored even on failure, so the tests that follow run with the real version.
                configSync.CurrentVersion = GuildPackPlugin.ModVersion;
            }
        }

        [Fact]
        public void Job5SaveOnDestroyWritesTheValueInMemory()
        {
            // The file last held "maybe" from Job4, so finding false after the destroy shows the
            // value in memory was saved.
            _loaded.ForceServerConfig.Value = false;
            Object.Destroy(_loaded.Plugin);
            Assert.Contains("Force Server Config = false", File.ReadAllText(_loaded.ConfigFile));
        }
    }
}
