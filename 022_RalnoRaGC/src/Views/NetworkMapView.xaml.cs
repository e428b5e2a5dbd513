using DevExpress.Xpf.Ribbon;
using RalnoRa.Framework;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Utils;
using RalnoRa.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using RalnoRa.Entities;

namespace RalnoRa.GC.Views
{
    /// <summary>
    /// Interaction logic for NetworkMapView.xaml
    /// </summary>
    public partial class NetworkMapView : UserControl, IView<NetworkMapViewModel>
    {
        #region Fields
        /// <summary>
        /// Guarda os ViewModel da MainWindow.
        /// </summary>
        private NetworkMapViewModel _viewModel;

        /// <summary>
        /// Tratamento das Templates. (Colocadas num ficheiro XMAL Separado)
        /// </summary>
        private ResourceDictionary DicTerminalTemplates = new ResourceDictionary();

        /// <summary>
        /// Valores usado para o calculo do Posicionamento Inicial dos Terminais.
        /// </summary>
        private double widthResize = 2.95;
        /// <summary>
        /// The centre point is the main window content size divided by these factors, e.g. 1180 x
        /// 660 gives a centre of 400 x 200.
        /// </summary>
        private double heightResize = 3.3;
        #endregion

        #region Constructors

        /// <summary>
        /// Construtor do Componente.
        /// </summary>
        /// <param name="ViewModel"></param>
        public NetworkMapView(NetworkMapViewModel ViewModel)
        {
            DicTerminalTemplates.Source = new Uri("/RalnoRa.GC;component/DataTemplates/TerminalTemplates.xaml", UriKind.RelativeOrAbsolute);
            InitializeComponent();

            this._viewModel = ViewModel;
            this.DataContext = this._viewModel;

            //Subscribte Events
            _viewModel.RequestAvailableServers += new EventHandler<EventArgs>(RequestAvailableServers);
            this.Loaded += new RoutedEventHandler(View_Loaded);
        }

        /// <summary>
        /// The finalizer only runs once nothing references the view, but the view model's event
        /// keeps a reference to it while subscribed, so this unsubscription does not release the
        /// view.
        /// </summary>
        ~NetworkMapView()
        {
            if (_viewModel == null)
            {
                return;
            }
            _viewModel.RequestAvailableServers -= new EventHandler<EventArgs>(RequestAvailableServers);
        }

        /// <summary>
        /// Evento que corre uma vez que a view esteja carregada.
        /// </summary>
        /// <param name="sender">Objeto que originou o evento.</param>
        /// <param name="e">Parâmetros adicionais.</param>
        private void View_Loaded(object sender, RoutedEventArgs e)
        {
            // Unsubscribing makes OnViewLoaded run only on the first load, even if the control is
            // loaded again after being reparented in the docking layout.
            this.Loaded -= new RoutedEventHandler(View_Loaded);
            ViewModel.OnViewLoaded();
        }

        #endregion

        #region Properties
        /// <summary>
        /// Obtém o ViewModel associado à view.
        /// </summary>
        /// <value>Uma instância de NetworkMapViewModel que contém os dados.</value>
        public NetworkMapViewModel ViewModel
        {
            get { return _viewModel; }
        }
        #endregion Properties

        #region IView Members
        /// <summary>
        /// Ocorre quando a IView termina o seu ciclo de vida (é fechada).
        /// </summary>
        /// <value>Argumentos de resposta do evento.</value>
        public event EventHandler<ViewClosedEventArgs> ViewClosed;

        /// <summary>
        /// Ribbon.
        /// </summary>
        public object Ribbon
        {
            get { return this.MainRibbon; }
        }


        /// <summary>
        /// ViewId do NetworkMapView.
        /// </summary>
        public string ViewId
        {
            get { return _viewModel.ViewId; }
        }

        /// <summary>
        /// ViewModel base da view.
        /// </summary>
        ViewModelBase IView.ViewModel
        {
            get { return _viewModel; }
        }

        /// <summary>
        /// Tipo de janela da view.
        /// </summary>
        public WindowTypes Type
        {
            get { return WindowTypes.Report; }
        }

        /// <summary>
        /// Interface para mostrar a view.
        /// </summary>
        public void Show()
        {
        }

        /// <summary>
        /// Interface para mostrar a view.
        /// </summary>
        /// <param name="Entity"></param>
        public void Show(object Entity)
        {
        }

        /// <summary>
        /// Interface para fechar a view.
        /// </summary>
        public void Close()
        {
            try
            {
                // The document panel is reached through the parent ContentPresenter; any failure
                // while closing it is swallowed so the view model and listeners are still notified
                // below.
                if (this.Parent as System.Windows.Controls.ContentPresenter != null)
                {
                    DevExpress.Xpf.Docking.DocumentPanel documentPanel = (this.Parent as ContentPresenter).Parent as DevExpress.Xpf.Docking.DocumentPanel;
                    if (documentPanel != null) documentPanel.Closed = true;
                }
            }
            catch (Exception)
            {
            }

            _viewModel.OnViewClosed();
            OnViewClosed();
        }

        /// <summary>
        /// Método para chamar o evento de interface.
        /// </summary>
        private void OnViewClosed()
        {
            if (ViewClosed != null)
            {
                ViewClosedEventArgs e = new ViewClosedEventArgs(_viewModel.ViewId);
                ViewClosed(this, e);
            }
        }

        #endregion

        #region Methods/Functions
        /// <summary>
        /// Evento Load, Cria/Atualiza a representação gráfica dos Terminais existentes.
        /// </summary>
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Sizes come from the main window, not from this control, so the map centre tracks the
            // application window.
            double width = ((Panel)Application.Current.MainWindow.Content).ActualWidth / widthResize;
            double height = ((Panel)Application.Current.MainWindow.Content).ActualHeight / heightResize;

            if (_viewModel.MyTerminal == null)
            {
                // An empty TerminalBE stands in for the local terminal so the centre node can
                // always be drawn.
                _viewModel.MyTerminal = new TerminalBE();
            }

            bool teste;

            MyThumb centerTemp = new MyThumb((ControlTemplate)this.DicTerminalTemplates["ActiveTerminal"],
                                                this._viewModel.MyTerminal.Description,
                                                this._viewModel.MyTerminal.Id,
                                                "pack://application:,,,/RalnoRa.Resources;component/Images/32x32/screen.png",
                                                new Point(width, height),
                                                new DragDeltaEventHandler(this.onDragDelta));

            this.canvasWithTerminal.Children.Add(centerTemp);
            centerTemp.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(Terminal_MouseLeftButtonUp), true);

            // One ring point is made per terminal other than the local one; the index below
            // advances only for those terminals, in the same order.
            List<Point> listCoords = SetPositionPoint(width, height);
            int listCoordsIndex = 0;

            if (_viewModel.AllTerminals != null && listCoords != null && listCoords.Count > 0)
            {
                foreach (TerminalBE terminal in _viewModel.AllTerminals)
                {
                    teste = false;
                    // The local terminal is skipped because it is already drawn at the centre.
                    if (terminal.Id != _viewModel.MyTerminal.Id)
                    {
                        if (_viewModel.AvailableServers != null && _viewModel.AvailableServers.Count > 0)
                        {
                            foreach (ServerIdentifier ident in _viewModel.AvailableServers)
                            {
                                if (ident.TerminalId == terminal.Id)
                                {
                                    teste = true;
                                }
                            }
                        }

                        // A terminal counts as online when any available server reports its
                        // TerminalId; only the template differs between the two branches.
                        if (teste)
                        {
                            MyThumb tempActive = new MyThumb((ControlTemplate)this.DicTerminalTemplates["ActiveTerminal"],
                                                              terminal.Description,
                                                              terminal.Id,
                                                              "pack://application:,,,/RalnoRa.Resources;component/Images/32x32/screen.png",
                                                              listCoords[listCoordsIndex],
                                                              new DragDeltaEventHandler(this.onDragDelta));

                            this.canvasWithTerminal.Children.Add(tempActive);
                            tempActive.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(Terminal_MouseLeftButtonUp), true);
                            // Each outer node is linked to the centre; the links live in the
                            // connectors geometry inside the canvas Path.
                            connectors.Children.Add(centerTemp.LinkTo(tempActive));
                            listCoordsIndex++;
                        }
                        else
                        {
                            MyThumb tempInactive = new MyThumb((ControlTemplate)this.DicTerminalTemplates["InactiveTerminal"],
                                                                terminal.Description,
                                                                terminal.Id,
                                                                "pack://application:,,,/RalnoRa.Resources;component/Images/32x32/screen.png",
                                                                listCoords[listCoordsIndex],
                                                                new DragDeltaEventHandler(this.onDragDelta));

                            this.canvasWithTerminal.Children.Add(tempInactive);
                            tempInactive.AddHandler(UIElement.MouseLeftButtonUpEvent, new MouseButtonEventHandler(Terminal_MouseLeftButtonUp), true);
                            connectors.Children.Add(centerTemp.LinkTo(tempInactive));
                            listCoordsIndex++;
                        }
                    }
                }//Fim do Foreach de todos os Terminais.
            }
        }//Fim do método.

        /// <summary>
        /// Método para Posicionar os Termnais Numa forma circular a 90% do centro do form.
        /// </summary>
        /// <param name="width">Valor da posição X do centro form (width).</param>
        /// <param name="height">Valor da posição Y do centro form (height).</param>
        /// <returns>Estrutura de Point com as diversas localizações.</returns>
        private List<Point> SetPositionPoint(double width, double height)
        {
            double posCentralX = width;
            double posCentralY = height;

            List<Point> listaCordenadas = new List<Point>();

            int outerCount = 0;
            if (_viewModel.AllTerminals != null)
            {
                foreach (TerminalBE terminal in _viewModel.AllTerminals)
                {
                    if (_viewModel.MyTerminal == null || terminal.Id != _viewModel.MyTerminal.Id) outerCount++;
                }
            }

            if (outerCount > 0)
            {
                // Step is 2π/m for m terminals other than the local one, so m points are evenly
                // spaced; with 4 such terminals the angles are 0, 90, 180 and 270 degrees. Floating
                // point accumulation can yield one extra point near 2π.
                for (double i = 0; i < (2 * Math.PI); i = i + ((2 * Math.PI) / outerCount))
                {
                    // Radius is 90% of the centre coordinate, so with centre 400 x 200 the ring
                    // spans x 40–760 and y 20–380, an ellipse rather than a circle.
                    width = posCentralX * 0.9 * Math.Cos(i) + posCentralX;
                    height = posCentralY * 0.9 * Math.Sin(i) + posCentralY;
                    listaCordenadas.Add(new Point(width, height));
                }
            }

            return listaCordenadas;
        } //Fim do método.

        /// <summary>
        /// Evento Click, o que permite a interação com os Terminais.
        /// </summary>
        /// <param name="sender">Item que despoleta o evento.</param>
        /// <param name="e">Parâmetros adicionais do evento.</param>
        private void Terminal_MouseLeftButtonUp(object sender, MouseButtonEventArgs e)
        {
            var clickedTerminalItem = (MyThumb)sender;
            var idTerminalSelected = clickedTerminalItem.Id;
            // SetServerIdentifier runs off the UI thread so the click handler returns at once.
            BackgroundWorker worker = new BackgroundWorker();

            worker.DoWork += (s, args) =>
            {
                this._viewModel.SetServerIdentifier(idTerminalSelected);
            };

            worker.RunWorkerAsync();
        }//Fim do método.

        /// <summary>
        /// Método que trata do drag and drop sobre os ícones.
        /// </summary>
        /// <param name="sender">Item que despoleta o evento.</param>
        /// <param name="e">Parâmetros adicionais do evento.</param>
        private void onDragDelta(object sender, DragDeltaEventArgs e)
        {
            MyThumb thumb = e.Source as MyThumb;

            // Positions are Canvas offsets, so dragging shifts Left/Top by the delta and then
            // redraws this node's links.
            Canvas.SetLeft(thumb, Canvas.GetLeft(thumb) + e.HorizontalChange);
            Canvas.SetTop(thumb, Canvas.GetTop(thumb) + e.VerticalChange);
            thumb.UpdateLinks();
        } //Fim do método.

        /// <summary>
        /// Evento que testa se existe alteração ao numero de servidores disponíveis.
        /// </summary>
        /// <param name="sender">Objecto que despoleta o evento.</param>
        /// <param name="e">Parâmetros adicionais do evento.</param>
        private void RequestAvailableServers(object sender, EventArgs e)
        {
            // The event may come from another thread, so template changes are marshalled to the UI
            // dispatcher.
            Action action = () =>
            {
                //Verificar o Estado de todos os Thumbs do Canvas atual, que sejam instancias da classe MyThumb.               
                for (int i = 0; i < this.canvasWithTerminal.Children.Count; i++)
                {
                    // Only exact MyThumb instances are checked; the canvas also holds the
                    // connector Path.
                    if (this.canvasWithTerminal.Children[i].GetType() == typeof(MyThumb))
                    {
                        MyThumb tempMyThumb = (MyThumb)this.canvasWithTerminal.Children[i];

                        // Only the node matching AvailableServersChangedIP switches template;
                        // ServerAdd picks online or offline.
                        if (tempMyThumb.Id == _viewModel.AvailableServersChangedIP)
                        {
                            if (_viewModel.ServerAdd)
                            {
                                tempMyThumb.Template = (ControlTemplate)this.DicTerminalTemplates["ActiveTerminal"];
                            }
                            else
                            {
                                tempMyThumb.Template = (ControlTemplate)this.DicTerminalTemplates["InactiveTerminal"];
                            }
                        }
                    }
                }
            };

            this.Dispatcher.Invoke(action);
        } //Fim do método.


        /// <summary>
        /// Evento que testa se existe alteração às dimensões da janela.
        /// </summary>
        /// <param name="sender">Objecto que despoleta o evento.</param>
        /// <param name="e">Parâmetros adicionais do evento.</param>
        private void UserControl_SizeChanged(object sender, SizeChangedEventArgs e)
        {
            double width = ((Panel)Application.Current.MainWindow.Content).ActualWidth / widthResize;
            double height = ((Panel)Application.Current.MainWindow.Content).ActualHeight / heightResize;
            List<Point> listCoords = SetPositionPoint(width, height);
            int listCoordsIndex = 0;

            // Relies on the canvas holding the thumbs in the order they were added on load, so
            // each outer node gets back its ring slot; dragged positions are reset on every
            // resize.
            for (int i = 0; i < this.canvasWithTerminal.Children.Count; i++)
            {
                if (this.canvasWithTerminal.Children[i].GetType() == typeof(MyThumb))
                {
                    MyThumb tempMyThumb = (MyThumb)this.canvasWithTerminal.Children[i];

                    if (tempMyThumb.Id == this._viewModel.MyTerminal.Id)
                    {
                        tempMyThumb.SetPosition(new Point(width, height)); //Coloca o container no Centro.
                        tempMyThumb.UpdateLinks(); //Atualiza as ligações
                    }
                    else
                    {
                        tempMyThumb.SetPosition(listCoords[listCoordsIndex]); //Coloca o container onde estava.
                        tempMyThumb.UpdateLinks(); //Atualiza as ligações
                        listCoordsIndex++;
                    }
                }
            }
        } //Fim do método.
        #endregion
    }
}
