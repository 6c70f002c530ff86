// Stand-in for the hub program's plug-in interface (the hub is a host program and is not rebuilt).
// Written from what the plugin calls; the hub stand-in (stubs/HubStandIn) handles the events.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace Intel.CFC.Plugin
{
    public abstract class CFCPlugin
    {
        public event Action<string, Exception> MessageLogged;
        public event Action UIUpdated;
        public event Action HubTextUpdated;
        public event Action<string, byte[], int> HubToastShown;

        public abstract void Load();
        public abstract void UnLoad();
        public abstract void UserConnected(UserEventArgs e);
        public abstract void UserDisconnected(UserEventArgs e);
        public abstract void UserPresentationStart(UserEventArgs e);
        public abstract void UserPresentationEnd(UserEventArgs e);
        public abstract string GetHubText();
        public abstract PluginInfo GetPluginInfo();
        public abstract PluginUI GetUI(UserEventArgs e);
        public abstract void UIElementEvent(UIEventArgs e);

        public void LogMessage(string message, Exception e) { MessageLogged?.Invoke(message, e); }
        public void FireUIUpdated() { UIUpdated?.Invoke(); }
        public void FireHubTextUpdated() { HubTextUpdated?.Invoke(); }
        public void ShowHubToast(string text, byte[] image, int seconds) { HubToastShown?.Invoke(text, image, seconds); }

        /// <summary>
        /// Reads "/ASSEMBLY;component/PATH" from the embedded resource PATH of that loaded assembly.
        /// </summary>
        public static byte[] ResourceToBytes(Uri uri)
        {
            string[] parts = uri.OriginalString.TrimStart('/').Split(new[] { ";component/" }, 2, StringSplitOptions.None);
            var assembly = AppDomain.CurrentDomain.GetAssemblies().First(a => a.GetName().Name == parts[0]);
            using (Stream stream = assembly.GetManifestResourceStream(parts[1]))
            using (var bytes = new MemoryStream())
            {
                stream.CopyTo(bytes);
                return bytes.ToArray();
            }
        }
    }

    public class PluginInfo
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public string Copyright { get; set; }
        public string Company { get; set; }
    }

    public class PluginUI
    {
        public PluginInfo pluginInfo { get; set; }
        public List<PluginUIElementGroup> Groups { get; set; }
    }

    public class PluginUIElementGroup
    {
        public string GroupName { get; set; }
        public string Description { get; set; }
        public byte[] ImageBytes { get; set; }
        public int IndicatorCount { get; set; }
        public List<PluginUIElement> UIElements { get; set; }
    }

    public enum UIElementType { Button }

    public class PluginUIElement
    {
        public Guid Id { get; }
        public string Text { get; }
        public byte[] ImageBytes { get; }

        public PluginUIElement(Guid id, UIElementType type, string text, string description, byte[] image)
        {
            Id = id;
            Text = text;
            ImageBytes = image;
        }
    }

    public class UserInfo
    {
        public Guid UserId { get; set; }
        public string Name { get; set; }
        public bool isPresenting { get; set; }
    }

    public class UserEventArgs : EventArgs
    {
        public UserInfo TargetUser { get; set; }
        public List<UserInfo> CurrentUsers { get; set; }
    }

    public class UIEventArgs : EventArgs
    {
        public Guid ElementId { get; set; }
        public UserInfo TargetUser { get; set; }
    }
}
