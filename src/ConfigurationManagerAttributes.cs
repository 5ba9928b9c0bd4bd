/*
 * The attributes object the configuration manager reads from a setting's description tags:
 * display order, and whether the setting is shown or read-only. The helpers return the
 * ConfigDescription that Config.Bind takes, with such an object as its tag.
 */
using System;
using System.Linq;
using BepInEx.Configuration;

namespace ZIM;

internal sealed class ConfigurationManagerAttributes
{
    public int? Order;
    private Func<bool>? hiddenWhen;
    private Func<bool>? readOnlyWhen;

    // Read by the configuration manager each time it draws the setting.
    public bool? Browsable => hiddenWhen == null ? null : !hiddenWhen();
    public bool? ReadOnly => readOnlyWhen?.Invoke();

    internal static ConfigDescription Ordered(int order, string description) => Ordered(order, new ConfigDescription(description));

    internal static ConfigDescription Ordered(int order, ConfigDescription description)
    {
        var attributes = AttributesOf(description);
        attributes.Order = order;
        return new ConfigDescription(description.Description, description.AcceptableValues, attributes);
    }

    // Trash settings are hidden while another add-on takes over trashing.
    internal static ConfigDescription HiddenTrashingDisplay(string description) =>
        With(description, new() { hiddenWhen = CompatibilitySupport.DisallowAllTrashCanFeatures });

    // The first trash setting stays visible and says why the others are gone.
    internal static ConfigDescription TrashingCategoryHideNotificationDisplay(string description) =>
        With(description, new() { readOnlyWhen = CompatibilitySupport.DisallowAllTrashCanFeatures });

    // Only matters while 'Multi User Chest' is not installed.
    internal static ConfigDescription MUCSettingDisplay(string description) =>
        With(description, new() { hiddenWhen = () => CompatibilitySupport.HasPlugin(CompatibilitySupport.MultiUserChest) });

    internal static ConfigDescription ForceEnabledDisplay(Func<bool> forceEnabled, string description) =>
        With(description, new() { readOnlyWhen = forceEnabled });

    private static ConfigDescription With(string description, ConfigurationManagerAttributes attributes) =>
        new(description, null, attributes);

    private static ConfigurationManagerAttributes AttributesOf(ConfigDescription description) =>
        description.Tags.OfType<ConfigurationManagerAttributes>().FirstOrDefault() ?? new ConfigurationManagerAttributes();
}
