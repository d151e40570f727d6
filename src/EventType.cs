/*
 * Enum values only; listeners subscribe per value, for example LightsourcesManager requests a
 * shadow rebuild on LightChange and GameStart.
 */
namespace ShadowPlay
{
    // The events sent through EventManager.
    public enum EventType
    {
        GameAwake,
        AfterGameAwake,
        GameStart,
        GameReset,
        GameEnd,
        GamePause,
        GameResume,
        PhysicsPause,
        PhysicsResume,
        LightChange,
        PlatformChange,
        LanguageChange,
    }
}
