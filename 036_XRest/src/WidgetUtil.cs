using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.ExceptionServices;
using System.Threading;
using Gtk;
using RalnoRa.Utils;
using XRest.UI_Forms;
using Action = System.Action;

namespace XRest
{
    /// <summary>
    /// Ainda existem muitos problemas com esses tipos de Dialog
    /// por exemplo, se quando a tela do XDWaitingDialog ele já não consegue mais de nenhum lugar
    /// pegar a janela ativa. Tem que ver o que aparece para sobrescrever para a janela de waiting dialog
    /// </summary>
    public static partial class WidgetUtil
    {
        /// <summary>
        /// This holds the windows opened on top of each other, with the active one on top. The
        /// windows excluded in SetActiveWindow are never stored here and are found by the priority
        /// checks instead.
        /// </summary>
        private static readonly ConcurrentStack<Window> WindowStack = new ConcurrentStack<Window>();
        private static Thread _uiThread;

        public static void SetUIThread(Thread thread)
        {
            _uiThread = thread;
        }

        /// <summary>
        /// On .NET Framework 4.x this attribute is what lets the AccessViolationException below
        /// reach the catch instead of ending the process.
        /// </summary>
        [HandleProcessCorruptedStateExceptions]
        public static Window GetActiveWindow()
        {
            try
            {
                // The priority dialogs are checked only on the UI thread, because they read widget
                // state such as Visible. Other threads go straight to the stack.
                if (_uiThread == Thread.CurrentThread)
                {
                    //dialogs abertos como waitDialog ou TableDisplay tem prioridade sobre janela principal.
                    //se esses forms estiverem abertos, é necessário verificar sempre se ele continua valido e é
                    //a janela que recebeu a mensagem por props necessaria, pq na hora de fechar se não foi chamado
                    //o NotifyActiveWindow(ParentWindow) no metodo on_Close da dialog ele pode pegar a janela errada
                    //por exemplo, o editor de layout chama o Dialog do FamiXDG que chama o dialog do TablesDG
                    //se ao fechar o FamiXDG não for setado corretamente, ao fechar o TablesDG ele pegava como
                    //janela principal o TablesDG que fecha junto com o layout editor, mesmo que
                    //na realidade a janela correta era a do FamiXDG.
                    //Issue: #158230: Ir para desktop com editor WYS aberto
                    // The tables dialog, the FamiXDG dialog and the RVC front window, in that order
                    // (the main window's part of this class knows them).
                    Window priorityWindow = null;
                    FindPriorityWindow(ref priorityWindow);
                    if (priorityWindow != null)
                    {
                        return priorityWindow;
                    }

                    if (XDWaitingDialogHandler.Dialog != null && XDWaitingDialogHandler.Dialog.Visible)
                    {
                        return XDWaitingDialogHandler.Dialog;
                    }

                    //XDWaitingDialog não empilha mais, ele sempre sobreescreve a janela de tras, porque eu não consegui identificar uma forma nova
                    //de quando fechar ele andar para a janela de tras, o método de pegar a janela pai de um Widget não funciona mais quando todas
                    //as janelas são destruidas!!!
                }


                // With an empty stack this falls back to the main window. It gives null when
                // ItemsSelectionWT has no instance.
                if (WindowStack == null || WindowStack.Count == 0)
                {
                    return GetMainWindow();
                }

                // Closed or hidden windows are dropped from the top first, so the peek below
                // returns a visible window or falls back to the main window.
                PopInvisible();

                return WindowStack.TryPeek(out Window activeWindow) ? activeWindow : GetMainWindow();
            }
            catch (AccessViolationException)
            {
                return GetMainWindow();
            }
        }

        /// <summary>The application's main window (the sale screen's), null while there is none.</summary>
        public static Window MainWindow
        {
            get { return GetMainWindow(); }
        }

        // The application's main window: the sale screen's (ItemsSelectionWT) main window, null while
        // there is none.
        private static Window GetMainWindow()
        {
            Window mainWindow = null;
            FindMainWindow(ref mainWindow);
            return mainWindow;
        }

        // The application's own windows are known to the main window's part of this class
        // (MainWindow.PrintQueueAndDallasKey.cs): the dialogs that take priority over the window stack, the main window,
        // the windows that are never stacked, and the order list that takes the keys typed on the
        // sale screen's buttons.
        static partial void FindPriorityWindow(ref Window window);
        static partial void FindMainWindow(ref Window window);
        static partial void IsUnstackedWindow(Window window, ref bool unstacked);
        static partial void FocusOrderList();

        /// <summary>Gives the focus to the sale screen's order list, so the keys typed reach it.</summary>
        public static void FocusSaleOrderList()
        {
            FocusOrderList();
        }

        private static void PopInvisible()
        {
            if (WindowStack.Count <= 0)
            {
                return;
            }

            // Popping happens only on the UI thread, since it reads Visible. From other threads,
            // hidden windows stay on the stack.
            if (_uiThread != Thread.CurrentThread)
            {
                return;
            }

            if (WindowStack.TryPeek(out Window wind))
            {
                if (wind != null && wind.Visible)
                {
                    return;
                }

                // This recurses until the top is visible or the stack is empty.
                WindowStack.TryPop(out Window outWind);
                PopInvisible();
            }
        }

        public static void SetActiveWindow(Window activeWindow)
        {
            //Problema: com o TabletDisplay e o cartao MaxxiPago ele empilhava
            //TablesDGDialog na Stack e dava problema na hora de fechar e no codigo que pedem para ser aquela Window(NotifyActiveWindow), para 
            //resolver o problema o tablesDG será ignorado na Stack por ora
            bool unstacked = false;
            IsUnstackedWindow(activeWindow, ref unstacked); // the RVC main window
            if (activeWindow.Name == "TablesDGDialog" 
                || activeWindow.Name== "ExchangeTable.FamiXDG"
                || unstacked
                || (XDWaitingDialogHandler.Dialog != null && activeWindow == XDWaitingDialogHandler.Dialog))
                return;

            if (WindowStack != null)
            {
                // A window is not pushed twice in a row, so repeated activation of the same window
                // adds one entry.
                if (WindowStack.Count == 0 || (WindowStack.TryPeek(out Window window) && window != activeWindow))
                {
                    WindowStack.Push(activeWindow);
                }
            }
        }

        public static void PopWindowStack(Window destroyedWindow)
        {
            if (WindowStack == null || WindowStack.Count == 0)
            {
                return;
            }

            // Only the top entry is removed. A destroyed window lower down stays until it reaches
            // the top and PopInvisible finds it not visible.
            if (WindowStack.TryPeek(out Window window) && window == destroyedWindow)
            {
                WindowStack.TryPop(out _);
            }
        }

        public static void EnsureActiveWindowIsNotWaitingDialog()
        {
            // This runs the Gtk main loop on the caller until the waiting dialog is gone and no
            // events are pending. It blocks the caller for that time.
            while (XDWaitingDialogHandler.Dialog != null || Application.EventsPending())
            {
                Application.RunIteration();
            }
        }

        public static bool InvokeRequired(this Widget widget)
        {
            if (_uiThread != null)
            {
                return (Thread.CurrentThread != _uiThread);
            }
            // While the UI thread is unknown, the first queued callback records the thread it runs
            // on, and until then every call is treated as needing an invoke.
            Application.Invoke((_, __) => _uiThread = Thread.CurrentThread);
            return true;
        }

        public static void Invoke(this Widget widget, System.Action action)
        {
            if (InvokeRequired(widget))
            {
                // The action is queued to the main loop and runs later. The caller does not wait
                // for it.
                Application.Invoke((_, __) => action());
                return;
            }

            action();
        }

        public static void SetBackgroundColor(this Widget widget, Gdk.Color color)
        {
            // All four states are set so hover, press and selection do not show a different
            // colour.
            widget.ModifyBg(StateType.Normal, color);
            widget.ModifyBg(StateType.Active, color);
            widget.ModifyBg(StateType.Prelight, color);
            widget.ModifyBg(StateType.Selected, color);
        }

        public static void SetForegroundColor(this Widget widget, Gdk.Color color)
        {
            widget.ModifyFg(StateType.Normal, color);
            widget.ModifyFg(StateType.Active, color);
            widget.ModifyFg(StateType.Prelight, color);
            widget.ModifyFg(StateType.Selected, color);
        }

        public static bool ReplaceChildWidget(Container parent, string childName, Widget newWidget)
        {
            if (parent == null || string.IsNullOrEmpty(childName) || newWidget == null)
            {
                return false;
            }

            Widget[] children = parent.Children;
            for (int count = 0; count < children.Length; count++)
            {
                Widget childWidget = children[count];
                if (childWidget.Name == childName)
                {
                    // A Box is emptied and re-packed in the old order with each child's old
                    // packing, so the new widget takes the old one's slot. Add would put it at the
                    // end. This uses count as an index into the packing list, which relies on
                    // parent.Children and parentBox.Children having the same order.
                    if (parent is Box parentBox)
                    {
                        List<(Widget widget, bool expand, bool fill, uint padding, PackType packType)> oldWidgetParams = new List<(Widget widget, bool expand, bool fill, uint padding, PackType packType)>();

                        //Retrieve previous packs
                        foreach (Widget widget in parentBox.Children)
                        {
                            parentBox.QueryChildPacking(widget, out bool expand, out bool fill, out uint padding,
                                out PackType packType);

                            oldWidgetParams.Add((widget, expand, fill, padding, packType));
                        }

                        //Remove all
                        foreach (Widget widget in oldWidgetParams.ConvertAll(w=>w.widget))
                        {
                            parentBox.Remove(widget);
                        }

                        //Set new child
                        oldWidgetParams[count] = (newWidget, oldWidgetParams[count].expand,
                            oldWidgetParams[count].fill, oldWidgetParams[count].padding,
                            oldWidgetParams[count].packType);

                        //Add again
                        foreach ((Widget widget, bool expand, bool fill, uint padding, PackType packType) param in oldWidgetParams)
                        {
                            if (param.packType == PackType.Start)
                            {
                                parentBox.PackStart(param.widget, param.expand, param.fill, param.padding);
                            }
                            else
                            {
                                parentBox.PackEnd(param.widget, param.expand, param.fill, param.padding);
                            }
                        }
                    }
                    else
                    {
                        parent.Remove(childWidget);
                        parent.Add(newWidget);
                    }
                    newWidget.ShowAll();
                    return true;
                }

                // The search is depth-first, and only the first match is replaced.
                if (childWidget is Container container && ReplaceChildWidget(container, childName, newWidget))
                {
                    return true;
                }
            }

            return false;
        }

        public static Gtk.Widget GetElementByName(Gtk.Widget widget, string name)
        {
            GetElement(widget, name, out Gtk.Widget founded);
            return founded;

        }

        private static void GetElement(Gtk.Widget widget, string name, out Gtk.Widget founded)
        {
            founded = null;
            if (!IsFilterContainer(widget)) return;
            Gtk.Widget[] children = ((Gtk.Container)widget)?.Children;
            if (children == null) return;

            foreach (Gtk.Widget item in children)
            {
                // Names are compared ignoring case. The first match in depth-first order is
                // returned.
                if (item.Name != null && String.Equals(item.Name, name, StringComparison.InvariantCultureIgnoreCase))
                {
                    founded = item;
                }
                else
                {
                    GetElement(item, name, out founded);
                }

                // A match found in a nested container also stops this loop.
                if (founded != null) return;
            }
        }

        private static bool IsFilterContainer(Gtk.Widget widget)
        {
            return widget is Gtk.Container;
        }



        public static List<Gtk.Widget> GetElementsByType(Widget widget, params Type[] types)
        {
            List<Gtk.Widget> founded = new List<Gtk.Widget>();
            GetElement(widget, founded, types);
            return founded;
        }

        /// <summary>
        /// Verifica via uma busca recursiva a partir de um widget como parametro se existem elementos de uma lista de tipos
        /// Type[] types == Widget[] params para verificação
        /// </summary>
        /// <param name="widget"></param>
        /// <param name="types"></param>
        /// <returns></returns>
        public static bool WidgetHasChildrenOfType(Widget widget, params Type[] types)
        {
            List<Gtk.Widget> founded = new List<Gtk.Widget>();
            GetElement(widget, founded, types);
            return founded.Count > 0;
        }

        private static void GetElement(Widget widget, List<Gtk.Widget> widgetList, params Type[] types)
        {
            Container container = widget as Container;
            if (container == null)
            {
                return;
            }

            if (widgetList == null)
            {
                widgetList = new List<Widget>();
            }

            foreach (Widget item in container.Children)
            {
                foreach (Type filterType in types)
                {
                    // A widget matches when its type is one of the given types or derives from
                    // one. A widget matching several types is added once per match.
                    if (item.GetType() == filterType || item.GetType().IsSubclassOf(filterType))
                    {
                        widgetList.Add(item);
                    }
                }

                // The search also descends into matched containers.
                GetElement(item, widgetList, types);
            }
        }

        public static Gtk.Widget GetNextFocusObject(Widget widget)
        {
            //Pega todos os widgets que poderiam receber o Focus
            List<Gtk.Widget> eligibleWidgets = new List<Widget>();
            GetNextFocus(widget, eligibleWidgets);

            //Seleciona o widget em Focus da lista buscada
            int indexFocused = eligibleWidgets.FindIndex(x => x.HasFocus);
            int indexNextFocus = indexFocused + 1;

            // The widget after the focused one is returned. When the focused widget is last, it is
            // returned itself. When nothing has focus, the first candidate is returned, or null if
            // the list is empty.
            if (eligibleWidgets.Count > indexNextFocus)
            {
                return eligibleWidgets[indexNextFocus];
            }
            else if(indexFocused < 0)
            {
                return null;
            }
            else
            {
                return eligibleWidgets[indexFocused];
            }
        }

        public static void GetNextFocus(Widget widget, List<Widget> widgetList)
        {
            Container container = widget as Container;
            if(container == null)
            {
                return;
            }

            foreach (Widget item in container.Children)
            {
                if (item.CanFocus && item.Sensitive)
                {
                    // Only the first focusable, sensitive Editable of a container is taken, and
                    // its later siblings are skipped. Parent containers continue with their own
                    // next children.
                    if (item is Editable)
                    {
                        widgetList.Add(item);
                        return;
                    }
                }

                GetNextFocus(item, widgetList);
            }
        }

        public static void SetElementBindingKeys(Widget widget, Dictionary<string, BindingKey> keys)
        {
            Container container = widget as Container;
            if (container == null)
            {
                return;
            }

            foreach (Widget item in container.Children)
            {
                if (keys.ContainsKey(item.Name))
                {
                    if (item is ButtonContainer)
                    {
                        (item as ButtonContainer).BindingKey = keys[item.Name];
                    }
                }

                SetElementBindingKeys(item, keys);
            }
        }

        /// <summary>The window the widget is in (its top level), or null while it is in none.</summary>
        public static Window GetParentWindow(this Widget widget)
        {
            return widget?.Toplevel as Window;
        }

        /// <summary>
        /// Shows the window with its content on the skin's background, framed by a border of the skin's border
        /// colour this many pixels wide.
        /// </summary>
        public static void ShowWithBackground(this Window window, int border = 5)
        {
            Widget content = window.Child;
            if (content != null)
                window.Remove(content);
            var frame = new EventBox { BorderWidth = (uint)border };
            frame.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BorderColor);
            var inner = new EventBox();
            inner.ModifyBg(StateType.Normal, SkinUtilsUI.LoadedSkin.SkinBox.BackgroundColor);
            frame.Add(inner);
            if (content != null)
                inner.Add(content);
            window.Add(frame);
            window.ShowAll();
        }

        #region Debug
        public static string GetStackLog()
        {
            int counter = 0;
            // A ConcurrentStack enumerates from the top, so entry 0 is the active window.
            List<string> listStr = WindowStack.Select(x => (counter++)+" - "+x.Name).ToList();

            return String.Join("\n", listStr);
        }
        #endregion
    }
}
