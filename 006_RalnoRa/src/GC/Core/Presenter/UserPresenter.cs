/*
 * Presents employee records to the screens and writes them through UserProvider, then updates the
 * in-memory GlobalVars.GlobalListEmployee after each successful save, password change, group
 * removal or delete. Lookups, index queries and the entity list are read from that global list
 * rather than the database, so every write here must also update the list. Save and Delete also
 * read the global scheduler-resource list, may ask questions through MessageDispatcher, and reload
 * scheduler or task data on MainWindowViewModel. DataOperationsManager is told of successful
 * creates, updates and deletes made through Save, Delete and UpdateGroupIdDelete.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using RalnoRa.Business;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Framework;
using RalnoRa.GC.Core.Utils;
using RalnoRa.GC.Core.ViewModel;
using RalnoRa.GC.Reports.Utils;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;
using System.Windows.Forms;

namespace RalnoRa.GC.Core.Presenter
{
    /// <summary>
    /// Classe responsável por combinar as informações da classe User com a classe UserProvider.
    /// </summary>
    public partial class UserPresenter : PresenterBase<UserBE>, IEntityLookup<UserBE, int>, IGeoLocalize
    {
        public event EventHandler RefreshMainRibbon;
        /// <summary>
        /// Database access for users; one instance per presenter, shared by all the persisting and
        /// querying methods below.
        /// </summary>
        private UserProvider userProvider = new UserProvider();
        /// <summary>
        /// Used only by Delete, to remove the deleted user's custom email settings.
        /// </summary>
        private EmailConfigurationProvider emailConfigProvider = new EmailConfigurationProvider();
        /// <summary>
        /// When true, GetEntityList returns only employees whose Inactive flag is false; it starts
        /// false, so inactive users are listed until HideInactiveUser is set.
        /// </summary>
        private bool _hideInactiveUser = false;

        /// <summary>
        /// Inicializa uma nova instância da classe <see cref="UserPresenter">UserPresenter</see> indicando o tipo de Perfil: Utilizador | Vendedor | Ambos.
        /// </summary>
        public UserPresenter()
        {
            // Users is the default profile; callers set ProfileType afterwards to ask for Sellers
            // or Both.
            ProfileType = UserListProfile.Users;
        }

        /// <summary>
        /// Salva as alterações feitas ao atributo através da 
        /// camada de acesso - Provider
        /// </summary>
        public override bool Save(UserBE user, bool isNew)
        {
            // Any exception from the providers, the dialog or the global-list updates is caught
            // and turned into a false return, so the caller gets no details.
            try
            {
                // New user: persist, notify DataOperationsManager, then append to the global list
                // so in-memory lookups find it without a database read; the scheduler data reloads
                // only if the user is a scheduler resource.
                if (isNew)
                {
                    //cria novo Utilizador
                    if (userProvider.Save(user, true))
                    {
                        DataOperationsManager.OnCreate(user);
                        GlobalVars.GlobalListEmployee.Add(user);

                        if (user.IsSchedulerResource)
                        {
                            MainWindowViewModel.ChangeSchedulerResourceData();
                        }

                        return true;
                    }
                    return false;
                }
                else 
                {
                    // Looked up before saving: the scheduler resource whose KeyId matches the
                    // user's SchedulerResource, or null when there is none.
                    SchedulerResourceBE schedulerResource = GlobalVars.GlobalListSchedulerResources.FirstOrDefault(x => x.KeyId == user.SchedulerResource);

                    bool canReasign = false;
                    // Short-circuit order matters: the database query and the yes/no dialog only
                    // run when the user is no longer flagged as a scheduler resource but a linked
                    // resource still exists; the dialog is shown only if that resource has
                    // appointments on it alone, and answering No sets canReasign, which is passed
                    // to the provider's save.
                    if (!user.IsSchedulerResource && schedulerResource != null && new SchedulerResourceProvider().VerifyAppointmentsWithSingleResource(schedulerResource.Id) &&
                    MessageDispatcher.Show(Language.Translate(36867), Language.Translate(32275), MessageButton.YesNo, MessageImage.Question) == MessageResult.No)
                    {
                        canReasign = true;
                    }

                    //Actualiza os dados do Utilizador indentificado pelo seu Cod
                    if (userProvider.Save(user, false, canReasign))
                    {
                        // Only a successful database update reaches this point; on false nothing
                        // in memory changes.
                        DataOperationsManager.OnUpdate(user);

                        //actualizar a lista global
                        int index = GlobalVars.GlobalListEmployee.FindIndex(x => (x.Id == user.Id));

                        //caso em que da criação o utilizador ficou admin, e agora nao é
                        if (GlobalVars.GlobalListEmployee[index].IsAdmin && !user.IsAdmin)
                        {
                            //voltar a buscar o registo a BD por se apresentar uma situação onde o utilizador ficou sem permissões
                            user = userProvider.Get(user.Id);
                        }
                        // The stored entry is replaced at the same index, so list order stays the
                        // same and GetUserByIndex and LastUserIndex keep their positions.
                        GlobalVars.GlobalListEmployee[index] = user;

                        // The scheduler data reloads either when the previously linked resource
                        // equals the saved user or when the user is now a scheduler resource; if
                        // neither holds, there is no reload.
                        if (schedulerResource != null && schedulerResource.Equals(user))
                        {
                            //Reload
                            MainWindowViewModel.ChangeSchedulerResourceData();
                        }
                        else if (user.IsSchedulerResource)
                        {
                            //Reload
                            MainWindowViewModel.ChangeSchedulerResourceData();
                        }

                        return true;
                    }
                    return false;
                }
            }
            catch (Exception)
            {
                return false;
            }
        }
        
        /// <summary>
        /// Actualizar a password do Utilizador
        /// </summary>
        public bool UpdatePassword(int userId, string password, int changePassword)
        {
            // The cached employee gets the new password and change-password value only after the
            // database update succeeds, so the global list matches what was stored.
            if (userProvider.UpdatePassword(userId, password, changePassword))
            {
                //actualizar a variavel global da password para o utilizador à distância
                int index = GlobalVars.GlobalListEmployee.FindIndex(x => x.Id == userId);
                if (GlobalVars.GlobalListEmployee[index] != null)
                {
                    GlobalVars.GlobalListEmployee[index].Password = password;
                    GlobalVars.GlobalListEmployee[index].ChangePassword = changePassword;
                }
                return true;
            }
            return false;
        }

        /// <summary>
        /// Eliminar o Utilizador.
        /// </summary>
        public override bool Delete(UserBE user)
        {
            //user nao pode eliminar a propria conta
            if (SystemSettings.CurrentUser.Id == user.Id)
            {
                // Each refusal shows a message and returns false before anything is written. The
                // checks run in this order: the current user's own account, then associated
                // documents, then the delete permission.
                MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(32305), Language.Translate(38893));
                return false;
            }

            if (userProvider.HasDocumentsAssociated(user.Id))
            {
                MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(32305), Language.Translate(32416));
                return false;
            }

            // The permission key is the literal "UserViewModel.delete" and is checked on the
            // logged-in user, not on the user being deleted.
            if (!SystemSettings.CurrentUser.CheckActionPermission("UserViewModel" + ".delete"))
            {
                //apresentar mensagem a indicar que nao tem permissoes para apagar contas
                MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(32302), Language.Translate(32410));
                return false;
            }

            // result starts as Yes, so when AskUpdateConfirmation is off the delete goes ahead
            // without a dialog; the second half of the condition below covers the same case.
            MessageResult result = MessageResult.Yes;
            if (SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation)
            {
                result = MessageDispatcher.Show(Language.Translate(32411), Language.Translate(32412), MessageButton.YesNo, MessageImage.Question);
            }
            if (result == MessageResult.Yes || !(SystemSettings.CurrentUser.Preferences.AskUpdateConfirmation))
            {
                bool canReasignResource = false;
                bool canDeleteAppointments = false;
                bool deleteUserTask = false;
                bool updateUserTask = false;
                SchedulerResourceBE schedulerResource;
                // If the user has tasks, a three-option dialog (first option preselected) decides
                // what happens: the first option marks the tasks for update, the second marks them
                // for deletion, and the third or a null result cancels the whole delete before
                // anything is removed.
                if (userProvider.HasUserTasksAssociated(user.Id))
                {
                    List<MessageOption> options = new List<MessageOption>();
                    options.Add(new MessageOption(Language.Translate(39166)));
                    options.Add(new MessageOption(Language.Translate(39167)));
                    options.Add(new MessageOption(Language.Translate(39168)));
                    MessageOption messageOption = MessageDispatcher.ShowOptionsMessage(true, Language.Translate(39169), Language.Translate(39170), string.Empty, options, options[0]);
                    if (messageOption == null || messageOption == options[2])
                    {
                        return false;
                    }
                    if (messageOption == options[0])
                    {
                        updateUserTask = true;
                    }
                    else if (messageOption == options[1])
                    {
                        deleteUserTask = true;
                    }
                }

                // A linked scheduler resource always causes a scheduler reload after a successful
                // delete. The yes/no prompt appears only when the resource has appointments on it
                // alone, and answering No sets canDeleteAppointments for the provider.
                schedulerResource = GlobalVars.GlobalListSchedulerResources.FirstOrDefault(x => x.KeyId == user.SchedulerResource);
                if (schedulerResource != null)
                {
                    canReasignResource = true;
                    if (new SchedulerResourceProvider().VerifyAppointmentsWithSingleResource(schedulerResource.Id) &&
                    MessageDispatcher.Show(Language.Translate(36867), Language.Translate(32275), MessageButton.YesNo, MessageImage.Question) == MessageResult.No)
                    {
                        canDeleteAppointments = true;
                    }
                }

                //apagar os dados do Utilizador indentificado pelo seu Cod
                if (user != null && userProvider.Delete(user, canDeleteAppointments))
                {
                    // Task cleanup runs only after the user row was deleted: tasks are deleted or
                    // updated through UserTasksProvider, and then the task data on the main window
                    // reloads.
                    if (deleteUserTask || updateUserTask)
                    {
                        UserTasksProvider provider = new UserTasksProvider();
                        if (deleteUserTask)
                        {
                            provider.DeleteFromUser(user.Id);
                        }
                        else
                        {
                            provider.UpdateFromUser(user.Id);
                        }
                        MainWindowViewModel.ChangeUserTasksData();
                    }

                    //eliminar as imagens do utilizador
                    if (!object.Equals(user.ThumbId, Guid.Empty))
                    {
                        // Both picture ids are deleted under the single condition that ThumbId is
                        // not Guid.Empty; PictureId is not checked on its own.
                        PictureResourceManager pc = new PictureResourceManager();
                        pc.Delete(user.ThumbId);
                        pc.Delete(user.PictureId);
                    }

                    // Configuration removal and the DataOperationsManager delete notice follow the
                    // picture cleanup and come before the global-list removal.
                    userProvider.DeleteAllConfiguration(user.Id);
                    DataOperationsManager.OnDelete(user);

                    //actualizar a lista global
                    int index = GlobalVars.GlobalListEmployee.FindIndex(x => (x.Id == user.Id));
                    // Removing the entry from the global list after the database delete stops
                    // in-memory lookups such as UserExists from returning the deleted user.
                    GlobalVars.GlobalListEmployee.RemoveAt(index);
                    // The confirmation text puts the user's name in quotes between two translated
                    // fragments.
                    MessageDispatcher.ViewMessage(Language.Translate(32377), Language.Translate(32413) + " \"" + user.Name + "\" " + Language.Translate(32414));

                    if (canReasignResource)
                    {
                        //Reload
                        MainWindowViewModel.ChangeSchedulerResourceData();
                    }

                    // Budget rows and then the custom email settings are removed after the success
                    // message. Delete has no try/catch, so an exception in these steps reaches the
                    // caller instead of becoming a false return.
                    DeleteUserBudgets(user.Id);

                    // apaga tb os parametrizos do email personalizados
                    emailConfigProvider.DeleteFromUser(user.Id);

                    return true;
                }
                else
                {
                    // Reached when the provider's delete returns false: a failure message is shown
                    // and none of the cleanup steps run.
                    MessageDispatcher.ViewMessage(ViewMessageImage.Stop, Language.Translate(32377), Language.Translate(32415));
                    return false;
                }
            }
            else return false;
        }

        #region both user and buissness data
        public override bool Save(object value, bool isNew)
        {
            // The cast throws InvalidCastException for anything that is not a UserBE.
            return Save((UserBE)value, isNew);
        }
        public override bool Delete(object value)
        {
            return Delete((UserBE)value);
        }
        public override bool CanDelete(object value)
        {
            // Always true; the rules that can refuse a delete (own account, documents, permission,
            // dialogs) are enforced inside Delete itself.
            return true;
        }
        #endregion

        #region user specific
        /// <summary>
        /// Verificar que as os utilizador teem documentos
        /// </summary>
        public bool HasDocumentsAssociated(int userId)
        {
            return userProvider.HasDocumentsAssociated(userId);
        }
        #endregion

        #region business data specific
        /// <summary>
        /// Preencher na combo a lista de utilizadores/comerciais
        /// </summary>
        public override IList GetAll(bool LoadFullData = false)
        {
            // Returns the same list as GetEntityList, typed as IList for the untyped base API.
            return GetEntityList(LoadFullData);
        }
        /// <summary>
        /// Obter a lista de utilizadores em memória, filtrada pelo tipo de perfil.
        /// </summary>
        public override List<UserBE> GetEntityList(bool LoadFullData = false)
        {
            // With HideInactiveUser on, all three profiles apply the same Inactive == false filter
            // and get a new list. With it off, Users gets the global list itself, so changes to
            // the result change the global list, while Sellers and Both get a shallow copy made by
            // FindAll(x => true).
            if (_hideInactiveUser)
            {
                if (ProfileType == UserListProfile.Users)
                {
                    return GlobalVars.GlobalListEmployee.FindAll(x => x.Inactive == false);
                }
                else if (ProfileType == UserListProfile.Sellers)
                {
                    return GlobalVars.GlobalListEmployee.FindAll(x => x.Inactive == false);
                }
                else if (ProfileType == UserListProfile.Both)
                {
                    return GlobalVars.GlobalListEmployee.FindAll(x => x.Inactive == false);
                }
            }
            else
            {
                if (ProfileType == UserListProfile.Users)
                {
                    return GlobalVars.GlobalListEmployee;
                }
                else if (ProfileType == UserListProfile.Sellers)
                {
                    return GlobalVars.GlobalListEmployee.FindAll(x => true);
                }
                else if (ProfileType == UserListProfile.Both)
                {
                    return GlobalVars.GlobalListEmployee.FindAll(x => true);
                }
            }

            // Only reached for a ProfileType outside the three enum values; returns the global
            // list itself.
            return GlobalVars.GlobalListEmployee;
        }
        /// <summary>
        /// Obter o User de acordo com o Id
        /// </summary>
        public override UserBE GetEntity<K>(K id)
        {
            // The generic key goes through Convert.ChangeType to int, so any key convertible to
            // int works; for example the string "7" becomes 7. The lookup is in memory and returns
            // null when no employee has that Id.
            return this.GetUserFromGlobalVars((int)Convert.ChangeType(id, typeof(int)));
        }

        /// <summary>
        /// Get a User instance based on a given Id.
        /// </summary>
        public UserBE GetUser(int userId)
        {
            // Unlike GetUserFromGlobalVars, this reads a fresh copy from the database through the
            // provider.
            return userProvider.Get(userId);
        }
        public UserBE GetUserFromGlobalVars(int userId)
        {
            return GlobalVars.GlobalListEmployee.FirstOrDefault(x => x.Id == userId);
        }
        public UserBE GetUserByIndex(int index)
        {
            // Only the upper bound is checked: with 5 employees, index 4 returns the last one and
            // index 5 returns null.
            if (index < GlobalVars.GlobalListEmployee.Count)
            {
                return GlobalVars.GlobalListEmployee[index];
            }
            else
            {
                return null;
            }

        }
        public bool UserExists(int UserId)
        {
            return GlobalVars.GlobalListEmployee.Exists(x => (x.Id == UserId));
        }
        public int GetNextFreeUserId()
        {
            int BEreturn;
            // Takes the provider's first element as text and parses it; if it is not a valid
            // integer, TryParse leaves 0 and that 0 is returned.
            int.TryParse(userProvider.GetNextFreeUserId()[0].ToString(), out BEreturn);
            return BEreturn;
        }
        /// <summary>
        /// Índice do último utilizador da lista global.
        /// </summary>
        public int LastUserIndex
        {
            get
            {
                // Returns -1 when the global list is empty.
                return GlobalVars.GlobalListEmployee.Count - 1;
            }
        }
        public int GetUserIndex(UserBE user)
        {
            // Matches by Id rather than by reference, so a separate copy of the same user is
            // found; returns -1 when absent.
            return GlobalVars.GlobalListEmployee.FindIndex(x => (x.Id == user.Id));
        }

        /// <summary>
        /// Retira o grupo aos utilizadores abrangidos por ele
        /// </summary>
        public System.Collections.Generic.List<int> UpdateGroupIdDelete(int groupId)
        {
            // The provider clears the group in the database and returns the ids of the affected
            // users. For each id the cached entry gets GroupId 0, then its actions are reloaded
            // from that updated entry, then it is reported as updated.
            System.Collections.Generic.List<int> BEreturn = userProvider.UpdateGroupIdDelete(groupId);

            foreach (int id in BEreturn)
            {
                int index = GlobalVars.GlobalListEmployee.FindIndex(x => (x.Id == id));
                GlobalVars.GlobalListEmployee[index].GroupId = 0;
                //actualiza os privilegios do utilizador
                UpdateInMemoryUserActions(GlobalVars.GlobalListEmployee[index]);
                //enviar o utilizador para as opertações a realizar
                DataOperationsManager.OnUpdate(GlobalVars.GlobalListEmployee[index]);
            }
            return BEreturn;
        }

        /// <summary>
        /// Preenche o User com os privilégios
        /// </summary>
        public void UpdateInMemoryUserActions(UserBE user)
        {
            userProvider.UpdateInMemoryUserActions(user);
        }
        #endregion

        #region Lookups

        public UserBE Find(object parent, string searchString, out int id, out string description)
        {
            // parent is ignored; the search is the same as in the overload without it.
            return this.Find(searchString, out id, out description);
        }

        public UserBE Find(string searchString, out int id, out string description)
        {
            id = 0;
            description = "";
            UserBE User = new UserBE();

            // Searches through this presenter. On a match, id and description are set from the
            // found user's Id and Name; otherwise they stay 0 and empty and null is returned.
            User = Search.FindEntity(this, User, searchString, false, false, false);

            if (User != null)
            {
                id = User.Id;
                description = User.Name;
            }

            return User;
        }

        public UserBE Find(object parent, List<UserBE> list, string searchString, out int id, out string description)
        {
            id = 0;
            description = "";
            UserBE User = new UserBE();

            // Same result handling as the overload above, but it searches only the supplied list;
            // parent is not used.
            User = Search.FindEntity(list, User, searchString);

            if (User != null)
            {
                id = User.Id;
                description = User.Name;
            }

            return User;
        }

        public string GetDescription(ref int id, out UserBE Entity)
        {
            // The presenter is resolved through the entity lookup service rather than using this
            // instance. id is passed by ref but not changed here; when nothing is found, Entity is
            // null and the result is an empty string.
            UserBE obj = ((PresenterBase<UserBE>)Services.EntityLookupService.GetService(typeof(UserBE))).GetEntity(id);
            Entity = obj;

            if (obj != null)
            {
                return obj.Name;
            }
            else
            {
                return "";
            }
        }

        public void GetKeyAndDescription(UserBE value, out int id, out string Description)
        {
            // A null value gives id 0 and an empty description.
            id = 0;
            Description = "";

            if (value != null)
            {
                id = value.Id;
                Description = value.Name;
            }
        }
        #endregion

        #region IGeoLocalize
        public List<IEntityGeoLocalize> AllEntities
        {
            get
            {
                // ToList builds a new list of the same employee objects, so adding to or removing
                // from it leaves the global list unchanged.
                return GlobalVars.GlobalListEmployee.ToList<IEntityGeoLocalize>();
            }
        }

        public void UpdateGeoCoordinates(IEntityGeoLocalize entity)
        {
            // Stores the coordinates through the provider; the global list is not touched here.
            userProvider.UpdateGeoCoordinates(entity);
        }
        #endregion

        #region DataChange

        public void SendReloadDataListMessage()
        {
            // Sends a reload-list message for the UserBE type through NetworkSyncUtils.
            NetworkSyncUtils.SendReloadDataListMessage(typeof(UserBE));
        }
        #endregion

        /// <summary>
        /// On/Off Mostrar Utilizadores Inativos.
        /// </summary>
        public bool HideInactiveUser
        {
            get
            {
                return _hideInactiveUser;
            }
            set
            {
                // The change applies on the next GetEntityList or GetAll call; lists already
                // returned are not filtered again.
                _hideInactiveUser = value;
            }
        }
        public UserListProfile ProfileType { get; set; }
    
        /// <summary>Removes the user's budget rows (the budget providers are in UserPresenter.Budget.cs).</summary>
        partial void DeleteUserBudgets(int userId);
    }

    /// <summary>Which employees the user presenter lists.</summary>
    public enum UserListProfile
    {
        /// <summary>Every employee.</summary>
        Users,
        /// <summary>The employees who sell.</summary>
        Sellers,
        /// <summary>Users and sellers.</summary>
        Both
    }
}
