using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using RalnoRa.GC.Core.ViewModel;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// Classe adaptador entre EntityTypesProvider e a vista de tipos de entidade,
    /// apresenta as funcionalidades de EntityTypesProvider, tratando da criação,
    /// atualização e eliminação de dados e notificando os subscritores.
    /// Herda funcionalidades de PresenterBase.
    /// </summary>
    /// <seealso cref="RalnoRa.Framework.PresenterBase{T}" />
    public class EntityTypesPresenter : PresenterBase<EntityTypes>, IProvider
    {
        #region variables

        /// <summary>
        /// Instancia da lista de EntityTypes
        /// </summary>
        private List<EntityTypes> _entityTypeList;

        /// <summary>
        /// Fornecedor de dados dos tipos de entidade
        /// </summary>
        private EntityTypesProvider _provider = new EntityTypesProvider();

        /// <summary>
        /// A new GUID per instance, so each presenter has its own provider key.
        /// </summary>
        private string _providerKey = Guid.NewGuid().ToString();

        private List<ISubscriber> _subscribers = new List<ISubscriber>();

        /// <summary>
        /// This provider announces changes to EntityTypes only.
        /// </summary>
        private List<Type> _providingTypes = new List<Type>() { typeof(EntityTypes) };

        #endregion variables

        #region constructor

        /// <summary>
        /// Inicializa uma nova instancia da classe <see cref="EntityTypesPresenter"/>.
        /// </summary>
        public EntityTypesPresenter() : this(true)
        {            
        }

        /// <summary>
        /// Inicializa uma nova instancia da classe <see cref="EntityTypesPresenter"/>.
        /// </summary>
        /// <param name="load">Se os dados devem ser carregados na criacao da instancia
        /// </param>        
        public EntityTypesPresenter(bool load)
        {
            // Every instance registers, whether or not it loads data. The finalizer undoes this.
            SubscriberManager.Attach(this);

            // With load false, _entityTypeList stays null until GetEntityList or GetAll runs.
            // GetEntityTypeIndex, LastEntityTypeIndex and GetEntityTypeList need that call first.
            if (load)
            {
                _entityTypeList = _provider.GetAll();
            }
        }



        /// <summary>
        /// Destrutor
        /// </summary>        
        ~EntityTypesPresenter()
        {
            SubscriberManager.Detach(this);
        }

        #endregion constructor

        #region Methods

        /// <summary>
        ///Busca os dados de acordo com os parametros
        /// </summary>
        /// <param name="LoadFullData">Se os dados devem ser carregados completamente</param>
        /// <returns>Retorna a lista de tipos de entidade</returns>
        public override List<EntityTypes> GetEntityList(bool LoadFullData = false)
        {
            // Every call re-reads from the provider and replaces the list used by the index
            // lookups.
            _entityTypeList = _provider.GetAll();

            return _entityTypeList;
        }                
       
        /// <summary>
        /// Grava o tipo de entidade.
        /// </summary>
        /// <param name="value">Tipo de entidade</param>        
        /// <param name="isNew">Se o registo é novo</param>
        /// <returns>verdadeiro se salvar os dados com sucesso</returns>               
        public override bool Save(EntityTypes value, bool isNew)
        {
            try
            {
                // Subscribers hear of the change only after the provider reports success. isNew
                // picks Insert or Update.
                if (_provider.Save(value, isNew))
                {
                    if (isNew)
                    {
                        Notify(typeof(EntityTypes), value, NotifyingAction.Create);
                    }
                    else
                    {
                        Notify(typeof(EntityTypes), value, NotifyingAction.Update);
                    }
                    return true;
                }
                return false;
            }
            catch 
            {                                
                return false;
            }
        }

        /// <summary>
        /// Exclui o tipo de entidade
        /// </summary>
        /// <param name="value">Tipo de entidade</param>        
        /// <returns>verdadeiro caso exclua com sucesso</returns>        
        public override bool Delete(EntityTypes value)
        {
            // Permission is checked first. Without EntityTypesViewModel.delete, the stop message
            // shows and nothing is asked or deleted.
            if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(EntityTypesViewModel).Name + ".delete"))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(32302), Language.Translate(32417));
                return false;
            }

            MessageResult response = MessageResult.None;

            // The question is shown only when the user's preference asks for it. Otherwise
            // response stays None.
            if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                response = MessageDispatcher.Show(Language.Translate(32431),
                                                  Language.Translate(32432),
                                                  MessageButton.YesNo,
                                                  MessageImage.Question);
            }

            // This proceeds on Yes or when no question was asked. Answering No returns false with
            // no message.
            if (response == MessageResult.Yes || !SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                try
                {
                    if (_provider.Delete(value.Id))
                    {
                        // Subscribers are notified, then DataOperationsManager.OnDelete runs, then
                        // the success message shows. All of this happens only after the provider
                        // confirms the delete.
                        Notify(typeof(EntityTypes), value, NotifyingAction.Delete);

                        DataOperationsManager.OnDelete(value);

                        MessageDispatcher.ViewMessage(Language.Translate(32377),
                            Language.Translate(32420) + " \"" + value.Description + "\" " + Language.Translate(32433));

                        return true;
                    }

                    MessageDispatcher.ViewMessage(ViewMessageImage.Stop, 
                        Language.Translate(32377), Language.Translate(32434));

                    return false;
                }
                catch (Exception)  
                {
                    return false;
                }
            }

            return false;
        }
        
        /// <summary>        
        /// Busca de todos os tipos de entidade
        /// </summary>
        /// <param name="LoadFullData">Se os dados devem ser carregados completamente</param>
        /// <returns>Lista de tipos de entidade</returns>
        public override IList GetAll(bool LoadFullData = false)
        {
            return GetEntityList(LoadFullData);
        }
       

        /// <param name="value">valor</param>
        /// <returns>verdadeiro se salvar com sucesso</returns>
        public override bool Save(object value, bool isNew)
        {
            // Any other type throws InvalidCastException.
            return Save((EntityTypes)value, isNew);
        }
        
        public override bool Delete(object value)
        {
            return Delete((EntityTypes)value);
        }

        /// <summary>
        /// Busca o tipo entidade pelo ID.
        /// </summary>
        /// <param name="id">ID do tipo entidade a ser buscado.</param>
        /// <returns>Retorna o tipo de entidade buscado.</returns>
        public EntityTypes GetEntityType(int id)
        {
            return _provider.Get(id);
        }

        /// <summary>
        /// Retorna o Id Livre para nova entidade
        /// </summary>
        /// <returns>retorna o Id Livre para nova entidade</returns>
        public int GetNextFreeEntityTypeId()
        {
            return _provider.GetNextFreeEntityTypeId();
        }

        /// <summary>
        /// Busca o indice da listagem de tipos de entidade.
        /// </summary>
        /// <param name="entityTypes">Objeto do qual sera buscado o indice.</param>
        /// <returns>Inteito indicando o indice do objeto.</returns>
        public int GetEntityTypeIndex(EntityTypes entityTypes)
        {
            // Matching is by Id, so a separately fetched copy is found. The result is -1 when the
            // Id is absent.
            return _entityTypeList.FindIndex(x => x.Id == entityTypes.Id);
        }

        /// <summary>
        /// Busca o indice do ultimo tipo de entidade.
        /// </summary>
        public int LastEntityTypeIndex
        {
            // This is -1 when the list is empty.
            get { return _entityTypeList.Count - 1; }
        }

        /// <summary>
        /// Determina se um tipo de entidade pode ser eliminado.
        /// </summary>
        /// <param name="value">Tipo de entidade a ser analisado.</param>
        /// <returns>Verdadeiro caso o tipo de entidade possa ser eliminado, falso caso contrário.</returns>
        public override bool CanDelete(object value)
        {            
            if (!SystemSettings.CurrentUser.CheckActionPermission(typeof(EntityTypesViewModel).Name + ".delete"))
            {
                return false;
            }

            EntityTypes entityType = value as EntityTypes;
            
            // Ids 0 and 1 can never be deleted. A value that is not an EntityTypes, including
            // null, passes this check and gets true once permission holds.
            if (entityType != null &&
                (entityType.Id == 0 || entityType.Id == 1))
            {
                return false;
            }
            
           return true;            
        }

        /// <summary>
        /// Busca o tipo de entidade na posição designada da lista geral.
        /// </summary>
        /// <param name="p">Posição do tipo de entidade na lista geral.</param>
        /// <returns>O tipo de entidade na posição requisitada da lista geral.</returns>
        public EntityTypes GetEntityTypeList(int p)
        {
            // p must be non-negative. Any p at or past the end returns null.
            if (p < _entityTypeList.Count)
            {
                return _entityTypeList[p];
            }

            return null;
        }
     
        #endregion Methods

        #region Implenetac IProvider

        /// <summary>
        /// Gets the provider key.
        /// </summary>
        /// <value>
        /// The provider key.
        /// </value>
        public string ProviderKey
        {
            get { return _providerKey; }
        }

        /// <summary>
        /// Gets or sets the _subscribers.
        /// </summary>
        /// <value>
        /// The _subscribers.
        /// </value>
        public IList<ISubscriber> Subscribers
        {
            get { return _subscribers; }
            // The value must be a List<ISubscriber>. Any other IList throws InvalidCastException.
            set { _subscribers = (List<ISubscriber>)value; }
        }

        /// <summary>
        /// Gets the providing types.
        /// </summary>
        /// <value>
        /// The providing types.
        /// </value>
        public IEnumerable<Type> ProvidingTypes
        {
            get { return _providingTypes; }
        }

        /// <summary>
        /// Irá notificar um save de entity
        /// </summary>
        /// <param name="notifyingType">type</param>
        /// <param name="entity">value</param>
        /// <param name="action">tipo de ação da notificação</param>
        public void Notify(Type notifyingType, object entity, NotifyingAction action)
        {
            foreach (ISubscriber subscriber in _subscribers)
            {
                // A subscriber receives only the types it lists in SubscribingTypes.
                if (subscriber.SubscribingTypes.Contains(notifyingType))
                {
                    subscriber.Update(notifyingType, entity, action);
                }
            }
        }

        /// <summary>
        /// Add a subscriber to current presenter
        /// </summary>
        /// <param name="subscriber">ISubscriber type</param>
        public void Attach(ISubscriber subscriber)
        {
            // Attaching is idempotent by SubscriberKey, so a subscriber gets each notification
            // once.
            if (!_subscribers.Exists(x => x.SubscriberKey == subscriber.SubscriberKey))
            {
                _subscribers.Add(subscriber);
            }
        }

        /// <summary>
        /// Remove as subscriber to current presenter
        /// </summary>
        /// <param name="subscriber">ISubscriber type</param>
        public void Detach(ISubscriber subscriber)
        {
            // Unlike Attach, removal matches the instance through List.Remove equality, not
            // SubscriberKey.
            _subscribers.Remove(subscriber);
        }

        #endregion Implenetac IProvider
    }
}
