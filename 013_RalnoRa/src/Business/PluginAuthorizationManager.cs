/*
 * Decides whether a plugin DLL may run and talks to a remote signing service over OAuth2. Verify
 * hashes the DLL with ComputeFileHash, then checks signatures from up to three sources against a
 * public key file in Constant.PathConfig. When a source passes, it records the signature on the
 * plugin and in the loaded plugin config. Sign and TestLogin use BuildTorveVoInstance with the
 * caller's credentials, and VerifyCreatedAuth checks a signature locally.
 */
using RestSharp;
using Retrofit.Net;
using Retrofit.Net.OAuth;
using System;
using System.Net;
using System.Security.Cryptography;
using RalnoRa.Business.TorveVoServiceInterface;
using RalnoRa.Data;
using RalnoRa.Entities;
using RalnoRa.Utils;

namespace RalnoRa.Business
{
    public class PluginAuthorizationManager
    {
        #region Methods

        // verifica se o plugin esta autorizado a executar
        public bool Verify(PluginIdentifier plugin)
        {
            // Signatures are tried in this order: the one already stored on the plugin, a
            // signature file beside the DLL, then the remote service, each checked against the
            // same pluginkey.pem. A null plugin, a missing DLL or any exception gives false.
            if (plugin == null)
                return false;

            try
            {

                // plugin.Key is used as the file name inside the plugins folder, relative to the
                // current directory.
                string pathToDll = System.IO.Path.Combine("plugins", plugin.Key);
                if (!System.IO.File.Exists(pathToDll))
                    return false;

                // The hash is the lowercase hex SHA-256 of the DLL bytes, so any change to the
                // file gives a different hash.
                string pluginHash = ComputeFileHash(pathToDll);

                // se estiver associado a chave, testar a validade da assinatura
                if (plugin.Signature != null && RSAEncryption.Verify(pluginHash, plugin.Signature, System.IO.Path.Combine(Constant.PathConfig, "pluginkey.pem")))
                    return true;

                // tentar na "app"
                string pluginDllNameWithoutExtension = System.IO.Path.GetFileNameWithoutExtension(pathToDll);
                // The name is the DLL name without its extension, with "sig" appended and no dot;
                // for example, Foo.dll is checked against plugins/Foosig.
                string sigFile = System.IO.Path.Combine("plugins", pluginDllNameWithoutExtension + "sig");
                if (System.IO.File.Exists(sigFile))
                {
                    string appSignature = System.IO.File.ReadAllText(sigFile);
                    if (RSAEncryption.Verify(pluginHash, appSignature, System.IO.Path.Combine(Constant.PathConfig, "pluginkey.pem")))
                    {
                        // Storing the signature and setting Value means a later Verify on this
                        // same object passes the first check.
                        plugin.Signature = appSignature;
                        plugin.Value = true;

                        // guardar
                        PluginManagerConfig pluginConfig = new PluginManagerConfig();
                        // The config is loaded fresh, and any entry with the same Key is replaced
                        // by this plugin, keeping one entry per Key.
                        new ConfigProvider().Get(pluginConfig);
                        if (pluginConfig.PluginList != null)
                        {
                            pluginConfig.PluginList.RemoveAll(x => x.Key == plugin.Key);
                            pluginConfig.PluginList.Add(plugin);
                        }

                        return true;
                    }
                }

                // validar em XDCloud
                string torveVoUsername = "plugins@vendor.example";
                string torveVoPassword = "PASSWORD_PLACEHOLDER";
                
                // The service is called with the fixed account set in this method, not with any
                // caller's credentials.
                var svc = BuildTorveVoInstance(torveVoUsername, torveVoPassword);
                var del = svc.GetPluginAuthorization(pluginHash);
                string signature = "";
                // A non-OK status or an empty body leaves signature as the empty string it started
                // with.
                if (del.StatusCode == HttpStatusCode.OK && del.Data != null) signature = del.Data.Signature;               

                if (RSAEncryption.Verify(pluginHash, signature, System.IO.Path.Combine(Constant.PathConfig, "pluginkey.pem")))
                {
                    plugin.Signature = signature;
                    plugin.Value = true;

                    // guardar
                    PluginManagerConfig pluginConfig = new PluginManagerConfig();
                    new ConfigProvider().Get(pluginConfig);
                    if (pluginConfig.PluginList != null)
                    {
                        pluginConfig.PluginList.RemoveAll(x => x.Key == plugin.Key);
                        pluginConfig.PluginList.Add(plugin);
                    }
                    return true;
                }
                return false;
            }
            catch (Exception)
            {
                return false;
            }
        }

        // testa se username e password sao validos no torvevo.
        public bool TestLogin(string username, string password)
        {
            try
            {
                // Success needs both an OK status and a non-null body from SayHello; any
                // exception, including an authentication failure, is swallowed and reported as
                // false.
                var svc = BuildTorveVoInstance(username, password);
                var del = svc.SayHello();
                if (del.StatusCode == System.Net.HttpStatusCode.OK && del.Data != null)
                    return true;
            }
            catch (Exception)
            {
            }
            return false;

        }

        // assina hash do plugin
        public string Sign(string username, string password, string filePath)
        {
            // Stays null on any failure. The caller's credentials authorize adding the hash to the
            // service, and the returned signature is the kind of value Verify checks later.
            string signature = null;
            try
            {
                var svc = BuildTorveVoInstance(username, password);

                string pluginHash = ComputeFileHash(filePath);
                var response = svc.AddPluginAuthorization(pluginHash);
                if (response.StatusCode == System.Net.HttpStatusCode.OK && response.Data != null)
                    signature = response.Data.Signature;                
            }
            catch (Exception)
            {
            }
            return signature;
        }

        public bool VerifyCreatedAuth(string filePath, string signature)
        {
            // Computes the same hash as ComputeFileHash and checks the signature locally, with no
            // network call. Unlike Verify, it does not catch exceptions, such as a missing file.
            byte[] arquivo = System.IO.File.ReadAllBytes(filePath);
            byte[] resultadoHash = new System.Security.Cryptography.SHA256Managed().ComputeHash(arquivo);
            string pluginHash = "";
            foreach (byte b in resultadoHash)
                pluginHash += b.ToString("x2");

            if (RSAEncryption.Verify(pluginHash, signature, System.IO.Path.Combine(Constant.PathConfig, "pluginkey.pem")))
            {
                return true;
            }
            return false;
        }

        // calcula SHA256 do ficheiro
        private string ComputeFileHash(string filePath)
        {
            // Reads the whole file into memory; each of the 32 digest bytes becomes two lowercase
            // hex digits, giving a 64-character string.
            byte[] arquivo = System.IO.File.ReadAllBytes(filePath);
            byte[] resultadoHash = new System.Security.Cryptography.SHA256Managed().ComputeHash(arquivo);
            string pluginHash = "";
            foreach (byte b in resultadoHash)
                pluginHash += b.ToString("x2");
            return pluginHash;
        }

        // instancia ligacao ao torvevo
        private XDSvcApi BuildTorveVoInstance(string username, string password)
        {
            // Each call builds a new client. The RestAdapter is rooted at the base URI and creates
            // the XDSvcApi proxy from an OAuth2 configuration made of the given username and
            // password, the token path, the client id and the secret.
            string torveVoServiceBaseUri = "http://localhost:8080";
            string torveVoServiceOAuth2TokenUri = "/oauth/token";
            string torveVoServiceClientId = "CLIENT_ID_PLACEHOLDER";
            string torveVoServiceSecret = "";
            var oauthConfiguration = new OAuth2Configuration(username, password, torveVoServiceOAuth2TokenUri, torveVoServiceClientId, torveVoServiceSecret);
            var adapterBuilder = new RestAdapter(torveVoServiceBaseUri);
            var svc = adapterBuilder.Create<XDSvcApi>(oauthConfiguration);
            return svc;
        }
        #endregion
    }
}
