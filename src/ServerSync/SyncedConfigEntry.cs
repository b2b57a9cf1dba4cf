/*
 * Wraps a BepInEx ConfigEntry so ServerSync can handle it through an untyped base class.
 * SynchronizedConfig decides whether the entry is synced, and LocalBaseValue holds the local value
 * while another value is applied. AssignLocalValue writes directly to the entry only when
 * LocalBaseValue is null; otherwise it updates LocalBaseValue instead.
 */
using BepInEx.Configuration;
using JetBrains.Annotations;

namespace ServerSync;

internal abstract class OwnConfigEntryBase
{
	public object? LocalBaseValue;
	public abstract ConfigEntryBase BaseConfig { get; }
	public bool SynchronizedConfig = true;
}

[PublicAPI]
internal class SyncedConfigEntry<T> : OwnConfigEntryBase
{
	public readonly ConfigEntry<T> SourceConfig;
	public override ConfigEntryBase BaseConfig => SourceConfig;

    public SyncedConfigEntry(ConfigEntry<T> sourceConfig)
    {
        SourceConfig = sourceConfig;
    }

    public T Value
	{
		set => SourceConfig.Value = value;
		get => SourceConfig.Value;
	}

	public void AssignLocalValue(T value)
	{
		if (LocalBaseValue == null)
		{
			Value = value;
		}
		else
		{
			LocalBaseValue = value;
		}
	}
}
