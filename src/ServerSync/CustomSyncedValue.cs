/*
 * Holds values that ServerSync synchronises even though they are not config entries. The base
 * class registers itself with a ConfigSync when constructed and tracks whether this side is the
 * source of truth. Every set of BoxedValue raises ValueChanged, even when the value is unchanged.
 * AssignLocalValue either changes the shared value or, when another side owns it, stores the local
 * value only in LocalBaseValue.
 */
using System;
using JetBrains.Annotations;

namespace ServerSync;

internal abstract class CustomSyncedValueBase
{
	public event Action? ValueChanged;
	
	public object? LocalBaseValue;

	public readonly string Identifier;
	public readonly Type Type;

	private object? boxedValue;

	public object? BoxedValue
	{
		get => boxedValue;
		set
		{
			boxedValue = value;
			ValueChanged?.Invoke();
		}
	}

	protected bool localIsOwner;

	protected CustomSyncedValueBase(ConfigSync configSync, string identifier, Type type)
	{
		Identifier = identifier;
		Type = type;
		configSync.AddCustomValue(this);

		localIsOwner = configSync.IsSourceOfTruth;
		configSync.SourceOfTruthChanged += truth => localIsOwner = truth;
	}
}

[PublicAPI]
internal sealed class CustomSyncedValue<T> : CustomSyncedValueBase
{
	public T Value
	{
		get => (T)BoxedValue!;
		set => BoxedValue = value;
	}

	public CustomSyncedValue(ConfigSync configSync, string identifier, T value = default!) : base(configSync, identifier, typeof(T))
	{
		Value = value;
	}

	public void AssignLocalValue(T value)
	{
		if (localIsOwner)
		{
			Value = value;
		}
		else
		{
			LocalBaseValue = value;
		}
	}
}
