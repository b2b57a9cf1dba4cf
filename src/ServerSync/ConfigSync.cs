/*
 * Keeps BepInEx settings and custom values the same on a server and its clients over the game's
 * RPC connections. On each new connection, every ConfigSync registers a version-check RPC and a
 * sync RPC named after itself, and sends its version. When peer info arrives, each side
 * disconnects a peer below its minimum version, and a server sends its full set of values. A
 * server sends again whenever a synchronized entry, the locking entry or a custom value changes. A
 * client applies what arrives while keeping its own values, which come back when it disconnects.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;
using BepInEx.Logging;
using HarmonyLib;
using JetBrains.Annotations;

namespace ServerSync;

[PublicAPI]
internal class ConfigSync
{
	/// <summary>
	/// Every instance ever created; the patches below act for each one.
	/// </summary>
	private static readonly List<ConfigSync> configSyncs = new();
	private static readonly ManualLogSource logger = Logger.CreateLogSource("ServerSync");

	public readonly string Name;
	public string? DisplayName;
	public string? CurrentVersion;
	public string? MinimumRequiredVersion;

	/// <summary>
	/// Keyed by the BepInEx entry, so adding the same entry twice returns the first wrapper.
	/// </summary>
	private readonly Dictionary<ConfigEntryBase, OwnConfigEntryBase> allConfigs = new();
	private readonly List<CustomSyncedValueBase> allCustomValues = new();
	/// <summary>
	/// Only one locking entry is kept; a later AddLockingConfigEntry replaces it.
	/// </summary>
	private OwnConfigEntryBase? lockedConfig;
	/// <summary>
	/// The version each peer sent, per connection. It is read in RPC_PeerInfo and dropped on
	/// disconnect.
	/// </summary>
	private readonly Dictionary<ZRpc, string> peerVersions = new();

	public event Action<bool>? SourceOfTruthChanged;

	private bool isSourceOfTruth = true;

	// True until a server's values arrive.
	public bool IsSourceOfTruth
	{
		get => isSourceOfTruth;
		private set
		{
			// Listeners hear only real changes.
			if (value == isSourceOfTruth)
			{
				return;
			}
			isSourceOfTruth = value;
			SourceOfTruthChanged?.Invoke(value);
		}
	}

	public ConfigSync(string name)
	{
		Name = name;
		configSyncs.Add(this);
	}

	public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
	{
		if (allConfigs.TryGetValue(configEntry, out OwnConfigEntryBase? known))
		{
			return (SyncedConfigEntry<T>)known;
		}
		SyncedConfigEntry<T> syncedEntry = new(configEntry);
		allConfigs.Add(configEntry, syncedEntry);
		configEntry.SettingChanged += (_, _) =>
		{
			// The locking entry triggers a send even when it is not synchronized itself, because
			// the lock flag leads every package.
			if (syncedEntry.SynchronizedConfig || syncedEntry == lockedConfig)
			{
				SendToPeers();
			}
		};
		return syncedEntry;
	}

	public SyncedConfigEntry<T> AddLockingConfigEntry<T>(ConfigEntry<T> lockingConfig) where T : IConvertible
	{
		SyncedConfigEntry<T> syncedEntry = AddConfigEntry(lockingConfig);
		lockedConfig = syncedEntry;
		return syncedEntry;
	}

	internal void AddCustomValue(CustomSyncedValueBase customValue)
	{
		allCustomValues.Add(customValue);
		customValue.ValueChanged += SendToPeers;
	}

	/// <summary>
	/// The locking value is turned into an integer, and any non-zero value counts as locked, so
	/// true locks and false does not. With no locking entry, nothing is locked.
	/// </summary>
	private bool IsLocked => lockedConfig != null && ((IConvertible)lockedConfig.BaseConfig.BoxedValue).ToInt32(CultureInfo.InvariantCulture) != 0;

	// Only a server passes values on, so values applied from a server are not sent again.
	private void SendToPeers()
	{
		if (ZNet.instance is not { } net || !net.IsServer())
		{
			return;
		}
		foreach (ZNetPeer peer in net.GetPeers())
		{
			SendValues(peer.m_rpc);
		}
	}

	private void SendValues(ZRpc rpc)
	{
		// The layout is the lock flag, then the entry count with section, key and value for each,
		// then the custom value count with identifier and value for each. RPC_ConfigSync reads
		// them in this same order.
		ZPackage package = new();
		package.Write(IsLocked);
		// Unsynchronized entries are left out, and the list fixes the count written before them.
		List<OwnConfigEntryBase> entries = allConfigs.Values.Where(entry => entry.SynchronizedConfig).ToList();
		package.Write(entries.Count);
		foreach (OwnConfigEntryBase entry in entries)
		{
			package.Write(entry.BaseConfig.Definition.Section);
			package.Write(entry.BaseConfig.Definition.Key);
			package.Write(Serialize(entry.BaseConfig.BoxedValue, entry.BaseConfig.SettingType));
		}
		package.Write(allCustomValues.Count);
		foreach (CustomSyncedValueBase customValue in allCustomValues)
		{
			package.Write(customValue.Identifier);
			package.Write(Serialize(customValue.BoxedValue, customValue.Type));
		}
		// The name matches the handler registered for this instance on connection.
		rpc.Invoke(Name + " ConfigSync", package);
	}

	private void RPC_ConfigSync(ZRpc rpc, ZPackage package)
	{
		bool locked = package.ReadBool();
		for (int i = package.ReadInt(); i > 0; --i)
		{
			ConfigDefinition definition = new(package.ReadString(), package.ReadString());
			string value = package.ReadString();
			// An unknown or unsynchronized entry is skipped after its strings are read, so the
			// rest of the package stays aligned.
			if (allConfigs.Values.FirstOrDefault(entry => entry.BaseConfig.Definition == definition) is not { SynchronizedConfig: true } entry)
			{
				continue;
			}
			if (locked)
			{
				// The ??= keeps the first saved value over repeated packages, so the value later
				// restored is the player's own and not an earlier server value.
				entry.LocalBaseValue ??= entry.BaseConfig.BoxedValue;
				entry.BaseConfig.BoxedValue = Deserialize(value, entry.BaseConfig.SettingType);
			}
			else
			{
				// When unlocked, a server's values are ignored and any value held back from an
				// earlier locked package is restored.
				RestoreLocalValue(entry);
			}
		}
		for (int i = package.ReadInt(); i > 0; --i)
		{
			string identifier = package.ReadString();
			string value = package.ReadString();
			if (allCustomValues.FirstOrDefault(customValue => customValue.Identifier == identifier) is not { } customValue)
			{
				continue;
			}
			// The local value is saved only from the first package. IsSourceOfTruth turns false at
			// its end, so later packages replace only the current value.
			if (IsSourceOfTruth)
			{
				customValue.LocalBaseValue = customValue.BoxedValue;
			}
			customValue.BoxedValue = Deserialize(value, customValue.Type);
		}
		IsSourceOfTruth = false;
	}

	private void ResetToLocalValues()
	{
		foreach (OwnConfigEntryBase entry in allConfigs.Values)
		{
			RestoreLocalValue(entry);
		}
		// Custom values are put back only if a package replaced them, since only then was
		// LocalBaseValue saved.
		if (!IsSourceOfTruth)
		{
			foreach (CustomSyncedValueBase customValue in allCustomValues)
			{
				customValue.BoxedValue = customValue.LocalBaseValue;
				customValue.LocalBaseValue = null;
			}
		}
		IsSourceOfTruth = true;
	}

	private static void RestoreLocalValue(OwnConfigEntryBase entry)
	{
		if (entry.LocalBaseValue != null)
		{
			entry.BaseConfig.BoxedValue = entry.LocalBaseValue;
			entry.LocalBaseValue = null;
		}
	}

	/// <summary>
	/// Both directions use the type's converter with the invariant culture, so a float 1.5 travels
	/// as "1.5" whatever the locale.
	/// </summary>
	private static string Serialize(object? value, Type type) => TypeDescriptor.GetConverter(type).ConvertToInvariantString(value)!;

	private static object Deserialize(string value, Type type) => TypeDescriptor.GetConverter(type).ConvertFromInvariantString(value)!;

	[HarmonyPatch(typeof(ZNet), nameof(ZNet.OnNewConnection))]
	private static class RegisterRPCs
	{
		private static void Postfix(ZNetPeer peer)
		{
			foreach (ConfigSync configSync in configSyncs)
			{
				// Only the first string, the peer's current version, is kept; the minimum it also
				// sends is not read.
				peer.m_rpc.Register(configSync.Name + " VersionCheck", (rpc, package) => configSync.peerVersions[rpc] = package.ReadString());
				peer.m_rpc.Register(configSync.Name + " ConfigSync", configSync.RPC_ConfigSync);
				ZPackage package = new();
				package.Write(configSync.CurrentVersion ?? "");
				package.Write(configSync.MinimumRequiredVersion ?? "");
				peer.m_rpc.Invoke(configSync.Name + " VersionCheck", package);
			}
		}
	}

	// Each side checks the other, so a server refuses an older client and a client an older server.
	[HarmonyPatch(typeof(ZNet), "RPC_PeerInfo")]
	private static class VerifyPeerVersion
	{
		private static bool Prefix(ZNet __instance, ZRpc rpc)
		{
			foreach (ConfigSync configSync in configSyncs)
			{
				configSync.peerVersions.TryGetValue(rpc, out string? version);
				// A missing version fails, as does one that Version.TryParse rejects, such as "1".
				// With no minimum set, "0.0" lets any parsable version pass. Example: a minimum of
				// "1.2.0" and a peer version of "1.1.9" disconnects the peer.
				if (Version.TryParse(version, out Version? peerVersion) && peerVersion >= Version.Parse(configSync.MinimumRequiredVersion ?? "0.0"))
				{
					continue;
				}
				logger.LogWarning($"Disconnecting a peer with {configSync.DisplayName} version {version ?? "none"}: {configSync.MinimumRequiredVersion} or later is required");
				// Returning false skips the game's own RPC_PeerInfo and the remaining instances.
				__instance.Disconnect(__instance.GetPeers().First(peer => peer.m_rpc == rpc));
				return false;
			}
			return true;
		}

		private static void Postfix(ZNet __instance, ZRpc rpc, bool __runOriginal)
		{
			// __runOriginal is false when the prefix turned the peer away, so that peer gets no
			// values; clients send nothing here.
			if (!__runOriginal || !__instance.IsServer())
			{
				return;
			}
			foreach (ConfigSync configSync in configSyncs)
			{
				configSync.SendValues(rpc);
			}
		}
	}

	[HarmonyPatch(typeof(ZNet), nameof(ZNet.Disconnect))]
	private static class ResetOnDisconnect
	{
		private static void Postfix(ZNet __instance, ZNetPeer peer)
		{
			foreach (ConfigSync configSync in configSyncs)
			{
				configSync.peerVersions.Remove(peer.m_rpc);
				// On a client, any disconnect brings back its own values; a server keeps its
				// values.
				if (!__instance.IsServer())
				{
					configSync.ResetToLocalValues();
				}
			}
		}
	}
}
