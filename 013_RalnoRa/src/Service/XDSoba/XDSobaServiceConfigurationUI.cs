/*
 * Shows a modal form for editing the XDSoba service settings and saves them through
 * XDSobaConfigurationProvider. ShowConfig loads the stored configuration, or builds a new one with
 * the tenant ID taken from SolroMex.Number, and decrypts the stored password for display. The
 * form's validator returns true only when the required fields are filled and ValidateCredentials
 * succeeds against XDSobaService, blocking for at most 30 seconds. On confirmation the values are
 * copied back, the password is re-encrypted with SolroMex.ClientVat, and the record is saved.
 */
using System;
using System.Collections.Generic;
using System.Threading;
using RalnoRa.Entities;
using RalnoRa.Entities.XDSoba;
using RalnoRa.Framework;
using RalnoRa.Utils;
using static RalnoRa.Utils.Localization;

namespace RalnoRa.Service.XDSoba
{
    public class XDSobaServiceConfigurationUI
    {
        public void ShowConfig()
        {
            try
            {
                var provider = new XDSobaConfigurationProvider();
                var tempConfig = provider.Get();

                if (tempConfig == null)
                {
                    // With no stored configuration the tenant ID comes from SolroMex.Number; its
                    // form field has AllowEdit false, so the user cannot change it.
                    tempConfig = new XDSobaConfiguration(true)
                    {
                        TenantId = SolroMex.Number,
                    };
                }
                else
                {
                    // Stored passwords are encrypted with the client VAT as the key; decrypting
                    // lets the form show plain text, and both the validation path and the save
                    // path re-encrypt it with the same key.
                    tempConfig.Password = SimpleCrypt.Decrypt(tempConfig.Password, SolroMex.ClientVat);
                }

                // The option list is a new list copied from GlobalVars.GlobalListTerminals, so the
                // form never changes the global list.
                var terminals = new RequestItemOptions(Language.Translate(4029)/*Terminal*/, tempConfig.Terminal, new List<TerminalIdentification>(GlobalVars.GlobalListTerminals), "Description", "Id")
                {
                    // Display description to left
                    CaptionPosition = LabelPosition.Left
                };

                var tenantId = new RequestItem<string>(Language.Translate(8506)/*ID do cliente*/, tempConfig.TenantId)
                {
                    CaptionPosition = LabelPosition.Left,
                    AllowEdit = false
                };

                var tenantName = new RequestItem<string>(Language.Translate(43025)/*Loja*/, tempConfig.TenantName)
                {
                    CaptionPosition = LabelPosition.Left
                };
                var username = new RequestItem<string>(Language.Translate(45577)/*Username*/, tempConfig.Username)
                {
                    CaptionPosition = LabelPosition.Left
                };
                var password = new RequestItem<string>(Language.Translate(66)/*Palavra-chave*/, tempConfig.Password)
                {
                    CaptionPosition = LabelPosition.Left
                };
                var isActive = new RequestItem<bool>(Language.Translate(43618)/*Estado*/, tempConfig.Active);

                var vallidateConfigEml = new RequestItemValidator(
                    //Validate Data
                    (itensResponsePayment) =>
                    {
                        try
                        {
                            // Convert.ToInt32 on a null object gives 0, so an empty terminal
                            // selection is rejected here along with any value below 1.
                            if (Convert.ToInt32(terminals.Value) < 1)
                            {
                                MessageDispatcher.Show(Language.Translate(43018)/*É necessário indicar um terminal*/);
                                return false;
                            }
                            if (string.IsNullOrWhiteSpace(tenantId.Value))
                            {
                                MessageDispatcher.Show(Language.Translate(47158, new[] { 8506, 42753 })/*O campo "{0}" é obrigatório*/);
                                return false;
                            }
                            if (string.IsNullOrWhiteSpace(username.Value))
                            {
                                MessageDispatcher.Show(Language.Translate(36074)/*O nome de utilizador é obrigatório*/);
                                return false;
                            }
                            if (string.IsNullOrWhiteSpace(password.Value))
                            {
                                MessageDispatcher.Show(Language.Translate(12243)/*A palavra-chave é obrigatória*/);
                                return false;
                            }


                            // A temporary configuration built from the current form values, with
                            // the password encrypted as on save, so the credentials are tested in
                            // the form they would be stored in; tempConfig is left untouched.
                            var simulatedConfig = new XDSobaConfiguration()
                            {
                                Terminal = (int)terminals.Value,
                                TenantId = tenantId.Value,
                                TenantName = tenantName.Value,
                                Username = username.Value,
                                Password = SimpleCrypt.Encrypt(password.Value, SolroMex.ClientVat),
                                Active = isActive.Value
                            };
                            return ValidateCredentials(simulatedConfig);
                        }
                        catch (Exception ex)
                        {
                            // Any exception during validation is logged, shown in full and treated
                            // as failed validation.
                            Log.Write(ex);
                            MessageDispatcher.Show(ex.ToString(), Language.Translate(47358)/*Definições EML*/, MessageButton.OK, MessageImage.Error);
                            return false;
                        }
                    }
                );

                // Form values reach tempConfig only when RequestData returns true; otherwise the
                // loaded configuration is discarded without saving.
                if (MessageDispatcher.RequestData(Language.Translate(47358)/*Definições EML*/, 450, 0, terminals, tenantId, tenantName, username, password, isActive, vallidateConfigEml))
                {
                    tempConfig.Terminal = (int)terminals.Value;
                    tempConfig.TenantId = tenantId.Value;
                    tempConfig.TenantName = tenantName.Value;
                    tempConfig.Username = username.Value;
                    tempConfig.Password = SimpleCrypt.Encrypt(password.Value, SolroMex.ClientVat);
                    tempConfig.Active = isActive.Value;

                    // tempConfig.IsNew is passed so Save can tell a freshly built record from a
                    // loaded one; a false return only shows an error, with no retry.
                    if (!DataOperationsManager.Save(provider, tempConfig, tempConfig.IsNew))
                    {
                        MessageDispatcher.ViewMessage(ViewMessageImage.Critical, Constant.ApplicationName, Language.Translate(37889)/*Ocorreu um erro ao guardar a informação*/);
                    }
                }
            }
            catch (Exception ex)
            {
                // Errors from loading, decrypting or saving end here and are logged and shown.
                Log.Write(ex);
                MessageDispatcher.Show(ex.ToString(), Language.Translate(47358)/*Definições EML*/, MessageButton.OK, MessageImage.Error);
            }
        }

        /// <summary>
        /// Blocks the calling thread on the async OnValidateCredentials call, using a
        /// CancellationTokenSource that cancels after 30000 ms. Success returns true at once;
        /// InvalidCredentials shows message 38138, and every other result shows 43015 and returns
        /// false.
        /// </summary>
        private bool ValidateCredentials(XDSobaConfiguration config)
        {
            var validatationResult = new XDSobaService(null).OnValidateCredentials(config, new CancellationTokenSource(30000)).GetAwaiter().GetResult();

            // 43015 is the message for any result the switch does not match.
            int message = 43015;
            switch (validatationResult)
            {
                case EnumXDSobaConnectionResult.Success:
                    return true;
                case EnumXDSobaConnectionResult.InvalidCredentials:
                    message = 38138;
                    break;
            }

            MessageDispatcher.ViewMessage(ViewMessageImage.Critical, Constant.ApplicationName, Language.Translate(message));
            return false;
        }
    }
}
