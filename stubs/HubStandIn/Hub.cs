// Stand-in for the hub program (a host program, not rebuilt): the people connected to it and what it
// hands the plugin when they connect, look at their screen, press a button, present or leave.
using System;
using System.Collections.Generic;
using System.Linq;
using Intel.CFC.Plugin;

namespace HubStandIn
{
    public class Hub
    {
        public readonly CFCPlugin Plugin;
        readonly Dictionary<string, UserInfo> _users = new Dictionary<string, UserInfo>();

        public Hub(CFCPlugin plugin)
        {
            Plugin = plugin;
        }

        public void Connect(string name)
        {
            _users[name] = new UserInfo { UserId = Guid.NewGuid(), Name = name };
            Plugin.UserConnected(Event(name));
        }

        public PluginUIElementGroup Screen(string name)
        {
            return Plugin.GetUI(Event(name)).Groups[0];
        }

        /// <summary>
        /// Presses cell 0 to 15 of the person's screen, counted by rows.
        /// </summary>
        public void Press(string name, int cell)
        {
            Plugin.UIElementEvent(new UIEventArgs { ElementId = Screen(name).UIElements[cell].Id, TargetUser = _users[name] });
        }

        public void Present(string name, bool on)
        {
            _users[name].isPresenting = on;
            if (on)
                Plugin.UserPresentationStart(Event(name));
            else
                Plugin.UserPresentationEnd(Event(name));
        }

        public void Disconnect(string name)
        {
            UserEventArgs e = Event(name);
            _users.Remove(name);
            e.CurrentUsers.Remove(e.TargetUser);
            Plugin.UserDisconnected(e);
        }

        UserEventArgs Event(string name)
        {
            return new UserEventArgs { TargetUser = _users[name], CurrentUsers = _users.Values.ToList() };
        }
    }
}
