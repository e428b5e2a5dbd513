using System;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using XRest.UI_Widget;
using XRest.UI_Widget.Bindable;
using XRest.UI_Widget.Bindable.WidgetSettings;
using XRest.ViewModel;

namespace XRest.UI_Forms
{
    /// <summary>
    /// User Users management
    /// </summary>
    public class ConfigUsersView : XDBindableWindow<ConfigUsersViewModel>
    {

        #region Construtores
        public ConfigUsersView(ConfigUsersViewModel viewModel) {
			DataContext = viewModel;
			MyBuild();
			// When the view model reports the settings changed, the window closes itself.
			DataContext.ConfigUsersChanged += new EventHandler(DestroyWindow);
        }
        #endregion


        #region Metodos Construtores
        private void MyBuild() {
			// Inicializa Configurações da Janela
			var win = new WindowProperties
			{
			    Width = 500,
				Height = 390
			};
			BuildWindow(win);
			
			// Adapta os Conteudos dinamicamente
			SetOrientation(new BoxSettings(ContentOrientation.Vertical));
			
			// Inicializa o Conteudo Interno
			InitializeMain();
			
			// Inicializa os Botões Finais
			InitializeButtonBox();

			DataContext.RaiseAll();
			ShowAll();
		} // Fim metodo

		/// <summary>
		/// Inicializa elementos do conteudo interno
		/// </summary>
		private void InitializeMain() {
			// Construção do widget de users
            var definicoesWidgetTabela = new GridViewSettings("UserCollection", "UserSelected", "UserColumns")
            {
                Width = 48,
                Height = 70
            };
            AppendWidget(definicoesWidgetTabela, null, true);
		}
		
		private void InitializeButtonBox() {
			// Save is the only extra button and its command is bound to SaveCommand.
			SetWindowButtons(true, "", new[] { new ButtonSettings(ButtonType.Save, "SaveCommand", 31)});
		}

		private void DestroyWindow(object sender, EventArgs e) {
			ExitWindow(null);
		}
		#endregion
	}
}
