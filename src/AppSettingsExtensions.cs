/*
 * Copies the realtime AppSettings into a new ChatAppSettings so the chat client connects with the
 * same app id, version, region, protocol and name server.
 */
using Photon.Chat;
using Photon.Realtime;


public static class AppSettingsExtensions
{
    public static ChatAppSettings GetChatSettings(this AppSettings appSettings)
    {
        // FixedRegion and Server become null when best region or the default name server is
        // chosen. Port is cast to ushort unchecked, so values above 65535 wrap.
        var newSettings = new ChatAppSettings
        {
            AppIdChat = appSettings.AppIdChat,
            AppVersion = appSettings.AppVersion,
            FixedRegion = appSettings.IsBestRegion ? null : appSettings.FixedRegion,
            NetworkLogging = appSettings.NetworkLogging,
            Protocol = appSettings.Protocol,
            EnableProtocolFallback = appSettings.EnableProtocolFallback,
            Server = appSettings.IsDefaultNameServer ? null: appSettings.Server,
            Port = (ushort) appSettings.Port
        };
        return newSettings;
    }
}
