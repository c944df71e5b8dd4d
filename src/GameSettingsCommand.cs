/*
 * Implements a console command that reads or writes one game setting by a dotted key such as
 * "audio.volume", and can optionally apply and save the whole settings object. Initialize builds
 * two lookup tables of lambdas, one that formats a setting as text and one that parses text into
 * it, and both go through _settingsManager.settings. ExecuteAsync picks a path from which optional
 * arguments were given: a setting plus a value writes, a setting alone reads, and the apply flag
 * then pushes the settings through the applicator and saves them to file storage. Formatting and
 * parsing both use the invariant culture, so a value that is read back can be passed in again
 * unchanged.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using BGLib.FileStorage;
using JetBrains.Annotations;
using UnityEngine;
using Zenject;

/// <summary>
/// Registered as a console command named "settings.game". Its three optional arguments are its only
/// input, and _settingsManager.settings is the shared state that both tables read and write.
/// </summary>
[UsedImplicitly]
public class GameSettingsCommand : ConsoleCommandBase
{
    /// <summary>
    /// Holds the live settings object. The getter and setter lambdas dereference it each time they
    /// run, so they always see its current values.
    /// </summary>
    [Inject]
    private readonly SettingsManager _settingsManager;

    /// <summary>
    /// Used only when apply is requested, to push the current settings into game, graphics and
    /// window state.
    /// </summary>
    [Inject]
    private readonly SettingsApplicatorSO _settingsApplicator;

    /// <summary>
    /// Storage target passed to SettingsIO when the settings are saved.
    /// </summary>
    [Inject]
    private readonly IFileStorage fileStorage;

    /// <summary>
    /// Maps each readable key to a lambda that formats the current value with the invariant
    /// culture. It is null until Initialize runs, so lookups need Initialize to have been called
    /// first.
    /// </summary>
    private Dictionary<string, Func<string>> PropertyGetters;

    /// <summary>
    /// Maps each writable key to a lambda that parses text into the setting and returns false if
    /// parsing fails. It is null until Initialize runs.
    /// </summary>
    private Dictionary<string, Func<string, bool>> PropertySetters;

    public override string commandName => "settings.game";

    public override string description => "Change a given in-game settings value";

    /// <summary>
    /// Builds both tables and fills in the autocomplete list before the base initialization. The
    /// argument fields used here are set up by their field initializers at construction, so
    /// _setting already exists at this point.
    /// </summary>
    public override void Initialize()
    {
        PropertyGetters = new Dictionary<string, Func<string>>
        {
            // @formatter:off
            // room
            { "room.center.x", () => ToString(_settingsManager.settings.room.center.x) },
            { "room.center.y", () => ToString(_settingsManager.settings.room.center.y) },
            { "room.center.z", () => ToString(_settingsManager.settings.room.center.z) },
            { "room.rotation", () => ToString(_settingsManager.settings.room.rotation) },
            
            // controllers
            { "controller.position.x", () => ToString(_settingsManager.settings.controller.position.x) },
            { "controller.position.y", () => ToString(_settingsManager.settings.controller.position.y) },
            { "controller.position.z", () => ToString(_settingsManager.settings.controller.position.z) },
            { "controller.rotation.x", () => ToString(_settingsManager.settings.controller.rotation.x) },
            { "controller.rotation.y", () => ToString(_settingsManager.settings.controller.rotation.y) },
            { "controller.rotation.z", () => ToString(_settingsManager.settings.controller.rotation.z) },
            { "controller.haptic_feedback", () => ToString(_settingsManager.settings.controller.hapticFeedback) },
            { "controller.selectedProfile.builtIn", () => ToString(_settingsManager.settings.controller.selectedProfile.builtIn) },
            { "controller.selectedProfile.index", () => ToString(_settingsManager.settings.controller.selectedProfile.index ) },
            
            // SmoothCameraSettings
            { "smooth_camera.enabled", () => ToString(_settingsManager.settings.smoothCamera.enabled )},
            { "smooth_camera.fov", () => ToString(_settingsManager.settings.smoothCamera.fov )},
            { "smooth_camera.smooth_position", () => ToString(_settingsManager.settings.smoothCamera.smoothPosition )},
            { "smooth_camera.smooth_rotation", () => ToString(_settingsManager.settings.smoothCamera.smoothRotation )},
            
            { "smooth_camera.third_person_enabled", () => ToString(_settingsManager.settings.smoothCamera.thirdPersonEnabled) },
            { "smooth_camera.third_person_position.x", () => ToString(_settingsManager.settings.smoothCamera.thirdPersonPosition.x) },
            { "smooth_camera.third_person_position.y", () => ToString(_settingsManager.settings.smoothCamera.thirdPersonPosition.y) },
            { "smooth_camera.third_person_position.z", () => ToString(_settingsManager.settings.smoothCamera.thirdPersonPosition.z) },
            { "smooth_camera.third_person_rotation.x", () => ToString(_settingsManager.settings.smoothCamera.thirdPersonRotation.x) },
            { "smooth_camera.third_person_rotation.y", () => ToString(_settingsManager.settings.smoothCamera.thirdPersonRotation.y) },
            { "smooth_camera.third_person_rotation.z", () => ToString(_settingsManager.settings.smoothCamera.thirdPersonRotation.z) },
            
            // audio.
            { "audio.volume", () => ToString(_settingsManager.settings.audio.volume) },
            { "audio.ambient_volume_scale", () => ToString(_settingsManager.settings.audio.ambientVolumeScale) },
            { "audio.latency", () => ToString(_settingsManager.settings.audio.latency) },
            { "audio.override_latency", () => ToString(_settingsManager.settings.audio.overrideLatency) },
            
            
            // misc
            { "misc.language", () => ToString(_settingsManager.settings.misc.language) },
            { "misc.pause_button_response", () => ToString(_settingsManager.settings.misc.pauseButtonResponse) },
            
            
            // quality setting
            { "quality.render_viewport_scale", () => ToString(_settingsManager.settings.quality.renderViewportScale) },
            { "quality.vr_resolution_scale", () => ToString(_settingsManager.settings.quality.vrResolutionScale) },
            { "quality.menu_vr_resolution_scale_multiplier", () => ToString(_settingsManager.settings.quality.menuVRResolutionScaleMultiplier) },
            { "quality.anti_aliasing_level", () => ToString(_settingsManager.settings.quality.antiAliasingLevel) },
            { "quality.target_framerate", () => ToString(_settingsManager.settings.quality.targetFramerate) },
            { "quality.vsync_count", () => ToString(_settingsManager.settings.quality.vSyncCount) },
            { "quality.max_queued_frames", () => ToString(_settingsManager.settings.quality.maxQueuedFrames) },
            { "quality.main_fx", () => ToString(_settingsManager.settings.quality.mainEffect) },
            { "quality.bloom", () => ToString(_settingsManager.settings.quality.bloom) },
            { "quality.mirror", () => ToString(_settingsManager.settings.quality.mirror) },
            { "quality.obstacles", () => ToString(_settingsManager.settings.quality.obstacles) },
            { "quality.screen_displacement_fx", () => ToString(_settingsManager.settings.quality.screenDisplacementEffects) },
            { "quality.smoke_graphics", () => ToString(_settingsManager.settings.quality.smokeGraphics) },
            { "quality.burn_mark_trails", () => ToString(_settingsManager.settings.quality.burnMarkTrails) },
            { "quality.max_shockwave_particles", () => ToString(_settingsManager.settings.quality.maxShockwaveParticles) },
            { "quality.max_cut_sounds", () => ToString(_settingsManager.settings.quality.maxNumberOfCutSoundEffects) },
            
            
            // build quest stuff
            { "quest.foveated_rendering_menu", () => ToString(_settingsManager.settings.quest.foveatedRenderingMenu) },
            { "quest.foveated_rendering_gameplay", () => ToString(_settingsManager.settings.quest.foveatedRenderingGameplay) },
            { "quest.eye_tracked_foveated_rendering", () => ToString(_settingsManager.settings.quest.eyeTrackedFoveatedRendering) },
            { "quest.dynamic_foveated_rendering", () => ToString(_settingsManager.settings.quest.dynamicFoveatedRendering) },


            // window settings
            { "window.fullscreen", () => ToString(_settingsManager.settings.window.fullscreen) },
            { "window.resolution.x", () => ToString(_settingsManager.settings.window.resolution.x) },
            { "window.resolution.y", () => ToString(_settingsManager.settings.window.resolution.y) },
            
            // custom server
            { "custom_server.use_custom_environment", () => ToString(_settingsManager.settings.customServer.useCustomEnvironment) },
            { "custom_server.hostname", () => ToString(_settingsManager.settings.customServer.hostName) },
            
            // performance tools
            { "performance_tools.record_fps", () => ToString(_settingsManager.settings.performanceTools.recordFps) },
            { "performance_tools.show_fps", () => ToString(_settingsManager.settings.performanceTools.showFps) },
            { "performance_tools.show_memory", () => ToString(_settingsManager.settings.performanceTools.showMemory) },
            { "performance_tools.save_screenshot", () => ToString(_settingsManager.settings.performanceTools.saveScreenshot) },
            
            // debug
            { "debug.show_beatmap_level_version", () => ToString(_settingsManager.settings.debug.showBeatmapLevelVersion) },
            { "debug.disable_vr_tracking_in_autoplay_ps4", () => ToString(_settingsManager.settings.debug.disableVRTrackingInAutoplayPS4) },
            
            // @formatter:on
        };
        
        // Mirrors the getter keys one for one, with one extra alias:
        // "debug.disable_vr_tracking_in_autoplay" and the "_ps4" key both write the same field.
        // Only the "_ps4" key is in the getter table, so reading through the alias reports "not
        // found". Each setter passes the target field by ref, so a nested struct member such as
        // room.center.x is changed in place inside the stored settings rather than in a copy.
        PropertySetters = new Dictionary<string, Func<string, bool>>
        {
            // @formatter:off
            // room
            { "room.center.x", value => SetValue(value, ref _settingsManager.settings.room.center.x) },
            { "room.center.y", value => SetValue(value, ref _settingsManager.settings.room.center.y) },
            { "room.center.z", value => SetValue(value, ref _settingsManager.settings.room.center.z) },
            { "room.rotation", value => SetValue(value, ref _settingsManager.settings.room.rotation) },
            
            // controllers
            { "controller.position.x", value => SetValue(value, ref _settingsManager.settings.controller.position.x) },
            { "controller.position.y", value => SetValue(value, ref _settingsManager.settings.controller.position.y) },
            { "controller.position.z", value => SetValue(value, ref _settingsManager.settings.controller.position.z) },
            { "controller.rotation.x", value => SetValue(value, ref _settingsManager.settings.controller.rotation.x) },
            { "controller.rotation.y", value => SetValue(value, ref _settingsManager.settings.controller.rotation.y) },
            { "controller.rotation.z", value => SetValue(value, ref _settingsManager.settings.controller.rotation.z) },
            { "controller.haptic_feedback", value => SetValue(value, ref _settingsManager.settings.controller.hapticFeedback) },
            { "controller.selectedProfile.builtIn", value => SetValue(value, ref _settingsManager.settings.controller.selectedProfile.builtIn) },
            { "controller.selectedProfile.index", value => SetValue(value, ref _settingsManager.settings.controller.selectedProfile.index) },
            
            // SmoothCameraSettings
            { "smooth_camera.enabled", value => SetValue(value, ref _settingsManager.settings.smoothCamera.enabled) },
            { "smooth_camera.fov", value => SetValue(value, ref _settingsManager.settings.smoothCamera.fov) },
            { "smooth_camera.smooth_position", value => SetValue(value, ref _settingsManager.settings.smoothCamera.smoothPosition) },
            { "smooth_camera.smooth_rotation", value => SetValue(value, ref _settingsManager.settings.smoothCamera.smoothRotation) },
            
            { "smooth_camera.third_person_enabled", value => SetValue(value, ref _settingsManager.settings.smoothCamera.thirdPersonEnabled) },
            { "smooth_camera.third_person_position.x", value => SetValue(value, ref _settingsManager.settings.smoothCamera.thirdPersonPosition.x) },
            { "smooth_camera.third_person_position.y", value => SetValue(value, ref _settingsManager.settings.smoothCamera.thirdPersonPosition.y) },
            { "smooth_camera.third_person_position.z", value => SetValue(value, ref _settingsManager.settings.smoothCamera.thirdPersonPosition.z) },
            { "smooth_camera.third_person_rotation.x", value => SetValue(value, ref _settingsManager.settings.smoothCamera.thirdPersonRotation.x) },
            { "smooth_camera.third_person_rotation.y", value => SetValue(value, ref _settingsManager.settings.smoothCamera.thirdPersonRotation.y) },
            { "smooth_camera.third_person_rotation.z", value => SetValue(value, ref _settingsManager.settings.smoothCamera.thirdPersonRotation.z) },
            
            // audio.
            { "audio.volume", value => SetValue(value, ref _settingsManager.settings.audio.volume) },
            { "audio.ambient_volume_scale", value => SetValue(value, ref _settingsManager.settings.audio.ambientVolumeScale) },
            { "audio.latency", value => SetValue(value, ref _settingsManager.settings.audio.latency) },
            { "audio.override_latency", value => SetValue(value, ref _settingsManager.settings.audio.overrideLatency) },
            
            
            // misc
            { "misc.language", value => SetValue(value, ref _settingsManager.settings.misc.language) },
            { "misc.pause_button_response", value => SetValue(value, ref _settingsManager.settings.misc.pauseButtonResponse) },
            
            
            // quality setting
            { "quality.render_viewport_scale", value => SetValue(value, ref _settingsManager.settings.quality.renderViewportScale) },
            { "quality.vr_resolution_scale", value => SetValue(value, ref _settingsManager.settings.quality.vrResolutionScale) },
            { "quality.menu_vr_resolution_scale_multiplier", value => SetValue(value, ref _settingsManager.settings.quality.menuVRResolutionScaleMultiplier) },
            { "quality.anti_aliasing_level", value => SetValue(value, ref _settingsManager.settings.quality.antiAliasingLevel) },
            { "quality.target_framerate", value => SetValue(value, ref _settingsManager.settings.quality.targetFramerate) },
            { "quality.vsync_count", value => SetValue(value, ref _settingsManager.settings.quality.vSyncCount) },
            { "quality.max_queued_frames", value => SetValue(value, ref _settingsManager.settings.quality.maxQueuedFrames) },
            { "quality.main_fx", value => SetValue(value, ref _settingsManager.settings.quality.mainEffect) },
            { "quality.bloom", value => SetValue(value, ref _settingsManager.settings.quality.bloom) },
            { "quality.mirror", value => SetValue(value, ref _settingsManager.settings.quality.mirror) },
            { "quality.obstacles", value => SetValue(value, ref _settingsManager.settings.quality.obstacles) },
            { "quality.screen_displacement_fx", value => SetValue(value, ref _settingsManager.settings.quality.screenDisplacementEffects) },
            { "quality.smoke_graphics", value => SetValue(value, ref _settingsManager.settings.quality.smokeGraphics) },
            { "quality.burn_mark_trails", value => SetValue(value, ref _settingsManager.settings.quality.burnMarkTrails) },
            { "quality.max_shockwave_particles", value => SetValue(value, ref _settingsManager.settings.quality.maxShockwaveParticles) },
            { "quality.max_cut_sounds", value => SetValue(value, ref _settingsManager.settings.quality.maxNumberOfCutSoundEffects) },
            
            
            // build quest stuff
            { "quest.foveated_rendering_menu", value => SetValue(value, ref _settingsManager.settings.quest.foveatedRenderingMenu) },
            { "quest.foveated_rendering_gameplay", value => SetValue(value, ref _settingsManager.settings.quest.foveatedRenderingGameplay) },
            { "quest.eye_tracked_foveated_rendering", value => SetValue(value, ref _settingsManager.settings.quest.eyeTrackedFoveatedRendering) },
            { "quest.dynamic_foveated_rendering", value => SetValue(value, ref _settingsManager.settings.quest.dynamicFoveatedRendering) },


            // window settings
            { "window.fullscreen", value => SetValue(value, ref _settingsManager.settings.window.fullscreen) },
            { "window.resolution.x", value => SetValue(value, ref _settingsManager.settings.window.resolution.x) },
            { "window.resolution.y", value => SetValue(value, ref _settingsManager.settings.window.resolution.y) },
            
            // custom server
            { "custom_server.use_custom_environment", value => SetValue(value, ref _settingsManager.settings.customServer.useCustomEnvironment) },
            { "custom_server.hostname", value => SetValue(value, ref _settingsManager.settings.customServer.hostName) },
            
            // performance tools
            { "performance_tools.show_fps", value => SetValue(value, ref _settingsManager.settings.performanceTools.showFps) },
            { "performance_tools.record_fps", value => SetValue(value, ref _settingsManager.settings.performanceTools.recordFps) },
            { "performance_tools.show_memory", value => SetValue(value, ref _settingsManager.settings.performanceTools.showMemory) },
            { "performance_tools.save_screenshot", value => SetValue(value, ref _settingsManager.settings.performanceTools.saveScreenshot) },
          
            // debug
            { "debug.show_beatmap_level_version", value => SetValue(value, ref _settingsManager.settings.debug.showBeatmapLevelVersion) },
            { "debug.disable_vr_tracking_in_autoplay", value => SetValue(value, ref _settingsManager.settings.debug.disableVRTrackingInAutoplayPS4) },
            { "debug.disable_vr_tracking_in_autoplay_ps4", value => SetValue(value, ref _settingsManager.settings.debug.disableVRTrackingInAutoplayPS4) },

            // @formatter:on
        };
        
        // Autocomplete offers only the getter keys, so a key that exists only in the setter table,
        // such as the alias above, is never suggested.
        _setting.autocompleteValues = PropertyGetters.Keys.ToArray();
        
        base.Initialize();
    }

    /// <summary>
    /// The key to read or write. When it is absent, the command skips the read and write step and
    /// goes straight to the apply check.
    /// </summary>
    private OptionalArgument<string> _setting = new OptionalArgument<string>(
        "setting",
        "Name of the setting to read or change"
    );

    /// <summary>
    /// Text to parse into the chosen setting. Giving it switches the command from reading to
    /// writing.
    /// </summary>
    private OptionalArgument<string> _value = new OptionalArgument<string>(
        "value",
        "Value of the setting to change"
    );

    /// <summary>
    /// When true, the command applies and saves the settings after any read or write. It does not
    /// depend on a setting being named.
    /// </summary>
    private OptionalArgument<bool> _apply = new OptionalArgument<bool>(
        "apply",
        "Apply and save the settings when set true"
    );

    /// <summary>
    /// Returns false only when a write was attempted and failed. A read of an unknown key adds a
    /// message but still returns true.
    /// </summary>
    protected override async Task<bool> ExecuteAsync(List<ConsoleMessage> messages)
    {
        // Starts as true, so a call with no setting argument, for example only apply, counts as a
        // success.
        bool success = true;
        if (_setting.hasValue)
        {
            if (_value.hasValue)
            {
                // Example: setting "quality.bloom" with value "true" finds the setter, parses the
                // text as bool and stores it. An unknown key or text that can't be parsed returns
                // false, and log explains which of the two happened.
                success = SetPropertyValue(_setting.value, _value.value, out var log);

                if (success)
                    messages.Add($"Setting {_setting.value} has value {_value.value} set!".ToConsoleMessage());
                else
                    messages.Add(
                        $"Failed to parse settings \"{_setting.value}\" with value \"{_value.value}\".\nError: {log}".ToConsoleMessage(LogType.Error)
                    );
            }
            else if (GetPropertyString(_setting.value, out var value))
                messages.Add($"Value of \"{_setting.value}\" is \"{value}\"".ToConsoleMessage());
            else
                messages.Add($"Setting with name \"{_setting.value}\" not found!".ToConsoleMessage());
        }

        // Runs whether or not the write succeeded. A failed parse leaves its field unchanged, so
        // any earlier unsaved edits are still applied and saved.
        if (_apply.value)
        {
            // The three apply calls pass the settings by ref. The graphics call is given the Menu
            // scene type, whatever scene is active.
            _settingsApplicator.ApplyGameSettings(ref _settingsManager.settings);
            _settingsApplicator.ApplyGraphicSettings(ref _settingsManager.settings, SceneType.Menu);
            _settingsApplicator.ApplyWindowSettings(ref _settingsManager.settings.window);

            // Saving comes after applying, and the confirmation message is added only once the
            // save completes. An exception from the save ends the command before that message is
            // added.
            await SaveSettingsAsync();

            messages.Add("Applied and saved the current changed settings, you might need to reset the game to fully see the changes! Use `game.restart` to do so.".ToConsoleMessage());
        }
        
        // The result reflects only the write step. The outcome of apply does not affect it.
        return success;
    }

    private async Task SaveSettingsAsync()
    {
        // Waits for the single SettingsIO save of the current settings. A failure from that task
        // is rethrown to ExecuteAsync.
        await Task.WhenAll(
            SettingsIO.SaveAsync(fileStorage, _settingsManager.settings)
        );
    }

    /// <summary>
    /// Returns true and the formatted text when the key is in the getter table. Otherwise it
    /// returns false and gives propertyValue as null. Keys are matched exactly as the dictionary's
    /// default string comparer matches them, which is case-sensitive.
    /// </summary>
    private bool GetPropertyString(string propertyName, out string propertyValue)
    {
        // The getter runs at call time, so the returned text reflects the settings as they are
        // now, including unsaved writes.
        if (PropertyGetters.TryGetValue(propertyName, out var getter))
        {
            propertyValue = getter();
            return true;
        }
        
        propertyValue = null;
        return false;
    }

    /// <summary>
    /// Tells apart an unknown key from text that can't be parsed, giving a different log message
    /// for each. On success log is an empty string.
    /// </summary>
    private bool SetPropertyValue(string propertyName, string propertyValue, out string log)
    {
        if (PropertySetters.TryGetValue(propertyName, out var setter))
        {
            // The setter returns false without writing when conversion fails. The setting keeps
            // its previous value in that case.
            if (setter(propertyValue))
            {
                log = string.Empty;
                return true;
            }

            // Example: key "audio.volume" with text "abc" reaches this line, because the key
            // exists but "abc" does not convert to the setting's type.
            log = $"\"{propertyValue}\" can't be saved into \"{propertyName}\"";
            return false;
        }

        // Reached for any key that is not in the setter table, including keys that exist only for
        // reading.
        log = $"Could not find \"{propertyName}\"";
        return false;
    }

    /// <summary>
    /// Formats a setting with the invariant culture, the culture its setter parses with.
    /// </summary>
    private static string ToString<T>(T value)
    {
        // T has no constraint, so the value is boxed and formatted through the object overload. A
        // null value, such as an unset string, comes back as an empty string rather than null.
        // Example: a float of 0.5 is always written as "0.5", whatever the machine's culture.
        return Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Converts text to the field's type with the type's TypeDescriptor converter, reading it in
    /// the invariant culture, and writes it through the ref. It returns false on any exception.
    /// </summary>
    private static bool SetValue<T>(string text, ref T value)
    {
        try
        {
            // The converter is chosen from the static type T, the declared type of the field.
            // Strings pass through as text, bools take "true" or "false", and numbers and enums
            // use their own converters.
            var converter = TypeDescriptor.GetConverter(typeof(T));
            // The field is assigned only after the conversion returns. If the conversion throws,
            // control jumps to the catch and the field is never touched. Example: "yes" for a bool
            // field fails and leaves the old value in place.
            value = (T)converter.ConvertFromInvariantString(text);
            return true;
        }
        catch (Exception)
        {
            // Every exception is mapped to false, whether it is a format error, an overflow or a
            // failed cast. Callers see only that parsing failed, not why.
            return false;
        }
    }
}
