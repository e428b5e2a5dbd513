/*
 * Builds ribbon buttons and registers a command for each one with CommandBroker under the button's
 * key. The short overloads pass null for the optional view model type, extra data or command and
 * forward to the full versions. The CommandParameter attached to a button carries the action, the
 * key as command id, the view model type in Parameter1 and any extra data, so the registered
 * command receives them when the button is used. Every command is registered with CanExecute,
 * which returns true, so none is ever disabled.
 */
using System;
using System.Collections.Generic;
using RalnoRa.Framework;
using RalnoRa.Resources;

namespace RalnoRa.GC.Auto.Utils
{
    /// <summary>
    /// RibbonManager
    /// </summary>
    public static class RibbonManager
    {
        /// <summary>
        /// Create a MenuButton
        /// </summary>
        /// <param name="key"></param>
        /// <param name="caption"></param>
        /// <param name="action"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public static MenuButton CreateMenuButton(string key, string caption, string action, string smallIcon, string icon, Action<CommandParameter> command)
        {
            // Forwards with null viewModelType and null extra data, so Parameter1 and ExtraData
            // stay null for this button.
            return CreateMenuButton(key, caption, action, smallIcon, icon, null, command, null);
        }

        /// <summary>
        /// Create a MenuButton
        /// </summary>
        /// <param name="key"></param>
        /// <param name="caption"></param>
        /// <param name="action"></param>
        /// <param name="command"></param>
        /// <param name="viewModelType"></param>
        /// <returns></returns>
        public static MenuButton CreateMenuButton(string key, string caption, string action, string smallIcon, string icon, Type viewModelType, Action<CommandParameter> command)
        {
            return CreateMenuButton(key, caption, action, smallIcon, icon, viewModelType, command, null);
        }

        /// <summary>
        /// Create a MenuButton
        /// </summary>
        /// <param name="key"></param>
        /// <param name="caption"></param>
        /// <param name="action"></param>
        /// <param name="command"></param>
        /// <param name="viewModelType"></param>
        /// <param name="viewModelParam"></param>
        /// <returns></returns>
        public static MenuButton CreateMenuButton(string key,
            string caption,
            string action,
            string smallIcon,
            string icon,
            Type viewModelType,
            Action<CommandParameter> command,
            object viewModelParam)
        {
            // The key is used as the command id, the command name and the button key, which is
            // what links the button to the registered delegate. Parameter1 carries the view model
            // type, and for example ShowReportView reads the report type from it.
            CommandParameter comPar = new CommandParameter(action);
            comPar.CommandId = key;
            comPar.Parameter1 = viewModelType;
            comPar.ExtraData = viewModelParam;
            CommandBroker.Register(new DelegateCommand<CommandParameter>(key, command, CanExecute));

            MenuButton btn = new MenuButton(key, caption, key, comPar);
            // Icons are optional. A null or empty path leaves that icon unset instead of calling
            // ResourceManager.
            if (!string.IsNullOrEmpty(smallIcon))
                btn.SmallIcon = ResourceManager.GetImage(smallIcon);
            if (!string.IsNullOrEmpty(icon))
                btn.Icon = ResourceManager.GetImage(icon);

            return btn;
        }

        /// <summary>
        /// Create a SplitMenuButton
        /// </summary>
        /// <param name="key"></param>
        /// <param name="caption"></param>
        /// <param name="action"></param>
        /// <param name="buttons"></param>
        /// <returns></returns>
        public static SplitMenuButton CreateSplitMenuButton(string key, string caption, string action, string smallIcon, string icon, List<MenuButton> buttons)
        {
            return CreateSplitMenuButton(key, caption, action, smallIcon, icon, buttons, null);
        }

        /// <summary>
        /// Create a SplitMenuButton
        /// </summary>
        /// <param name="key"></param>
        /// <param name="caption"></param>
        /// <param name="action"></param>
        /// <param name="buttons"></param>
        /// <param name="command"></param>
        /// <returns></returns>
        public static SplitMenuButton CreateSplitMenuButton(string key,
            string caption,
            string action,
            string smallIcon,
            string icon,
            List<MenuButton> buttons,
            Action<CommandParameter> command)
        {
            // Unlike CreateMenuButton, this parameter carries only the action and the key, with no
            // view model type or extra data.
            CommandParameter comPar = new CommandParameter(action);
            comPar.CommandId = key;

            SplitMenuButton btn = new SplitMenuButton(key, caption, key, comPar);
            btn.CommandID = key;
            // HaveMainButton ends up true whether or not a command is given.
            btn.HaveMainButton = true;
            if (!string.IsNullOrEmpty(smallIcon))
                btn.SmallIcon = ResourceManager.GetImage(smallIcon);
            if (!string.IsNullOrEmpty(icon))
                btn.Icon = ResourceManager.GetImage(icon);
            btn.CommandParameter = comPar;

            // Without a command, a no-op delegate is still registered under the key. The key
            // therefore always resolves to a command, and clicking the main part does nothing.
            if (command != null)
            {
                btn.HaveMainButton = true;
                CommandBroker.Register(new DelegateCommand<CommandParameter>(key, command, CanExecute));
            }
            else
                CommandBroker.Register(new DelegateCommand<CommandParameter>(key, (obj) => { }, CanExecute));

            // Child buttons are added in list order. The list must not be null, or the foreach
            // throws.
            foreach (MenuButton b in buttons)
                btn.Items.Add(b);

            return btn;
        }

        /// <summary>
        /// Always true, so every command created here stays enabled.
        /// </summary>
        private static bool CanExecute(CommandParameter param)
        {
            return true;
        }
    }
}
