/*
 * Wraps a server's /cwa/api/v1 REST endpoints: the constructor stores the server address,
 * credentials and token, then checks the token by listing clients and logs in for a new one if
 * that list is empty. Each request method builds its own RestClient, sends the shared token as a
 * Bearer header and parses the JSON body into the nested model classes only on HTTP 200. On any
 * other status these methods return an empty result, and on an exception they show a message box.
 * The token and status fields are the state shared between calls, and the constructor must finish
 * before the token is usable.
 */
using System.Collections.Generic;
using System.IO;
using System.Net;
using Newtonsoft.Json;
using RestSharp;
using System;
using System.Windows;

namespace CRAPV3
{
    public class AutomateAPI
    {
        /// <summary>
        /// Holds the last Login result; a rejected login keeps the earlier token here and changes
        /// only statusCode, and an exception changes nothing at all.
        /// </summary>
        public AutomateAPI.AuthReponse AuthenticationInfo = new AutomateAPI.AuthReponse();
        public string serverURI;
        public string userName;
        public string password;
        public string twoFactor;
        public string token;
        /// <summary>
        /// Written only by the constructor, GetNewToken and GetSoftware; GetClients, GetPrinters
        /// and doApiCall leave it as it was, so it reflects whichever of those ran last.
        /// </summary>
        public HttpStatusCode status;

        public AutomateAPI(
          string ServerURI,
          string UserName,
          string Password,
          string TwoFactor,
          string Token)
        {
            this.serverURI = ServerURI;
            this.userName = UserName;
            this.password = Password;
            this.twoFactor = TwoFactor;
            this.token = Token;
            // A non-empty client list counts as a valid token, so a server that returns zero
            // clients forces a fresh login even when the stored token works.
            if (this.TryCurrentToken())
            {
                this.status = HttpStatusCode.OK;
            }
            else
            {
                // After a fresh login the probe runs again only on OK.
                this.GetNewToken();
                if (this.status == HttpStatusCode.OK) this.TryCurrentToken();
            }
        }

        /// <summary>
        /// Returns true only when GetClients yields at least one client, and then overwrites
        /// token.txt in the current working directory with the token.
        /// </summary>
        private bool TryCurrentToken()
        {
            if (this.GetClients().Count <= 0) return false;
            File.WriteAllText("token.txt", this.token);
            return true;
        }

        /// <summary>
        /// Posts the credentials as JSON to /cwa/api/v1/apitoken. On 200 AuthenticationInfo is
        /// replaced by the parsed reply; otherwise only its statusCode changes. If the call throws,
        /// the previous object is returned untouched, so on a fresh instance statusCode is the
        /// default 0 and AccessToken is null.
        /// </summary>
        [Obsolete]
        public AutomateAPI.AuthReponse Login(
          string serverURI,
          AutomateAPI.AuthBody bodyObject)
        {
            try
            {
                string body = JsonConvert.SerializeObject(bodyObject);

                RestClient restClient = new RestClient(serverURI + "/cwa/api/v1/apitoken");
                // -1 removes the request timeout, and Execute is synchronous, so an unresponsive
                // server blocks the calling thread.
                restClient.Timeout = -1;
                RestSharp.RestRequest restRequest = new RestSharp.RestRequest(RestSharp.Method.POST);
                restRequest.AddParameter("application/json", body, ParameterType.RequestBody);
                restRequest.AddHeader("ClientID", "YOUR_CLIENT_ID");

                RestSharp.IRestResponse response = restClient.Execute(restRequest);

                if (response.StatusCode == HttpStatusCode.OK)
                {
                    this.AuthenticationInfo = JsonConvert.DeserializeObject<AutomateAPI.AuthReponse>(response.Content);
                    this.AuthenticationInfo.statusCode = response.StatusCode;
                }
                else
                {
                    AuthenticationInfo.statusCode = response.StatusCode;
                }
                    
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in Login. Ex = " + ex.Message);
            }
            return this.AuthenticationInfo;
        }

        /// <summary>
        /// Sends an authenticated GET to serverURI plus endpoint, so endpoint must start with a
        /// slash, as in "/cwa/api/v1/clients". Only a 200 reply fills response and statusCode;
        /// otherwise they stay null and 0, and the status field is left unchanged.
        /// </summary>
        public AutomateAPI.Crap doApiCall(string endpoint)
        {
            AutomateAPI.Crap crap = new AutomateAPI.Crap();
            try
            {
                RestClient restClient = new RestClient(this.serverURI + endpoint);
                restClient.Timeout = -1;
                RestSharp.RestRequest restRequest = new RestSharp.RestRequest(RestSharp.Method.GET);
                restRequest.AddHeader("Authorization", "Bearer " + this.token);
                restRequest.AddHeader("ClientID", "YOUR_CLIENT_ID");
                RestSharp.IRestResponse response = restClient.Execute(restRequest);
                if (response.StatusCode == HttpStatusCode.OK)
                {
                    crap.response = response.Content;
                    crap.statusCode = response.StatusCode;
                }
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in doApiCall. Ex = " + ex.Message);
            }

            return crap;
        }

        /// <summary>
        /// Requests a single page of at most 500 entries, with the id placed in the computers/{id}
        /// path segment. Records status for every completed request but not when an exception is
        /// thrown; an empty list can mean failure or no software.
        /// </summary>
        public List<AutomateAPI.Software> GetSoftware(int clientID)
        {
            List<AutomateAPI.Software> softwareList = new List<AutomateAPI.Software>();
            try
            {
                RestClient restClient = new RestClient(string.Format("{0}/cwa/api/v1/computers/{1}/software?PageSize=500", this.serverURI, clientID));
                restClient.Timeout = -1;
                RestSharp.RestRequest restRequest = new RestSharp.RestRequest(RestSharp.Method.GET);
                restRequest.AddHeader("Authorization", "Bearer " + this.token);
                restRequest.AddHeader("ClientID", "YOUR_CLIENT_ID");
                RestSharp.IRestResponse response = restClient.Execute(restRequest);
                if (response.StatusCode == HttpStatusCode.OK)
                    softwareList = JsonConvert.DeserializeObject<List<AutomateAPI.Software>>(response.Content);
                this.status = response.StatusCode;
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in GetSoftare. Ex = " + ex.Message);
            }
            return softwareList;
        }

        /// <summary>
        /// Same request pattern as GetSoftware against computers/{id}/printers, without a page size
        /// and without updating status.
        /// </summary>
        public List<AutomateAPI.Printers> GetPrinters(int clientID)
        {
            List<AutomateAPI.Printers> printersList = new List<AutomateAPI.Printers>();
            try
            {
                RestClient restClient = new RestClient(string.Format("{0}/cwa/api/v1/computers/{1}/printers", this.serverURI, clientID));
                restClient.Timeout = -1;
                RestSharp.RestRequest restRequest = new RestSharp.RestRequest(RestSharp.Method.GET);
                restRequest.AddHeader("Authorization", "Bearer " + this.token);
                restRequest.AddHeader("ClientID", "YOUR_CLIENT_ID");
                RestSharp.IRestResponse response = restClient.Execute(restRequest);
                if (response.StatusCode == HttpStatusCode.OK)
                    printersList = JsonConvert.DeserializeObject<List<AutomateAPI.Printers>>(response.Content);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in GetPrinters. Ex = " + ex.Message);
            }
            return printersList;
        }

        /// <summary>
        /// Also serves as the constructor's token check; a non-200 reply or an exception yields an
        /// empty list.
        /// </summary>
        public List<AutomateAPI.Clients> GetClients()
        {
            List<AutomateAPI.Clients> clientsList = new List<AutomateAPI.Clients>();
            try
            {
                RestClient restClient = new RestClient(this.serverURI + "/cwa/api/v1/clients");
                restClient.Timeout = -1;
                RestSharp.RestRequest restRequest = new RestSharp.RestRequest(RestSharp.Method.GET);
                restRequest.AddHeader("Authorization", "Bearer " + this.token);
                restRequest.AddHeader("ClientID", "YOUR_CLIENT_ID");
                RestSharp.IRestResponse response = restClient.Execute(restRequest);
                if (response.StatusCode == HttpStatusCode.OK)
                    clientsList = JsonConvert.DeserializeObject<List<AutomateAPI.Clients>>(response.Content);
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error in GetClients. Ex = " + ex.Message);
            }
            return clientsList;
        }

        /// <summary>
        /// Builds the login body from the stored credentials and copies the outcome into status and
        /// token.
        /// </summary>
        private void GetNewToken()
        {
            AutomateAPI.AuthBody bodyObject = new AutomateAPI.AuthBody();
            bodyObject.Username = this.userName;
            bodyObject.Password = this.password;
            bodyObject.TwoFactorPasscode = this.twoFactor;
            AutomateAPI.AuthReponse authReponse = this.Login(this.serverURI, bodyObject);
            // Only a successful login is written to token.txt.
            if (authReponse.statusCode == HttpStatusCode.OK)
                File.WriteAllText("token.txt", authReponse.AccessToken);
            this.status = authReponse.statusCode;
            // Assigned whatever the login returned, so after a first login that fails the token
            // becomes null and later requests send "Bearer " with nothing after it.
            this.token = authReponse.AccessToken;
        }

        /// <summary>
        /// Serialized by Login as the apitoken request body, with these property names as the JSON
        /// keys.
        /// </summary>
        public class AuthBody
        {
            public string Username { get; set; }

            public string Password { get; set; }

            public string TwoFactorPasscode { get; set; }
        }

        /// <summary>
        /// Parsed from the apitoken reply; statusCode is overwritten by Login after parsing.
        /// </summary>
        public class AuthReponse
        {
            public string AccessToken { get; set; }

            public string TokenType { get; set; }

            public DateTime ExpirationDate { get; set; }

            public DateTime AbsoluteExpirationDate { get; set; }

            public string UserId { get; set; }

            public bool IsTwoFactorRequired { get; set; }

            public bool IsInternalTwoFactorRequired { get; set; }

            public HttpStatusCode statusCode { get; set; }
        }

        /// <summary>
        /// Carries a raw response body and status code from doApiCall; Software derives from it so
        /// it can keep the JSON it fetched.
        /// </summary>
        public class Crap : AutomateAPI.ICrap<AutomateAPI.Crap>
        {
            public string Response { get; set; }
            public HttpStatusCode statusCode { get; set; }
            public string response { get; set; }
            public string error { get; set; }

            /// <summary>
            /// This lowercase method does not override object.ToString, so string conversion does
            /// not call it.
            /// </summary>
            public string toString()
            {
                return "Crap: " + statusCode.ToString() + " " + response;
            }

            /// <summary>
            /// Returns its argument as is.
            /// </summary>
            public Crap deserilizeCrap(Crap c)
            {
                return c;
            }

            /// <summary>
            /// Returns a new empty list every time and ignores its argument.
            /// </summary>
            public List<AutomateAPI.Crap> deserlizeListCrap(Crap c)
            {
                return new List<AutomateAPI.Crap>();
            }
        }

        /// <summary>
        /// Element type of the /cwa/api/v1/clients list, each client carrying its nested locations.
        /// </summary>
        public class Clients
        {
            public string Id { get; set; }

            public string Name { get; set; }

            public AutomateAPI.Location[] Locations { get; set; }
        }

        public class Location
        {
            public int Id { get; set; }

            public string Name { get; set; }
        }

        /// <summary>
        /// Element type of the software list, or a holder that fetches raw JSON through its
        /// constructor and parses it later with deserialize.
        /// </summary>
        public class Software : AutomateAPI.Crap, AutomateAPI.ICrap<AutomateAPI.Software>
        {
            public int ApplicationId { get; set; }

            public int ComputerId { get; set; }

            public string Name { get; set; }

            public string InstallationPath { get; set; }

            public DateTime DateInstalled { get; set; }

            public int Size { get; set; }

            public string UninstallerPath { get; set; }

            public string Version { get; set; }

            public AutomateAPI.Classification Classification { get; set; }

            public DateTime DateLastInventoried { get; set; }

            public int ClientId { get; set; }

            public string ComputerName { get; set; }

            /// <summary>
            /// Calls doApiCall immediately and keeps only its body, which stays null on a non-200
            /// reply.
            /// </summary>
            public Software(ref AutomateAPI api, string Endpoint)
            {
                response = api.doApiCall(Endpoint).response;
            }

            public Software() { }

            /// <summary>
            /// Parses the stored body as a software list; a fetch must have succeeded first, since
            /// a null response makes JsonConvert throw.
            /// </summary>
            public List<AutomateAPI.Software> deserialize()
            {
                return JsonConvert.DeserializeObject<List<AutomateAPI.Software>>(response);
            }
        }

        public class Classification
        {
            public int Id { get; set; }

            public string Name { get; set; }
        }

        /// <summary>
        /// Element type of the computers/{id}/printers list.
        /// </summary>
        public class Printers
        {
            public int Id { get; set; }

            public int ComputerId { get; set; }

            public string Name { get; set; }

            public string PortName { get; set; }

            public string Resolution { get; set; }

            public string[] PaperTypes { get; set; }

            public string[] Features { get; set; }
        }

        /// <summary>
        /// Members that Crap implements; T appears in no member.
        /// </summary>
        public interface ICrap<T>
        {
            HttpStatusCode statusCode { get; set; }

            string Response { get; set; }

            string error { get; set; }
        }
    }
}
