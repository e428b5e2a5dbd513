using System;
using System.Collections.Generic;

namespace RalnoRa.Framework
{
    /// <summary>
    /// An action for MultiBackgroundActions: what to run, with what, under which id, and the ids of
    /// the actions that must have run first.
    /// </summary>
    public abstract class MyAction
    {
        public string Id { get; set; }

        public List<string> DependsOn { get; set; }

        public abstract void Invoke();
    }

    public class MyAction<T> : MyAction
    {
        public Action<T> Action { get; set; }

        public T Parameter { get; set; }

        public override void Invoke()
        {
            Action(Parameter);
        }
    }
}
