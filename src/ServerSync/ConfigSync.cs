using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using JetBrains.Annotations;

namespace ServerSync;

[PublicAPI]
internal class ConfigSync
{
	public readonly string Name;
	public string? DisplayName;
	public string? CurrentVersion;
	public string? MinimumRequiredVersion;

	private readonly Dictionary<ConfigEntryBase, OwnConfigEntryBase> allConfigs = new();
	private readonly List<CustomSyncedValueBase> allCustomValues = new();
	private OwnConfigEntryBase? lockedConfig;

	public event Action<bool>? SourceOfTruthChanged;

	private bool isSourceOfTruth = true;

	// True until a server's values arrive.
	public bool IsSourceOfTruth
	{
		get => isSourceOfTruth;
		private set
		{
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
	}

	public SyncedConfigEntry<T> AddConfigEntry<T>(ConfigEntry<T> configEntry)
	{
		if (allConfigs.TryGetValue(configEntry, out OwnConfigEntryBase? known))
		{
			return (SyncedConfigEntry<T>)known;
		}
		SyncedConfigEntry<T> syncedEntry = new(configEntry);
		allConfigs.Add(configEntry, syncedEntry);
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
	}
}
