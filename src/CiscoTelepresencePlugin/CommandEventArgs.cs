/*
 * Carries the name of the finished command, exposed as Data, for the CommandComplete event.
 */
using System;

namespace CiscoTelepresencePlugin
{
    public class CommandEventArgs : EventArgs
    {
        private string m_command;

        public CommandEventArgs(string command)
        {
            m_command = command;
        }

        public string Data
        {
            get { return m_command; }
        }
    }
}
