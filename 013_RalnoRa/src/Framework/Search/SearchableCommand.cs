using System;

namespace RalnoRa.Framework.Search
{
    /// <summary>
    /// A ribbon command as the main search finds it: its command id and parameter (run through
    /// CommandBroker), caption, icon and the path of menu captions above it.
    /// </summary>
    public class SearchableCommand
    {
        public SearchableCommand(string id, string commandName, Uri icon, CommandParameter parameter, string treePath)
        {
            Id = id;
            CommandName = commandName;
            Icon = icon;
            Parameter = parameter;
            TreePath = treePath;
        }

        public string Id { get; }

        public string CommandName { get; }

        public Uri Icon { get; }

        public CommandParameter Parameter { get; }

        public string TreePath { get; }

        public override string ToString()
        {
            return CommandName;
        }
    }
}
