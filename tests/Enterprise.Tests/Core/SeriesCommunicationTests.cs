using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Text;
using System.Threading.Tasks;
using System.Xml.Linq;
using RalnoRa.Business;
using RalnoRa.Entities;
using RalnoRa.Utils;
using Xunit;

namespace Enterprise.Tests.Core
{
    /// <summary>
    /// The AT series communication (SeriesCommunicationWebService) against a small SOAP service on
    /// this machine, which opens the request's security token with the private key of the
    /// certificate the client was given as the AT's.
    /// </summary>
    public class SeriesCommunicationTests
    {
        private const string User = "500000000/1";

        /// <summary>A self-signed test certificate with its key (PKCS#12, password "test") standing for the AT's.</summary>
        internal const string TestCertificate =
            "MIIJSQIBAzCCCQ8GCSqGSIb3DQEHAaCCCQAEggj8MIII+DCCA68GCSqGSIb3DQEHBqCCA6AwggOcAgEAMIIDlQYJKoZIhvcN" +
            "AQcBMBwGCiqGSIb3DQEMAQYwDgQIuSa5m+g1ZCwCAggAgIIDaOpN7aH8xq64PKmgSnvuW5CY+m8f/d6HrtxZ/FNJv9+o5RmE" +
            "simvDQ9woOUoeIZiFQ8XBzwcDtMo6IRbL7Az3Gmgo59uJ0ucWZYCrB2yi5i6D2Au5ID93R9nZJFJH+3/17Z9/IF7K8dKWy+E" +
            "Smxp3bGlwU2W55y8yPPqxEKs3q0rKadlitGwacUcZse8FysM4RHIAZthDydROqcfeTJuwrCjPA/sdGdoO/lDnBG+zpBkAv6O" +
            "9dqT1xjjhr7T3spBTAUafu0Hlb2Ze9gUP2S/T00UTn8t0egnieFE+TaEUrpdxXZzC3vaJ2BOIB62qAYGB1VwOaQtTEmP1NrD" +
            "bYBTqPLF0CIJzP653OzJ9YhIkZSkEWluM4dQ691C2BgGjch7cFes2HLEv36jOLjSUYfxk0IZbvxSPccfRBXiOouZFo0DakOe" +
            "loVtuBs83Go4hD6TYuNblyg9JgaUQkd5N7HISGBMgog+evto354hKbOpy8cqT1xbuGVyDPL6pYjOWPyjeb5iqKCYzy3zskyh" +
            "wHGNkQja6Y7H+q4RqI77wSCdMluRX+xuT/fzmSAJb1FID0EBG+6eczoovvz+nCfNL5uu5u+X93qo5LRShAvDT6yN9uDw8T1k" +
            "PG1E9xUWX0WxK6GoplDAK+FAVCv/JCv2GY2rbQyZLtW2Mv4jyUuaMqApLdO0u9EisVVM1/8taXXYTbmujmNcR2SihedjTTcV" +
            "gvXbZshkeWK3H6XaHD8UuZLhD55BgWj4AFz86b6nUTozMoMwQF/SoJtVmZBMu7S9X9C6ks6FZeYGY+y4Ie5Shbjt7fwXcwiL" +
            "jt1R7MDCI49ytclqBqkY3a42WYh8ENw8nyKIAu1YAZGIxA9eTgB+b871Zkq/UNxI9x19Rd76xwnkK1hDBYcca1pYvvHAsQ6C" +
            "uaM3Jwn6e/3RVZOp5Edi3+fzK8mZyGE9n1REHov6nsRcrDgyi1T05TmbPEjjxgw4t90b7NwvIjPOzQ0658PdYIZExhdyfzbf" +
            "JOXcTawQl3Hie0YTU7rM+qWkHk8MGP9UyUdrjVq/peGGMQ09LR0GXvkLhQ1KdyMzdjmfs37SAk6NCDXMU2ktK7WEHSfZSvOZ" +
            "Tmio+fD1ccxLFyzuENj3ytlghe1JAxLK2XNKTL2Kv5Dz8seyGQKM1XeGzgbfMIIFQQYJKoZIhvcNAQcBoIIFMgSCBS4wggUq" +
            "MIIFJgYLKoZIhvcNAQwKAQKgggTuMIIE6jAcBgoqhkiG9w0BDAEDMA4ECAQbjk306UDnAgIIAASCBMgmHhPFSC2/GkXNew6b" +
            "/1m7qSult3TmHfI9++ISflpAEFiNtjvun80B6HH7PY+NyxYYuVksRafWop77qDrNjNyyMS+/iBc9cMLXKV3k0VVjGhTv7wWC" +
            "eEadgMk99DWAzJ8pnf83DIOpHHYilGPu1lQ0g5UMaF+YFZ1WjBK/FYhS/MJvI6xvOsooPo07RXyYUSH/nDuBA1QPvMw5wUn7" +
            "2OE+3nncVQ57cuVFRsa3FFUmRsx6tHPRKYLYWrsawyqnghn5WxqARpR4dLyL76/s3rDSnYzohsInhjX6xvG0QrqaIqtfcPMB" +
            "sE6EEwtzgGBftux0vjQkhS5QrXC9/pfZd4yGOE/yT+lQLxh5yVcKIQNKBK1WIxHhKvqgWtUvl9SUVb+G4Ckg+BJc64KYOnf3" +
            "38Kzuhj1h7OQA9OGAMFbVvVZb/oBpIIw4+vJJsxl+RjZ39WkZCJqVLCBIb+zQfxYKh7/yIeJBQMxKTqo4ACs+9KFhV928xhM" +
            "9p9sFH7RhDZ5kv4xNpn+fcVKI55U0QZduzoVWM7pka2hxVyujFzpcXkBalO/6hjjH0XwoLZc0oa/1zq6Pw+2zhLjCLRuad62" +
            "GTBGtBOFUsncIMGL/E/h1swMfFOUHqkgtBDFjDYAYPq1JTuVEiaRcIAiKXZGsvA6E8JrMTn7zgpxohe9ukWo/ZPjuq7569ME" +
            "Y/OkdSn16A8dTqueXq+b4nkZLByFsHSeIxH+2Zr4s4H4o2gSjOxJ8ErwkQHtAo1JZ9Y5QRYXTkxBGDI3MqJvJXY6YrRxfgcw" +
            "cn15VW+OdkYjnXSSu34KDljnfOLIhWjZM2LfvJ2HzHpe5X6RNjobdQuLlRjn6bT1Uf202N+L0xhTuAj3oTyyXtScLMpZG7vG" +
            "vaty16QWPGdOGsGV4zyLCMDQ0cPZ4Xu7xNx+KSs37g6YUCfUqFuGQN28znvnccQ3YJSMsVHjxL0LW/KAYf9NLud8ppS+T1sR" +
            "2TveAPWLtkZkqYeN8/knhNkTtKu5lgDpwpDJrAJV5gM8jRlm9NJBko2Iq3G3aQxhBQo0flU1K/3bLG6N9lFDBi21E/BPMtYZ" +
            "8VAf9WSIeKcOW3Q7ECDke2uf3lSvGc/M4iPc41Hcj2uKPiJqMJ0hxZLEc05XHE4tU8oOHOsD+Zf5AmtjK8pNPhy/naCwTv/d" +
            "PVxh47QglKeNcVQcvCa/nAsxZUe9gV8G90MWXJ9bqUSG5SqBQqANlpQsiEvY+Xzbtr76382YAn3QqJvB3lnaCdEbrL6RRpfA" +
            "tqKu44wYqWXB4UrxV71JXXnxQon7qtwFbf0MsCLHkCEgqMPJp9kES9dEa4yqXOFpdg7q3wvLZ3Koliab2Xw3KjapzBqSCVjb" +
            "y31ffYPuD8friyCRZN14AYyCosLUxDTjfoygS+Am1qAU/VnWRzakzT38udGuc8m3I8SaCMAUhpZCia8Q2tZIupeVCV8EmDY3" +
            "Su9jk/ck22sBXFBfvfMzU8Yo4f4dMPtZv5xrXtYMl8OAzQawhB34WoIQrJ8w38oM1p3vq4KwrUbZRQKc0dKcnp6ckmb/9CMj" +
            "KFSrufLZLOpiL8i+dk+OM+qN1G5VjlUQC1hmIq3wNpd6yB7s6VPBJKW6PnlYXaLxrD0wawzb1FVDsooxJTAjBgkqhkiG9w0B" +
            "CRUxFgQUm64S75heu4lBQzPTis4pKxNp4UswMTAhMAkGBSsOAwIaBQAEFG903bwaonS4XwrkV3brj6UawrRSBAhiK3nZtVyT" +
            "fwICCAA=";

        [Fact]
        public void RegisteredCounterTakesTheValidationCodeOnlyWithTheRightPassword()
        {
            var certificate = new X509Certificate2(Convert.FromBase64String(TestCertificate), "test", X509KeyStorageFlags.Exportable);
            using (RSA key = certificate.GetRSAPrivateKey())
            {
                string certificatePath = Path.GetTempFileName();
                File.WriteAllBytes(certificatePath, certificate.Export(X509ContentType.Cert));
                var received = new List<XElement>();
                HttpListener listener = Serve(key, received);
                try
                {
                    ATWebServiceClient.PublicKeyCertificatePath = certificatePath;
                    GlobalVars.GlobalListXConfigDocumentsTypes = new List<XConfigDocumentsTypesBE> { new XConfigDocumentsTypesBE { Id = 1, KeyId = "FT", InvoiceType = "FT" } };
                    var counter = new XConfigDocumentsCountersBE { DocumentId = 1, SerieId = 3, Counter = 1 };

                    FunctionResponse refused = new SeriesCommunicationWebService(User, SimpleCrypt.Encrypt("wrong", User)).RegisterCounter(counter);
                    Assert.False(refused.Success);
                    Assert.Contains("Autenticação", string.Join(" ", refused.ErrorList));
                    Assert.Equal(SeriesCommunicationState.Undefined, counter.ATSeriesState);

                    FunctionResponse registered = new SeriesCommunicationWebService(User, SimpleCrypt.Encrypt("secret", User)).RegisterCounter(counter);
                    Assert.True(registered.Success);
                    Assert.Equal("AAJFJMVNTN", counter.DocumentSeriesId);
                    Assert.Equal(SeriesCommunicationState.Active, counter.ATSeriesState);

                    XElement operation = received.Last();
                    Assert.Equal("registarSerie", operation.Name.LocalName);
                    Assert.Equal("3", (string)operation.Element("serie"));
                    Assert.Equal("SI", (string)operation.Element("classeDoc"));
                    Assert.Equal("FT", (string)operation.Element("tipoDoc"));
                    Assert.Equal("1", (string)operation.Element("numInicialSeq"));
                }
                finally
                {
                    listener.Close();
                    GlobalVars.GlobalListXConfigDocumentsTypes = null;
                    File.Delete(certificatePath);
                }
            }
        }

        internal static HttpListener Serve(RSA key, List<XElement> received)
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();

            var listener = new HttpListener();
            listener.Prefixes.Add("http://localhost:" + port + "/");
            listener.Start();
            ATWebServiceClient.BaseUrl = "http://localhost:" + port;
            Task.Run(() =>
            {
                try
                {
                    while (listener.IsListening)
                    {
                        HttpListenerContext context = listener.GetContext();
                        XDocument envelope;
                        using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
                            envelope = XDocument.Parse(reader.ReadToEnd());
                        XElement token = envelope.Descendants().First(x => x.Name.LocalName == "UsernameToken");
                        byte[] aesKey = key.Decrypt(Convert.FromBase64String(Child(token, "Nonce")), RSAEncryptionPadding.Pkcs1);
                        bool authenticated = Child(token, "Username") == User && Decrypt(aesKey, Child(token, "Password")) == "secret";
                        XElement operation = envelope.Descendants().First(x => x.Name.LocalName == "Body").Elements().First();
                        lock (received)
                            received.Add(operation);

                        string result = authenticated
                            ? "<infoResultOper><codResultOper>2001</codResultOper><msgResultOper>Registada</msgResultOper></infoResultOper><infoSerie><serie>3</serie><codValidacaoSerie>AAJFJMVNTN</codValidacaoSerie></infoSerie>"
                            : "<infoResultOper><codResultOper>4001</codResultOper><msgResultOper>Autenticação inválida</msgResultOper></infoResultOper>";
                        byte[] bytes = Encoding.UTF8.GetBytes("<S:Envelope xmlns:S=\"http://schemas.xmlsoap.org/soap/envelope/\"><S:Body><ns2:registarSerieResponse xmlns:ns2=\"http://at.gov.pt/\"><registarSerieResp>" +
                            result + "</registarSerieResp></ns2:registarSerieResponse></S:Body></S:Envelope>");
                        context.Response.ContentType = "text/xml; charset=utf-8";
                        context.Response.ContentLength64 = bytes.Length;
                        context.Response.OutputStream.Write(bytes, 0, bytes.Length);
                        context.Response.OutputStream.Close();
                    }
                }
                catch (HttpListenerException) { }
                catch (ObjectDisposedException) { }
            });
            return listener;
        }

        private static string Child(XElement token, string name)
        {
            return token.Elements().First(x => x.Name.LocalName == name).Value;
        }

        private static string Decrypt(byte[] key, string text)
        {
            using (Aes aes = Aes.Create())
            {
                aes.Mode = CipherMode.ECB;
                aes.Key = key;
                byte[] cipher = Convert.FromBase64String(text);
                using (ICryptoTransform decryptor = aes.CreateDecryptor())
                    return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(cipher, 0, cipher.Length));
            }
        }
    }
}
