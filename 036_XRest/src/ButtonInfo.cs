using System;
using System.Windows.Input;

namespace XRest
{
    /// <summary>
    /// One button of a menu screen (ConfigUI): its label, its command, and two conditions asked when the screen
    /// is laid out: Visibility (is the button there at all) and Sensitivity (can it be pressed). A null condition
    /// counts as true.
    /// </summary>
    public class ButtonInfo
    {
        public ButtonInfo(string label, ICommand command, Func<bool> visibility, Func<bool> sensitivity)
        {
            Label = label;
            Command = command;
            Visibility = visibility;
            Sensitivity = sensitivity;
        }

        public string Label { get; }

        public ICommand Command { get; }

        public Func<bool> Visibility { get; }

        public Func<bool> Sensitivity { get; }
    }
}
