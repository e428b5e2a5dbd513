using System;
using System.Collections.Generic;
using System.ComponentModel;
using Gdk;
using Gtk;

namespace XRest
{
	/// <summary>
	/// Component NotebookXD
	/// </summary>
	[System.ComponentModel.ToolboxItem(true)]
	public class NotebookXD : BinContainer
	{
		private EventBox EvBackGround;
		private VBox MainVbox;
		private HBox TabHBox;
		private Box.BoxChild TabHBoxControler;
		private Box.BoxChild FixControler;

		private List<Tab> _tabList;
		private Gdk.Color _backgroundColor;
		private Gdk.Color _selectedButtonColor;
		private Gdk.Color _borderColor;

		/// <summary>
		/// Tipos de posicionamento das abas, pode ser no topo ou na parte de baixo da área de trabalho
		/// </summary>
		public enum TabPosition { Top, Down };

		/// <summary>
		/// Manipulador do evento SwitchPage (Própio do componente NotebookXD)
		/// </summary>
		public delegate void SwitchPageEventHandler( object o, int page );

		/// <summary>
		/// Evento lançado quando uma nova aba é selecionada.
		/// </summary>
		public event SwitchPageEventHandler SwitchPage;

		/// <summary>
		/// Lista de tabs (Aba) manipuladas pelo componente
		/// </summary>
		public List<Tab> Tabs
		{
			get
			{
				return _tabList;
			}
			set
			{
				_tabList = value;
			}
		}

		/// <summary>
		/// Posição das Tabs do Notebook, se no topo ou embaixo.
		/// </summary>
		public TabPosition TabsPosition
		{
			get
			{
				// Position is the index of the tab strip inside MainVbox. 0 puts it above the
				// content (Top), 1 below it (Down).
				return ( TabPosition )TabHBoxControler.Position;
			}
			set
			{
				TabHBoxControler.Position = Convert.ToInt32( value );
			}
		}

		/// <summary>
		/// Cor de Fundo da área de trabalho correspondente a aba selecionada.
		/// </summary>
		public Gdk.Color BackgroundColor
		{
			get
			{
				return _backgroundColor;
			}
			set
			{
				_backgroundColor = value;
				EvBackGround.ModifyBg( StateType.Normal, value );
			}
		}

		/// <summary>
		/// Altura das tabs.
		/// </summary>
		public int TabHeight
		{
			get
			{
				return _tabHeight;
			}
			set
			{
				// Zero falls back to 26. This only affects tabs added after the change, because
				// the height is copied at creation.
				_tabHeight = value == 0 ? 26 : value;
			}
		}

		/// <summary>
		/// Aba atual selecionada.
		/// </summary>
		public int CurrentTab
		{
			get
			{
				return _currentTab;
			}
			set
			{
				// Out-of-range values are ignored. Switching goes through the click handler so
				// colours, content and SwitchPage stay consistent.
				if ( value >= 0 && value < _tabList.Count )
				{
					OnTabClicked( TabHBox.Children[value], null );
				}
			}
		}

		/// <summary>
		/// Cor da aba quando ela está selecionada.
		/// </summary>
		public Gdk.Color SelectedTabColor
		{
			get
			{
				return _selectedButtonColor;
			}
			set
			{
				_selectedButtonColor = value;
			}
		}

		/// <summary>
		/// Flag que informa se eh a primeira aba a ser criada.
		/// </summary>
		private bool IsFirstTab = true;

		/// <summary>
		/// Posição onde está a aba atual (selecionada)
		/// </summary>
		private int _currentTab = -1;

		/// <summary>
		/// Altura da aba (Pode ser modificado para mudar a aparencia do componente)
		/// </summary>
		private int _tabHeight = 30;

		/// <summary>
		/// Construtor padrão do componente NotebookXD
		/// </summary>
		public NotebookXD()
		{
			//Setando Configurações default de cor de fundo e cor das abas quando elas estão marcadas e desmarcadas.
			_selectedButtonColor = SkinUtilsUI.LoadedSkin.SkinButton.LabelBackgroundColorMouseOut;
			// The background and the unselected tab border both use the skin's mouse-out border
			// colour.
			_backgroundColor = SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOut;
			_borderColor = SkinUtilsUI.LoadedSkin.SkinButton.BorderColorMouseOut;

			_tabList = new List<Tab>();
			IsFirstTab = true;
			this.Name = "NotboockXD";

			//Adicionando mainVbox que é parte principal
			MainVbox = new VBox();
			MainVbox.Name = "vbox1";
			MainVbox.Spacing = 0;
			MainVbox.BorderWidth = 0;
			this.Add( MainVbox );

			//Adicionando a HBox das Abas / Tabs
			TabHBox = new HBox( false, 0 );
			TabHBox.BorderWidth = 0;
			MainVbox.Add( TabHBox );
			// The BoxChild handle is kept so TabsPosition can later move the strip above or below
			// the content.
			TabHBoxControler = ( Box.BoxChild )MainVbox[TabHBox];
			TabHBoxControler.Position = 0;
			TabHBoxControler.Fill = false;
			TabHBoxControler.Expand = false;

			//Adicionando a HBox de background
			EvBackGround = new EventBox();
			EvBackGround.Name = "eventbox1";
			MainVbox.Add( EvBackGround );
			EvBackGround.BorderWidth = 0;
			EvBackGround.ModifyBg( StateType.Normal, _backgroundColor );

			//Adicionando HBox Fixa atrás dos elementos (para deixar elementos a esquerda)
			Fixed fix = new Fixed();
			// This Fixed expands to take the spare width, keeping the tabs packed at the left. It
			// must stay after the last tab, which AddNewTab keeps by moving it.
			TabHBox.Add( fix );
			FixControler = ( Box.BoxChild )TabHBox[fix];
			FixControler.Position = 0;
			FixControler.Fill = true;
			FixControler.Expand = true;

			//Exibindo todos os componentes
			this.ShowAll();
		}

		/// <summary>
		/// Evento acionado quando o usuario clica em alguma aba (Botão da aba)
		/// </summary>
		/// <param name="o"></param>
		/// <param name="args"></param>
		protected void OnTabClicked( object o, ButtonPressEventArgs args )
		{
			//Desliga a cor da aba selecionada
			( TabHBox.Children[_currentTab] as EventBox ).VisibleWindow = false;
			( ( TabHBox.Children[_currentTab] as EventBox ).Children[0] as EventBox ).VisibleWindow = false;
			( ( ( TabHBox.Children[_currentTab] as EventBox ).Children[0] as EventBox ).Children[0] as Tab ).LabelColor = SkinUtilsUI.LoadedSkin.SkinFontColor2;

			//Gerando a nova aba como atual
			_currentTab = Convert.ToInt32( ( o as EventBox ).Name );
			( o as EventBox ).VisibleWindow = true;
			( ( o as EventBox ).Children[0] as EventBox ).VisibleWindow = true;
			( ( ( o as EventBox ).Children[0] as EventBox ).Children[0] as Tab ).LabelColor = SkinUtilsUI.LoadedSkin.SkinFontColor;

			//Removendo o conteudo caso ele exista
			if ( EvBackGround.Children.Length > 0 ) EvBackGround.Remove( EvBackGround.Children[0] );

			//Adiciona o conteudo se existir
			if ( _tabList[_currentTab].TabContent != null )
				EvBackGround.Add( _tabList[_currentTab].TabContent );

			//Exibe todos os componentes
			this.ShowAll();

			//Chama o evento SwitchPage passando a página atual
			if ( SwitchPage != null )
				SwitchPage( this, _currentTab );
		}

		/// <summary>
		/// Adiciona uma nova aba ao componente
		/// </summary>
		/// <param name="newTab"></param>
		public void AddNewTab( Tab newTab )
		{
			//Adiciona a nova aba a lista de tabs
			_tabList.Add( newTab );

			//Cria e configura o EventBox que terá a aba quando ela NÃO estiver selecionada
			EventBox eventBoxForTab = new EventBox();
			// The index is stored as the name so the click handler can recover which tab was
			// pressed.
			eventBoxForTab.Name = ( _tabList.Count - 1 ).ToString();
			eventBoxForTab.VisibleWindow = false;
			eventBoxForTab.ButtonPressEvent += new ButtonPressEventHandler( OnTabClicked );
			eventBoxForTab.ModifyBg( StateType.Normal, _borderColor );

			//Cria e configura o EventBox que terá a aba quando ELA ESPIVER SELECIONADA
			EventBox eventForTabSelectedEvenBox = new EventBox();
			eventForTabSelectedEvenBox.Add( newTab );
			eventForTabSelectedEvenBox.BorderWidth = 0;
			eventForTabSelectedEvenBox.HeightRequest = _tabHeight;
			eventForTabSelectedEvenBox.VisibleWindow = false;
			eventForTabSelectedEvenBox.ModifyBg( StateType.Normal, _selectedButtonColor );

			eventBoxForTab.Add( eventForTabSelectedEvenBox );

			//Adiciona a nova aba ao HBox de tabs
			TabHBox.PackStart( eventBoxForTab, false, false, 6 );
			FixControler.Position = _tabList.Count;

			//Caso tenha sido adicionado uma aba logo após a criação do objeto.
			if ( IsFirstTab )
			{
				newTab.LabelColor = SkinUtilsUI.LoadedSkin.SkinFontColor;

				//Adiciona o conteudo da tab caso exista algum conteudo
				if ( newTab.TabContent != null )
					EvBackGround.Add( newTab.TabContent );

				eventForTabSelectedEvenBox.VisibleWindow = true;
				eventBoxForTab.VisibleWindow = true;
				IsFirstTab = false;
				_currentTab = 0;
			}
			this.ShowAll();
		}

		/// <summary>
		/// Cria uma nova abe ao componente, com os dados fornecidos.
		/// </summary>
		/// <param name="title">Titulo</param>
		/// <param name="pixBuf">Imagem da aba</param>
		/// <param name="content">Conteudo da aba</param>
		public void AddNewTab( string title, Gdk.Pixbuf pixBuf, Widget content )
		{
			//Cria a nova aba
			Tab newTab = new Tab( title, pixBuf, content );

			//Adiciona a nova aba a lista de tabs
			_tabList.Add( newTab );

			//Cria e configura o EventBox que terá a aba quando ela NÃO estiver selecionada
			EventBox eventBoxForTab = new EventBox();
			eventBoxForTab.Name = ( _tabList.Count - 1 ).ToString();
			eventBoxForTab.VisibleWindow = false;
			eventBoxForTab.ButtonPressEvent += new ButtonPressEventHandler( OnTabClicked );
			eventBoxForTab.ModifyBg( StateType.Normal, _borderColor );

			//Cria e configura o EventBox que terá a aba quando ELA ESPIVER SELECIONADA
			EventBox eventForTabSelectedEvenBox = new EventBox();
			eventForTabSelectedEvenBox.Add( newTab );
			eventForTabSelectedEvenBox.BorderWidth = 0;
			eventForTabSelectedEvenBox.HeightRequest = _tabHeight;
			eventForTabSelectedEvenBox.VisibleWindow = false;
			eventForTabSelectedEvenBox.ModifyBg( StateType.Normal, _selectedButtonColor );

			eventBoxForTab.Add( eventForTabSelectedEvenBox );

			//Adiciona a nova aba ao HBox de tabs
			TabHBox.PackStart( eventBoxForTab, false, false, 6 );
			FixControler.Position = _tabList.Count;

			//Caso tenha sido adicionado uma aba logo após a criação do objeto.
			if ( IsFirstTab )
			{
				newTab.LabelColor = SkinUtilsUI.LoadedSkin.SkinFontColor;
				// This overload adds content directly, when it exists.
				if ( content != null )
					EvBackGround.Add( content );
				eventForTabSelectedEvenBox.VisibleWindow = true;
				eventBoxForTab.VisibleWindow = true;
				IsFirstTab = false;
				_currentTab = 0;
			}
			this.ShowAll();
		}

		/// <summary>
		/// Remove todo o conteudo de uma aba passada como inteiro com a posição da página.
		/// </summary>
		/// <param name="tabIndex">Posição da aba.</param>
		public void RemoveTabContent( int tabIndex )
		{
			// Removes the widget from the view only when that tab is showing. Otherwise only the
			// stored reference is cleared.
			if ( _currentTab == tabIndex && EvBackGround.Children.Length > 0 )
				EvBackGround.Remove( EvBackGround.Children[0] );

			_tabList[tabIndex].TabContent = null;

			this.ShowAll();
		}
	}

	/// <summary>
	/// Classe Tab (Componente da aba do Notebook)
	/// </summary>
	public class Tab : HBox
	{
		/// <summary>
		/// Left and Right map to box positions 0 and 1 through ImagePosition.
		/// </summary>
		public enum Position { Left, Right };

		private Label _tabTitle;
		private Gtk.Image _tabImage;
		private Widget _tabContent;

		private Box.BoxChild _imageControler;
		private Box.BoxChild _titleControler;

		/// <summary>
		/// Título da aba. (Texto)
		/// </summary>
		public string TabTitle
		{
			get
			{
				return _tabTitle.LabelProp;
			}
			set
			{
				_tabTitle.LabelProp = value;
			}
		}

		/// <summary>
		/// Imagem da aba (Ícone).
		/// </summary>
		public Pixbuf TabImage
		{
			get
			{
				return _tabImage.Pixbuf;
			}
			set
			{
				_tabImage.Pixbuf = value;
			}
		}

		/// <summary>
		/// Conteudo da Aba (Component Gtk que é carregado na página principal do notebook quando a aba está selecionada.
		/// </summary>
		public Widget TabContent
		{
			get
			{
				return _tabContent;
			}
			set
			{
				_tabContent = value;
			}
		}

		/// <summary>
		/// Posição da imagem (Icone da aba) [Lado Esquerdo ou Direito da aba]
		/// </summary>
		public Position ImagePosition
		{
			get
			{
				return ( Position )_imageControler.Position;
			}
			set
			{
				_imageControler.Position = Convert.ToInt32( value );
			}
		}

		/// <summary>
		/// Cor do label (Texto) da aba.
		/// </summary>
		public Gdk.Color LabelColor
		{
			set
			{
				if ( _tabTitle != null )
					_tabTitle.ModifyFg( StateType.Normal, value );
			}
		}

		/// <summary>
		/// Instancia do label tabTitle (Texto) da aba.
		/// </summary>
		public Label TabLabel
		{
			get
			{
				return _tabTitle;
			}
			set
			{
				_tabTitle = value;
			}
		}

		/// <summary>
		/// Contrutor da classe TAB.
		/// </summary>
		/// <param name="title">Titulo da aba</param>
		/// <param name="image">icone da aba</param>
		/// <param name="content">Conteudo da aba.</param>
		public Tab( string title, Pixbuf image, Widget content )
			: base( false, 2 )
		{
			this.BorderWidth = 2;
			this.Name = "Tab";
			// An empty or whitespace title creates no label. TabTitle then fails, because
			// _tabTitle stays null.
			if ( !title.Trim().Equals( "" ) )
			{
				_tabTitle = new Label();
				_tabTitle.LabelProp = title;
				SkinUtilsUI.Font.SetLabelFont( _tabTitle );
				_tabTitle.ModifyFg( StateType.Normal, SkinUtilsUI.LoadedSkin.SkinFontColor2 );

				this.Add( _tabTitle );
				_titleControler = ( Box.BoxChild )this[_tabTitle];
				_titleControler.Fill = true;
				_titleControler.Expand = true;
				// The title takes slot 1 when an icon will take slot 0. Without an image it moves
				// back to 0.
				_titleControler.Position = 1;

			}
			if ( image != null )
			{
				_tabImage = new Gtk.Image();
				_tabImage.Pixbuf = image;

				this.Add( _tabImage );
				_imageControler = ( Box.BoxChild )this[_tabImage];
				_imageControler.Fill = true;
				_imageControler.Position = 0;
			}
			else if ( _titleControler != null )
			{
				_titleControler.Position = 0;
			}

			_tabContent = content;
		}
	}
}
