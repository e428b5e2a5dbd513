/*
 * Keeps two static registries of DelegateCommands: a global one keyed by command Id, and one per
 * view keyed by view Id and then command Id. Registering adds a command or replaces the one with
 * the same Id, so the last registration of an Id wins. Unregistering does nothing when no entry
 * matches. Lookups give null or false for unknown Ids instead of throwing, and Execute runs only
 * global commands whose CanExecute returns true.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Framework;
using RalnoRa.Entities;

namespace RalnoRa.Framework
{
    public static class CommandBroker
    {
        private static Dictionary<string, DelegateCommand<CommandParameter>> _commands = new Dictionary<string, DelegateCommand<CommandParameter>>();
        private static Dictionary<string, Dictionary<string, DelegateCommand<CommandParameter>>> _viewCommands = new Dictionary<string, Dictionary<string, DelegateCommand<CommandParameter>>>();

        /// <summary>
        /// An unknown Id throws KeyNotFoundException, which is caught, so the result is null. A
        /// null Id is caught the same way.
        /// </summary>
        public static DelegateCommand<CommandParameter> Command(string CommandID)
        {
            DelegateCommand<CommandParameter> command;
            try
            {
                command = _commands[CommandID];
            }
            catch (Exception)
            {
                command = null;
            }

            return command;
        }

        /// <summary>
        /// Null when either the view or the command is unknown, because the failing indexer throws
        /// and that is caught.
        /// </summary>
        public static DelegateCommand<CommandParameter> Command(string CommandID, string ViewId)
        {
            DelegateCommand<CommandParameter> command;
            try
            {
                command = _viewCommands[ViewId][CommandID];
            }
            catch (Exception)
            {
                command = null;
            }

            return command;
        }

        /// <summary>
        /// Returns the first command, in the dictionary's enumeration order, whose ActionKeys
        /// equals actionKeys exactly (ordinal and case-sensitive). Returns null for an unknown view
        /// or when nothing matches.
        /// </summary>
        public static DelegateCommand<CommandParameter> FindCommand(string ViewId, string actionKeys)
        {

            if (_viewCommands.ContainsKey(ViewId))
            {
                foreach (DelegateCommand<CommandParameter> command in _viewCommands[ViewId].Values)
                {
                    if (command.ActionKeys == actionKeys)
                    {
                        return command;
                    }
                }
            }

            return null;
        }

        public static bool FindFunction(string ViewId, string FunctionName, out DelegateCommand<CommandParameter> command, out string parameter)
        {
            if (_viewCommands.ContainsKey(ViewId))
            {
                string commandName = FunctionName;
                string paramText = null;

                // Splits at the first hyphen. For example, "Print-2" looks up "Print" with
                // parameter "2", and "Print-a-b" gives parameter "a-b". Without a hyphen, the
                // parameter stays null.
                int paramIndex = FunctionName.IndexOf("-");
                if (paramIndex >= 0)
                {
                    commandName = FunctionName.Substring(0, paramIndex);
                    paramText = FunctionName.Substring(paramIndex + 1);
                }

                foreach (DelegateCommand<CommandParameter> cmd in _viewCommands[ViewId].Values)
                {
                    // Commands with a blank FuncionName never match, and names are compared
                    // ignoring case.
                    if (!string.IsNullOrWhiteSpace(cmd.FuncionName) && cmd.FuncionName.Equals(commandName, StringComparison.InvariantCultureIgnoreCase))
                    {
                        command = cmd;
                        parameter = paramText;
                        return true;
                    }
                }
            }
            command = null;
            parameter = null;
            return false;
        }

        public static void Execute(string CommandID)
        {
            Execute(CommandID, null);
        }

        /// <summary>
        /// An unknown Id, or a CanExecute that returns false, skips the command silently. View
        /// commands cannot be run through this method.
        /// </summary>
        public static void Execute(string CommandID, CommandParameter Parameter)
        {
            if (_commands.ContainsKey(CommandID))
            {
                DelegateCommand<CommandParameter> command = _commands[CommandID];
                if (command.CanExecute(Parameter))
                {
                    command.Execute(Parameter);
                }
            }
        }

        public static void Register(DelegateCommand<CommandParameter> command)
        {
            // Add throws on a duplicate Id, and the catch then replaces the existing entry, so
            // re-registering overwrites.
            try
            {
                _commands.Add(command.Id, command);
            }
            catch
            {
                if (_commands.ContainsKey(command.Id))
                {
                    _commands[command.Id] = command;
                }
            }
        }

        public static void RegisterViewCommand(string ViewID, DelegateCommand<CommandParameter> command)
        {
            // The view's dictionary is created on its first registration and is kept until
            // UnregisterViewCommands.
            if (!_viewCommands.ContainsKey(ViewID))
            {
                _viewCommands.Add(ViewID, new Dictionary<string, DelegateCommand<CommandParameter>>());
            }

            try
            {
                if (!_viewCommands[ViewID].ContainsKey(command.Id))
                {
                    _viewCommands[ViewID].Add(command.Id, command);
                }
                else
                {
                    _viewCommands[ViewID][command.Id] = command;
                }
            }
            catch (Exception)
            {
            }
        }

        public static void UnregisterViewCommands(string ViewID)
        {
            try
            {
                if (_viewCommands.ContainsKey(ViewID))
                {
                    // Removes the view's whole dictionary, so FindCommand and FindFunction then
                    // give no match for it.
                    _viewCommands.Remove(ViewID);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void UnregisterViewCommand(string ViewID, string commandID)
        {
            try
            {
                // Only the one command goes; an emptied view dictionary remains.
                if (_viewCommands.ContainsKey(ViewID) && _viewCommands[ViewID].ContainsKey(commandID))
                {
                    _viewCommands[ViewID].Remove(commandID);
                }
            }
            catch (Exception)
            {
            }
        }

        public static void UnregisterCommand(string commandID)
        {
            try
            {
                if (_commands.ContainsKey(commandID))
                {
                    _commands.Remove(commandID);
                }
            }
            catch (Exception)
            {
            }
        }
    }
}
