/*
 * Manages the authenticated session to a server for three connector kinds, Global, Local and LVUC,
 * each cached once through getInstance. The constructor picks connection settings by kind: from a
 * given IP and port, from ConnectionSettings.json, or from the Global connector. It then loads
 * comp.json, User.json and token.json from that kind's folder. Connect tries a refresh-token call
 * first, then username and password authentication, then registration of freshly generated
 * credentials. On success it keeps the returned Token and saves User.json and token.json. CompSync
 * reads Token and ConnectionSettingsModel from here for its own requests.
 */
using System.Text.Json;
using Snitch.Client.Service;
using Snitch.Core.Abstractions.Interface;
using System.Net;
using System.Net.Security;
using System.Security.Cryptography.X509Certificates;
using static System.Net.Mime.MediaTypeNames;
using Snitch.Api.User.Classes;
using Snitch.Core.Abstractions.Client;
using Snitch.Api.User.Models;
using System;
using Snitch.Core.Utilities;

namespace Snitch.Api.User
{
    public class Connector
    {
        public enum TypeOfConnector
        {
            Global,
            Local,
            LVUC
        }
        /// <summary>
        /// These paths are fixed when the type loads. LVUC and Global share one folder and Local
        /// has its own, so Global and LVUC connectors read and write the same comp.json, User.json
        /// and token.json.
        /// </summary>
        public static string ProgramFilesPath = Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles);
        public static string LVUCPath = ProgramFilesPath + @"\LiteViewer\Config";
        public static string GlobalPath = ProgramFilesPath + @"\LiteViewer\Config";
        public static string LocalPath = ProgramFilesPath + @"\LiteViewer\ConfigLocal";

        private static object syncRoot = new Object();
        public ConnectionSettingsModel ConnectionSettingsModel;
        public CompModel _compModel;
        private UserModel _userModel;
        public readonly ISaver _saver;
        private IReader<ConnectionSettingsModel> _connectionSettingsModelReader;
        private IReader<CompModel> _compModelReader;
        private IReader<UserModel> _userModelReader;

        private string _path;
        private System.Timers.Timer _timer;
        /// <summary>
        /// CompSync sends Token unchanged in the Authorization header. _refreshtoken is kept only
        /// in memory; each successful register, authenticate or refresh call fills it from the
        /// refreshtoken cookie.
        /// </summary>
        public string Token;
        public string _refreshtoken;
        
        static Connector instance;
        static Connector instanceLocal;
        static Connector instanceLVUC;
        public AuthenticateResponse AuthenticateResponse;
        public IClientService ClientService {get;set;}
        public bool IsConnected {get;set;}
        public TypeOfConnector Type;
        
        
        /// <summary>
        /// For Local, the model argument is ignored and settings come from globalConnector, while
        /// LVUC needs a non-null model. If no settings result, for example Global with no model and
        /// no ConnectionSettings.json, the constructor stops early and leaves the user model null.
        /// Connect then returns at once.
        /// </summary>
        protected Connector(string path, ConnectionInfoModel model, TypeOfConnector typeOfConnector, Connector globalConnector = null)
        {
            this.Type = typeOfConnector;
            _path = path;
            _connectionSettingsModelReader = new FileReader<ConnectionSettingsModel>(_path);
            _compModelReader = new FileReader<CompModel>(_path);
            _userModelReader = new FileReader<UserModel>(_path);
            _saver = new FileSaver(_path);


            switch (typeOfConnector)
            {
                case TypeOfConnector.LVUC:
                {
                    ConnectionSettingsModel = new ConnectionSettingsModel(model.IP, model.Port.ToString());
                    break;
                }
                case TypeOfConnector.Global:
                {
                    if (model == null)
                        ConnectionSettingsModel = _connectionSettingsModelReader.ReadFromFile("\\ConnectionSettings.json");
                    else
                        ConnectionSettingsModel = new ConnectionSettingsModel(model.IP, model.Port.ToString());
                    break;
                }
                case TypeOfConnector.Local:
                {
                    ConnectionSettingsModel = ConnectionSettingsModel
                        .GetLocalApiConnectionSettings(globalConnector);
                    break;
                }
            }

            if (ConnectionSettingsModel is null)
                return;
            
            _compModel = _compModelReader.ReadFromFile("\\comp.json");
            
            _userModel = _userModelReader.ReadFromFile("\\User.json");            
            // A missing User.json gives an empty user with OrgId 1 and no Username, and that
            // missing Username is what sends Connect on to registration.
            if (_userModel is null)
                _userModel = new() { OrgId = 1 };
            
            var tokenModel = new FileReader<TokenModel>(_path).ReadFromFile("\\token.json");
            // If token.json is absent, Token stays null until Connect succeeds.
            Token = tokenModel?.CurrentToken;
            
        }
        /// <summary>
        /// Same double-checked creation as in CompSync. The arguments matter only on the first call
        /// for a kind; later calls return the cached connector and ignore model and
        /// globalConnector.
        /// </summary>
        public static Connector getInstance(TypeOfConnector typeOfConnector,ConnectionInfoModel model, Connector globalConnector = null)

        {

            switch (typeOfConnector)
            {
                case TypeOfConnector.LVUC:
                    {
                        if (instanceLVUC is null)
                        {
                            lock (syncRoot)
                            {
                                if (instanceLVUC is null)
                                    instanceLVUC = new Connector(LVUCPath,model, TypeOfConnector.LVUC);
                            }
                        }

                        return instanceLVUC;

                    }
                case TypeOfConnector.Global:
                    {
                        if (instance is null)
                        {
                            lock (syncRoot)
                            {
                                if (instance is null)
                                    instance = new Connector(GlobalPath,model,TypeOfConnector.Global);
                            }
                        }

                        return instance;

                    }
                case TypeOfConnector.Local:
                    {
                        if (instanceLocal is null)
                        {
                            lock (syncRoot)
                            {
                                if (instanceLocal is null)
                                    instanceLocal = new Connector(LocalPath,model,TypeOfConnector.Local,globalConnector);
                            }
                        }

                        return instanceLocal;

                    }
            }
            return null;
            
        }
        /// <summary>
        /// Returns only the Global connector, and null before it has been created.
        /// </summary>
        public static Connector getInstance()
        {
            if(instance == null)
                return null;
            return instance;
        }

        /// <summary>
        /// A connector made here has no saver, path or settings. SaveToFile returns without
        /// writing, and Connect returns because _userModel is null.
        /// </summary>
        public Connector()
        {
        }
        
        /// <summary>
        /// The saver keeps the folder it was built with, so files go there whatever path is passed.
        /// The new _path only feeds Connect's null check.
        /// </summary>
        public void SaveToFile(string path)
        {
            _path = path;
            if (_saver == null) return;
            _saver.SaveToFile(_compModel);
            _saver.SaveToFile(_userModel);
        }
        
        /// <summary>
        /// Reads with the system default encoding and throws if any of the three files is missing.
        /// Each file's text goes through Encryptor.DeShifrovka with the same fixed parameters
        /// before JSON parsing.
        /// </summary>
        public void ReadFromFile(string path)
        {
            _path = path;
            var temp = Encryptor.DeShifrovka(File.ReadAllText(path + @"\ConnectionSettings.json", System.Text.Encoding.Default), "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 2, "IV_PLACEHOLDER16", 256);
            ConnectionSettingsModel = JsonSerializer.Deserialize<ConnectionSettingsModel>(temp);
            temp = Encryptor.DeShifrovka(File.ReadAllText(path + @"\comp.json", System.Text.Encoding.Default), "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 2, "IV_PLACEHOLDER16", 256);
            _compModel = JsonSerializer.Deserialize<CompModel>(temp);
            temp = Encryptor.DeShifrovka(File.ReadAllText(path + @"\User.json", System.Text.Encoding.Default), "PASSPHRASE_PLACEHOLDER", "SALT_PLACEHOLDER", "SHA1", 2, "IV_PLACEHOLDER16", 256);
            _userModel = JsonSerializer.Deserialize<UserModel>(temp);
        }
        public void Connect(bool Crutch = false)
        {
            try
            {
                if (_userModel == null || _path == null) return;
                AuthenticateResponse = null;
                
                // & and | here are non-short-circuit boolean operators, and | binds tighter than
                // &&. The next condition therefore reads (AuthenticateResponse == null | Crutch)
                // && Username != null: Crutch skips the refresh and forces password authentication
                // whenever a Username exists.
                if (_refreshtoken != null & !Crutch)
                    AuthenticateResponse = RefreshToken(); 

                if (AuthenticateResponse == null | Crutch && _userModel.Username != null)
                    AuthenticateResponse = Authenticate();
                
                // Register returns null whenever a Username is already set. So a known user whose
                // authentication came back with Id 0 ends with IsConnected false, and no new
                // account is created.
                if (AuthenticateResponse == null || AuthenticateResponse.Id == 0)
                    AuthenticateResponse = Register();

                if (AuthenticateResponse != null)
                {
                    // Written only after a response arrives, so freshly generated credentials
                    // reach User.json only once the server has accepted them.
                    _saver.SaveToFile(_userModel);

                    TokenModel tokenModel = new TokenModel() { CurrentToken = Token };
                    _saver.SaveToFile(tokenModel);
                }

                IsConnected = AuthenticateResponse != null;
            }
            catch (Exception ex)
            {
                // A failure in any of the HTTP calls leaves IsConnected false and is passed back
                // to the caller.
                IsConnected = false;
                throw ex;
            }
        }
        AuthenticateResponse Register()
        {
            if (_userModel == null)
                return null;
            if (_userModel.Username != null)
                return null;
            AuthenticateResponse authenticateResponse = null;
            _userModel.Username = PasswordGenerator.GetUserName();
            _userModel.Password = PasswordGenerator.GetPassword();
            // Serialized while the new credentials are still set, so the request body carries them
            // even though the fields are cleared right after.
            string userModelJson = JsonSerializer.Serialize(_userModel);
            // Kept only once the server has answered, so a failed request leaves no unregistered
            // credentials behind and the next Connect registers again.
            var credentials = (_userModel.Username, _userModel.Password);
            _userModel.Username = _userModel.Password = null;

           
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(
                $"https://{ConnectionSettingsModel.Ipadress}:{ConnectionSettingsModel.Port}/api/Users/register");
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";
            CookieContainer cok = new CookieContainer();
            httpWebRequest.CookieContainer = cok;
            
            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                streamWriter.Write(userModelJson);
            }

            using (var httpResponse = httpWebRequest.GetResponse())
            using (var stream = httpResponse.GetResponseStream())
            using (var reader = new StreamReader(stream))
            {
                (_userModel.Username, _userModel.Password) = credentials;
                var response = reader.ReadToEnd();
                // If the reply has no refreshtoken cookie, the name lookup returns null and
                // reading .Value throws. Connect then rethrows that exception.
                _refreshtoken = httpWebRequest.CookieContainer.GetCookies(httpWebRequest.RequestUri)["refreshtoken"].Value;
                authenticateResponse = JsonSerializer.Deserialize<AuthenticateResponse>(response,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                Token = authenticateResponse.Token;
            }

            return authenticateResponse;
        }

        AuthenticateResponse Authenticate()
        {
            AuthenticateResponse authenticateResponse = null;
            // Sends the stored Username and Password. The reply's refreshtoken cookie and Token
            // replace the current ones.
            var authenticateRequest = new AuthenticateRequest(_userModel);
            string authenticateRequestJson = JsonSerializer.Serialize(authenticateRequest);


            var httpWebRequest = (HttpWebRequest)WebRequest.Create(
                $"https://{ConnectionSettingsModel.Ipadress}:{ConnectionSettingsModel.Port}/api/Users/authenticate");
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";
            CookieContainer cok = new CookieContainer();
            httpWebRequest.CookieContainer = cok;
            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                streamWriter.Write(authenticateRequestJson);
            }
            using (var httpResponse = httpWebRequest.GetResponse())
            using (var stream = httpResponse.GetResponseStream())
            using (var reader = new StreamReader(stream))
            {
                var response = reader.ReadToEnd();
                _refreshtoken = httpWebRequest.CookieContainer.GetCookies(httpWebRequest.RequestUri)["refreshtoken"].Value;
                authenticateResponse = JsonSerializer.Deserialize<AuthenticateResponse>(response,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                Token = authenticateResponse.Token;
            }
            return authenticateResponse;
        }

        AuthenticateResponse RefreshToken()
        {
            AuthenticateResponse authenticateResponse = null;
            var authenticateRequest = new AuthenticateRequest(_userModel);
            string authenticateRequestJson = JsonSerializer.Serialize(authenticateRequest);
           
            var httpWebRequest = (HttpWebRequest)WebRequest.Create(
                $"https://{ConnectionSettingsModel.Ipadress}:{ConnectionSettingsModel.Port}/api/Users/refresh-token");
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";
            CookieContainer cok = new CookieContainer();
            httpWebRequest.CookieContainer = cok;
            // The current refresh token goes out as a cookie whose domain is the server address,
            // or empty when the address is null. The body also carries the username and password.
            Cookie myCookie = new Cookie("refreshToken", _refreshtoken, "/", ConnectionSettingsModel.Ipadress ?? "");
            cok.Add(myCookie);
            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                streamWriter.Write(authenticateRequestJson);
            }

            using (var httpResponse = httpWebRequest.GetResponse())
            using (var stream = httpResponse.GetResponseStream())
            using (var reader = new StreamReader(stream))
            {
                var response = reader.ReadToEnd();
                _refreshtoken = httpWebRequest.CookieContainer.GetCookies(httpWebRequest.RequestUri)["refreshtoken"].Value;
                authenticateResponse = JsonSerializer.Deserialize<AuthenticateResponse>(response,
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
                Token = authenticateResponse.Token;
            }

            return authenticateResponse;


        }
    }
}
