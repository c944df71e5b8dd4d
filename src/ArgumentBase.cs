using System;
using System.Collections.Generic;
using System.Globalization;
using JetBrains.Annotations;

/// <summary>
/// Base class for all console arguments
/// </summary>
public abstract class ArgumentBase
{
    public string name;
    public string description;
    public Type valueType;
    public string[] autocompleteValues;
    /// <summary>
    /// autocompleteValues is assumed non-null. Every constructor path in RequiredArgument sets it.
    /// </summary>
    public bool supportsAutocomplete => autocompleteValues.Length > 0;

    public abstract bool isOptional { get; }

    /// <summary>
    /// Should parse value received with console command and return any error messages if fails
    /// </summary>
    [PublicAPI]
    public abstract bool TryParseWithValue(string inValue, out string outError);

    /// <summary>
    /// Resets back to default value it's stored in, when not provided, it defaults back to value that's not set
    /// This is important API and is called before parsing every command to prevent issues when older data is still stored in existing arguments
    /// </summary>
    [PublicAPI]
    public abstract void Reset();
}

/// <summary>
/// Generic implementation of console argument. Children implementations were combined into single generic class according to the following principles:
/// - Reduces duplication
/// - Makes it possible to implement custom argument types faster and without losing functionality
/// </summary>
/// <typeparam name="T">Argument type</typeparam>
public class RequiredArgument<T> : ArgumentBase where T : IConvertible
{
    /// <summary>
    /// _value and _hasValue persist between commands until Reset clears them.
    /// </summary>
    protected T _value;
    protected bool _hasValue;

    /// <summary>
    /// Contains argument value if it's set and successfully parsed
    /// </summary>
    public T value => _value;

    /// <summary>
    /// Returns true if value is set and false when value is not set
    /// </summary>
    public bool hasValue => _hasValue;

    /// <summary>
    /// Required arguments are never optional
    /// </summary>
    public override bool isOptional => false;

    /// <summary>
    /// Creates new argument with specific name, description and initializes type and default value
    /// </summary>
    /// <param name="name">Argument name</param>
    /// <param name="description">Argument description</param>
    /// <param name="autocompleteValues">List of available values for autocomplete</param>
    public RequiredArgument(string name, string description, string[] autocompleteValues = null)
    {
        this.name = name;
        this.description = description;
        valueType = typeof(T);

        if (autocompleteValues != null)
        {
            // Explicit values take priority over the enum and bool defaults below.
            SetAutocompleteValues(autocompleteValues);
        }
        else if (valueType.IsEnum)
        {
            // Setup autocompletes for enums
            List<string> values = new List<string>();
            foreach (T enumValue in Enum.GetValues(valueType))
            {
                values.Add(enumValue.ToString());
            }

            SetAutocompleteValues(values.ToArray());
        }
        else if (valueType == typeof(bool))
        {
            // Setup autocompletes for boolean values
            SetAutocompleteValues(new []{ "true", "false"});
        }
        else
        {
            // Clear autocompletes for undefined or non-supported types
            SetAutocompleteValues(Array.Empty<string>());
        }
    }

    public void SetAutocompleteValues(string[] newAutocompleteValues)
    {
        autocompleteValues = newAutocompleteValues;
    }

    public override bool TryParseWithValue(string inValue, out string outError)
    {
        try
        {
            // resolve data types we can't run convert on automatically
            if (typeof(T).IsEnum)
            {
                // Enums accept either a number or a name, ignoring case. A number is only accepted
                // if it maps to a defined member.
                if (int.TryParse(inValue, out int parsedValue))
                {
                    _value = (T)Enum.ToObject(typeof(T), parsedValue);
                }
                else
                {
                    _value = (T)Enum.Parse(typeof(T), inValue, true);
                }

                // Enum.ToObject accepts any integer, so without this check a value such as 99
                // would be stored for an enum without that member.
                if (!Enum.IsDefined(typeof(T), _value))
                {
                    outError = $"Trying to parse undefined {typeof(T).Name} of value {_value}";
                    return false;
                }
            }
            else
            {
                // The invariant culture keeps "1.5" parsing as one and a half whatever the device
                // locale is.
                _value = (T)Convert.ChangeType(inValue, typeof(T), CultureInfo.InvariantCulture);
            }

            // _hasValue is set only after a successful conversion. A failed parse leaves it as
            // Reset left it, although an undefined enum value may already have overwritten _value.
            _hasValue = true;
            outError = string.Empty;
        }
        catch (Exception e)
        {
            outError = $"Cannot convert {inValue} to {typeof(T)} for -{name}. Exception: {e}";
            return false;
        }

        return true;
    }

    public override void Reset()
    {
        _hasValue = false;
        _value = default;
    }

    /// <summary>
    /// The implicit conversion lets commands use the argument directly as T. It yields default when
    /// no value was parsed.
    /// </summary>
    public static implicit operator T(RequiredArgument<T> argument)
    {
        return argument.value;
    }

    public override string ToString()
    {
        string value = hasValue ? this.value.ToString() : "<empty>";
        return "-" + name + "=" + value;
    }
}

/// <summary>
/// Optional variant. A missing value is not an error, and GetValueOrDefault falls back to the
/// constructor default.
/// </summary>
public class OptionalArgument<T> : RequiredArgument<T> where T : IConvertible
{
    private readonly T _defaultValue;
    public override bool isOptional => true;

    public OptionalArgument(string optionName, string optionDescription, T defaultValue = default, string[] autocompleteValues = null)
        : base(optionName, optionDescription, autocompleteValues)
    {
        _defaultValue = defaultValue;
    }

    public T GetValueOrDefault()
    {
        return !_hasValue ? _defaultValue : value;
    }
}
