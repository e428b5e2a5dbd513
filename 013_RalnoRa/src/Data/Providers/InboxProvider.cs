/*
 * Reads and writes rows of the Inbox table through one DbUniversal handle, turning each selected
 * row into an InboxBE. Get, InboxSelectMessages and GetAll run selects and pass every row to
 * GetFromDataRow, and CheckMessages wraps InboxSelectMessages as a boolean with an out list. Save
 * picks Insert or Update, and both build the same parameter array from GetParameters, while Delete
 * matches on Id alone. Each database call logs any exception with Log.Write and rethrows it, so
 * the caller still sees the failure.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using RalnoRa.Entities;
using RalnoRa.Utils;
using static RalnoRa.Entities.InboxBE;

namespace RalnoRa.Data.Providers
{
    public class InboxProvider : IEntityProvider<InboxBE, int>
    {
        #region Construtores

        /// <summary>
        /// Assigned once by a constructor. Every query and command in the class goes through this
        /// handle.
        /// </summary>
        private readonly DbUniversal _currentDb;

        /// <summary>
        /// Construtor por defeito da classe InboxProvider
        /// </summary>
        public InboxProvider()
        {
            // Reads Db.CurrentDatabase once, at construction. The instance keeps that handle even
            // if the current database changes later.
            _currentDb = Db.CurrentDatabase;
        }

        /// <summary>
        /// Lets the caller choose which database this provider works against instead of using the
        /// current one.
        /// </summary>
        public InboxProvider(DbUniversal context)
        {
            _currentDb = context;
        }

        /// <summary>
        /// Método responsável por obter uma mensagem de acordo com uma determinada chave
        /// </summary>
        /// <param name="primaryKey">Chave primária</param>
        /// <returns>Mensagem associado ao parâmetro chave passado como parâmetro</returns>
        public InboxBE Get(int primaryKey)
        {
            var parameters = new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_id", primaryKey)
            };

            try
            {
                var dr = _currentDb.GetDataRow(@"select
                    Id, Sender, UserId, Receiver, CreationDate, Priority, MessageStatus, MessageType, Message
                  from Inbox
                  Where Id = @p_id", parameters);

                // A key with no matching row gives null instead of an exception.
                return dr == null ? null : GetFromDataRow(dr);
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                // A bare throw keeps the original stack trace after the exception has been logged.
                throw;
            }

        }

        /// <summary>
        /// Método responsável por obter uma mensagem de entrada de acordo com o receptor, o estado e o tipo da mesma
        /// </summary>
        /// <param name="receiver">Receiver da Mensagem</param>
        /// <param name="messageType">Tipo de Mensagem</param>
        /// <returns>Mensagem de entrada associado aos parâmetro passados</returns>
        public List<InboxBE> InboxSelectMessages(string receiver, InboxMessageType messageType)
        {
            var listInbox = new List<InboxBE>();

            var parameters = new IDbDataParameter[]
            {
                _currentDb.CreateParameter("@p_receiver", receiver),
                _currentDb.CreateParameter("@p_messageType", messageType)
            };

            try
            {
                // Rows come back sorted by the stored Priority value, ascending. Within the same
                // priority, the oldest CreationDate comes first.
                var dt = _currentDb.GetDataTable("select Id, Sender, UserId, Receiver, CreationDate, Priority, MessageStatus, MessageType, Message from Inbox where Receiver = @p_receiver and MessageType = @p_messageType " +
                                              " order by Priority, CreationDate", parameters);
                if (dt == null)
                {
                    // A null table gives an empty list. This method returns a list or throws; it
                    // never returns null.
                    return listInbox;
                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    var inbox = GetFromDataRow(dt.Rows[i]);
                    listInbox.Add(inbox);
                }

                return listInbox;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Metodo que verifica se existem mensagens para o terminal que a chama
        /// </summary>
        /// <param name="receiver"></param>
        /// <param name="messageType"></param>
        /// <param name="inboxMessageList"></param>
        /// <returns></returns>
        public bool CheckMessages(string receiver, InboxMessageType messageType, out List<InboxBE> inboxMessageList)
        {
            // The out list is always assigned when the select succeeds, even when it is empty. The
            // result is true only when it holds at least one message.
            inboxMessageList = InboxSelectMessages(receiver, messageType);
            return inboxMessageList != null && inboxMessageList.Count > 0;
        }

        /// <summary>
        /// Método responsável por preecher uma mensagem
        /// </summary>
        /// <param name="dr">Linha da tabela da base de dados que têm a informação de uma mensagem</param>
        /// <returns>Mensagem preenchida</returns>
        private static InboxBE GetFromDataRow(DataRow dr)
        {
            // Id is read unconditionally, so a row whose Id is DBNull turns into an empty string
            // and fails to convert. Every other column is assigned only when it is not null, so a
            // null column leaves the InboxBE default in place. The numbers go through ToString and
            // back, so a stored 42 of any integer type becomes "42" and then 42.
            var inbox = new InboxBE();

            inbox.Id = Convert.ToInt32(dr["Id"].ToString());
            if (!dr.IsNull("Sender"))
            {
                inbox.Sender = Convert.ToInt32(dr["Sender"].ToString());
            }

            if (!dr.IsNull("UserId"))
            {
                inbox.UserId = Convert.ToInt32(dr["UserId"].ToString());
            }

            if (!dr.IsNull("Receiver"))
            {
                inbox.Receiver = dr["Receiver"].ToString();
            }

            if (!dr.IsNull("CreationDate"))
            {
                // The date is turned into text and parsed back with Convert.ToDateTime. That
                // parsing uses the current culture's date format.
                inbox.CreationDate = Convert.ToDateTime(dr["CreationDate"].ToString());
            }

            if (!dr.IsNull("Priority"))
            {
                // These enum casts unbox the column value directly. They work only when the boxed
                // value has the enum's underlying type; a boxed long, for example, would raise
                // InvalidCastException.
                inbox.Priority = (InboxMessagePriority)dr["Priority"];
            }

            if (!dr.IsNull("MessageStatus"))
            {
                inbox.MessageStatus = (InboxMessageStatus)dr["MessageStatus"];
            }

            if (!dr.IsNull("MessageType"))
            {
                inbox.MessageType = (InboxMessageType)dr["MessageType"];
            }

            if (!dr.IsNull("Message"))
            {
                inbox.Message = dr["Message"].ToString();
            }

            return inbox;
        }

        #endregion

        /// <summary>
        /// No WHERE and no ORDER BY are used, so every Inbox row is returned in whatever order the
        /// database yields.
        /// </summary>
        public List<InboxBE> GetAll()
        {
            var listInbox = new List<InboxBE>();

            try
            {
                var dt = _currentDb.GetDataTable("select Id, Sender, UserId, Receiver, CreationDate, Priority, MessageStatus, MessageType, Message from Inbox");
                if (dt == null)
                {
                    return listInbox;
                }

                for (int i = 0; i < dt.Rows.Count; i++)
                {
                    listInbox.Add(GetFromDataRow(dt.Rows[i]));
                }

                return listInbox;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }


        #region EditMethods

        /// <summary>
        /// Only entity.Id is used. The method returns false when no row has that Id, and true when
        /// at least one row was removed.
        /// </summary>
        public bool Delete(InboxBE entity)
        {
            var parameters = new IDbDataParameter[]
            {
              _currentDb.CreateParameter("@p_id", entity.Id)
            };

            try
            {
                return _currentDb.ExecuteCommand(@"delete from Inbox
                  Where Id = @p_id;"
                  , parameters) > 0;

            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// isNew alone decides between an INSERT and an UPDATE. Nothing checks whether a row with
        /// entity.Id already exists.
        /// </summary>
        public bool Save(InboxBE entity, bool isNew)
        {
            if (!isNew)
            {
                return Update(entity);
            }
            else
            {
                return Insert(entity);
            }
        }


        /// <summary>
        /// Método responsável por registar uma nova mensagem na tabela Inbox
        /// </summary>
        /// <param name="inbox">Mensagem a registar</param>
        /// <returns>Mensagem registada</returns>
        public bool Insert(InboxBE inbox)
        {
            // The array includes @p_id, but the INSERT never uses it. The entity's Id is not
            // stored and is not changed on the object afterwards.
            var parameters = GetParameters(inbox);
            try
            {
                return _currentDb.ExecuteCommand(@"insert into Inbox
                  (
                     Sender, UserId, Receiver, CreationDate, Priority, MessageStatus, MessageType, Message
                  )
                  values
                  (
                    @p_sender, @p_userId, @p_receiver, @p_creationDate, @p_priority, @p_messageStatus, @p_messageType, @p_message
                  )"
                  , parameters) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }

        /// <summary>
        /// Método responsável por retornar um array de parametros IDbDataParameter[]
        /// </summary>
        /// <returns></returns>
        private IDbDataParameter[] GetParameters(InboxBE inbox)
        {
            // Insert and Update both rely on these parameter names matching their SQL text.
            // Renaming a column means changing both places.
            return new IDbDataParameter[]
            {
              _currentDb.CreateParameter("@p_id", inbox.Id),
              _currentDb.CreateParameter("@p_sender", inbox.Sender),
              _currentDb.CreateParameter("@p_userId", inbox.UserId),
              _currentDb.CreateParameter("@p_receiver", inbox.Receiver),
              _currentDb.CreateParameter("@p_creationDate", inbox.CreationDate),
              _currentDb.CreateParameter("@p_priority", inbox.Priority),
              _currentDb.CreateParameter("@p_messageStatus", inbox.MessageStatus),
              _currentDb.CreateParameter("@p_messageType", inbox.MessageType),
              _currentDb.CreateParameter("@p_message", inbox.Message)
            };
        }


        /// <summary>
        /// Método responsável por actualizar o estado de uma determinada mensagem, na tabela Inbox
        /// </summary>
        /// <param name="inbox">mensagem a actualizar</param>
        /// <returns>Mensagem Actualizada</returns>
        public bool Update(InboxBE inbox)
        {
            // Every column is overwritten from the entity, not just the status, so the caller must
            // pass a fully loaded InboxBE. The method returns false when no row matches @p_id.
            var parameters = GetParameters(inbox);

            try
            {
                return _currentDb.ExecuteCommand(@"update Inbox
                  set
                    Sender = @p_sender, UserId = @p_userId, Receiver = @p_receiver, CreationDate = @p_creationDate, Priority = @p_priority, MessageStatus = @p_messageStatus, MessageType = @p_messageType, Message = @p_message
                  Where Id = @p_id;"
                  , parameters) > 0;
            }
            catch (Exception ex)
            {
                Log.Write(ex);
                throw;
            }
        }
        #endregion
    }
}
