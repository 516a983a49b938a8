/*
 * Keeps a CompModel describing this computer in step with a server. getInstance caches one
 * CompSync per connector kind. Its constructor reads comp.json from that kind's config folder, or
 * starts a new model with ClientId 0 if the file is absent, and fills in machine details. Sync
 * posts the model to api/Comp/CompSync with the connector's Token. It then writes the ids the
 * server returns back to comp.json and onto the connector. EndSession posts a trimmed copy to
 * api/Comp/EndSession.
 */
using System.Text.Json;
using Snitch.Api.CompInfo.Classes.Software;
using Snitch.Api.CompInfo.Classes.ComputerStatsReceiving;
using Snitch.Api.User.Models;

using Snitch.Core.Abstractions.Interface;
using Snitch.Api.CompInfo.Classes;
using System.Security.Cryptography.X509Certificates;
using System.Net.Security;
using System.Net;

namespace Snitch.Api.User
{
    public enum CompSyncType
    {
        UserSync = 0,
        LocalApiSync = 1,
        LVUCSync = 2
    }
    public class CompSync
    {
        /// <summary>
        /// One lock object guards creation of the cached instances.
        /// </summary>
        private static object syncRoot = new Object();
        private IReader<CompModel> _compModelReader;
        private readonly ISaver _saver;
        private CompModel _compModel;
        private Connector _connector;

        private System.Timers.Timer _timer;

        /// <summary>
        /// There is one slot per connector kind: instance for Global, instanceLocal for Local and
        /// instanceLVUC for LVUC. Both getInstance overloads share the Global slot, so whichever
        /// runs first decides which constructor built it.
        /// </summary>
        private static CompSync instance;
        private static CompSync instanceLocal;
        private static CompSync instanceLVUC;
        
        /// <summary>
        /// Only the three-argument constructor sets SelfContained and ToUpdate. Through the
        /// one-argument constructor, SelfContained stays false when it is passed to
        /// GetComputerInfo.
        /// </summary>
        bool SelfContained;
        bool ToUpdate;
        bool TestUpdate;
        /// <summary>
        /// Picks the folder from connector.Type: Global uses GlobalPath and Local uses LocalPath.
        /// Any other type returns at once, which leaves the reader, saver, connector, model and
        /// timer null.
        /// </summary>
        protected CompSync(Connector connector)
        {
            string path = "";
            switch(connector.Type)
            {
                case Connector.TypeOfConnector.Global:
                    path = Connector.GlobalPath;
                    break;

                case Connector.TypeOfConnector.Local:
                    path = Connector.LocalPath;
                    // A Local connector with no comp.json of its own starts from a copy of the
                    // Global one. File.Copy throws if the Global file is missing as well.
                    if (!File.Exists(Connector.LocalPath + @"\comp.json"))
                    {
                        File.Copy(Connector.GlobalPath + @"\comp.json", Connector.LocalPath + @"\comp.json",true);

                    }    
                    break;

                default:
                    return;
            }
            
            this._compModelReader = new User.Models.FileReader<CompModel>(path);
            _connector = connector;
            this._saver = new User.Models.FileSaver(path);
            
            // ReadFromFile returns null for an absent file, so a first run starts with ClientId 0.
            this._compModel = _compModelReader.ReadFromFile("\\comp.json");
            if(_compModel == null)
                _compModel = new() { ClientId = 0 };
               
            _compModel.GetComputerInfo(connector.Type,SelfContained);

            _timer = new System.Timers.Timer();
            // 30 × 60000 ms = 1,800,000 ms. With AutoReset, Elapsed raises OnTimer every 30
            // minutes on a thread-pool thread.
            _timer.Interval = 30 * 60000; // 30 min
            _timer.AutoReset = true;
            _timer.Enabled = true;
            _timer.Elapsed += OnTimer;
            _timer.Start();
        }
        /// <summary>
        /// The three-argument getInstance uses this constructor for the Global and LVUC kinds. It
        /// reads from LVUCPath whatever connector.Type is, and it starts no timer.
        /// </summary>
        protected CompSync(Connector connector, bool selfContained, bool toUpdate)
        {
            SelfContained = selfContained;
            ToUpdate = toUpdate;
            string path = Connector.LVUCPath;
            
            this._compModelReader = new User.Models.FileReader<CompModel>(path);
            _connector = connector;
            this._saver = new User.Models.FileSaver(path);
            
            this._compModel = _compModelReader.ReadFromFile("\\comp.json");
            if(_compModel == null)
                _compModel = new() { ClientId = 0 };
 
            _compModel.GetComputerInfo(connector.Type, SelfContained);
        }

        private void OnTimer(object? sender, EventArgs e)
        {
            switch (_connector.Type)
            {
                case Connector.TypeOfConnector.Global:
                    break;

                case Connector.TypeOfConnector.Local:
                    break;

                case Connector.TypeOfConnector.LVUC:
                    break;
            }
            
        }
        /// <summary>
        /// Creation is double-checked. The outer null test skips the lock once the instance exists,
        /// and the inner one stops two threads that both saw null from each building one. Only
        /// Global and Local are handled here; LVUC or any other type returns null.
        /// </summary>
        public static CompSync getInstance(Connector connector)
        {
            switch (connector.Type)
            {
                case Connector.TypeOfConnector.Global:
                    {
                        if (instance is null)
                        {
                            lock (syncRoot)
                            {
                                if (instance is null)
                                    instance = new CompSync(connector);
                            }
                        }

                        return instance;
                    }
                case Connector.TypeOfConnector.Local:
                    {
                        if (instanceLocal is null)
                        {
                            lock (syncRoot)
                            {

                                if (instanceLocal is null)
                                    instanceLocal = new CompSync(connector);

                            }
                        }

                        return instanceLocal;
                    }
            }
            return null;
        }
        /// <summary>
        /// Global and LVUC each have their own instance. Local and any other type return null.
        /// </summary>
        public static CompSync getInstance(Connector connector, bool selfContained, bool toUpdate)
        {
            switch (connector.Type)
            {
                case Connector.TypeOfConnector.Global:
                    {
                        if (instance is null)
                        {
                            lock (syncRoot)
                            {
                                if (instance is null)
                                    instance = new CompSync(connector, selfContained,toUpdate);
                            }
                        }

                        return instance;
                    }
                case Connector.TypeOfConnector.LVUC:
                    {
                        if (instanceLVUC is null)
                        {
                            lock (syncRoot)
                            {
                                if (instanceLVUC is null)
                                    instanceLVUC = new CompSync(connector,selfContained,toUpdate);
                            }
                        }

                        return instanceLVUC;
                    }
            }
            return null;
        }
        
        /// <summary>
        /// restored is both input and output. Its value goes into the posted model, and when the
        /// server answers it is overwritten with the server's Restored flag.
        /// </summary>
        public void Sync(ref bool restored, bool testUpdate)
        {
            CompResponseModel? response = null;
           
            _compModel.Restored = restored;
            _compModel.TestUpdate = testUpdate;
            // Serialized after both flags are set, so the body carries them.
            string compModelJson = JsonSerializer.Serialize(_compModel);


            // The address and port come from the connector's settings, and the connector's Token
            // is sent as the Authorization header value exactly as stored. A non-success status or
            // a network failure makes GetResponse throw a WebException, so nothing is saved.
            var httpWebRequest = (HttpWebRequest)WebRequest.Create($"https://{_connector.ConnectionSettingsModel.Ipadress}:{_connector.ConnectionSettingsModel.Port}/api/Comp/CompSync");
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";
            CookieContainer cok = new CookieContainer();
            httpWebRequest.CookieContainer = cok;
            httpWebRequest.Headers.Add("Authorization", _connector.Token);
            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                streamWriter.Write(compModelJson);
            }
            
            using (var httpResponse = httpWebRequest.GetResponse())
            using (var stream = httpResponse.GetResponseStream())
            using (var reader = new StreamReader(stream))
            {
                // Case-insensitive matching lets the JSON property names bind whatever their
                // letter case.
                response = JsonSerializer.Deserialize<CompResponseModel>(reader.ReadToEnd(),
                    new JsonSerializerOptions { PropertyNameCaseInsensitive = true });
            }
            
            if (response != null)
            {
                _compModel.ClientId = response.clientId;
                _compModel.OrgId = response.orgId;
                _compModel.CompId = response.compId;
                _compModel.Restored = response.Restored;
                restored = response.Restored;
                // Only the Global connector takes PublicId from the server; Local and LVUC syncs
                // keep their own.
                if (_connector.Type == Connector.TypeOfConnector.Global)
                {
                    _compModel.PublicId = response.publicId;
                }
                
                // Saved to comp.json, then the same CompModel object is handed to the connector.
                // From then on, changes made through either one are seen by both.
                _saver.SaveToFile(_compModel);
                _connector._compModel = _compModel;
            }
        }

        private string SendHttpRequest(string Request, string ApiPath, string Method, string contentType = "application/json")
        {
            HttpWebRequest httpWebRequest = (HttpWebRequest)WebRequest.Create("https://" + _connector.ConnectionSettingsModel.Ipadress + ":" + _connector.ConnectionSettingsModel.Port + ApiPath);
            httpWebRequest.Method = Method;
            httpWebRequest.ContentType = contentType;
            CookieContainer cok = new CookieContainer();
            httpWebRequest.CookieContainer = cok;
            httpWebRequest.Headers.Add("Authorization", _connector.Token);
            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                streamWriter.Write(Request);
            }

            using (var httpResponse = httpWebRequest.GetResponse())
            using (var stream = httpResponse.GetResponseStream())
            using (var reader = new StreamReader(stream))
            {
                return reader.ReadToEnd();
            }
        }
        public void ChangePublicId(int publicId)
        {
        }
        public void EndSession()
        {
            // LastTimeStarted is set to now and stays changed in memory, but this method does not
            // write it to comp.json.
            _compModel.LastTimeStarted = DateTime.Now;
            // Cleared so the installed-software list is left out of the end-of-session report, then
            // put back for later syncs.
            var softInstalled = _compModel.SoftInstalled;
            _compModel.SoftInstalled = "";
            string compModelJson = JsonSerializer.Serialize(_compModel);
            _compModel.SoftInstalled = softInstalled;


            // Built the same way as the Sync request, with the same Authorization header.
            var httpWebRequest = (HttpWebRequest)WebRequest.Create($"https://{_connector.ConnectionSettingsModel.Ipadress}:{_connector.ConnectionSettingsModel.Port}/api/Comp/EndSession");
            httpWebRequest.Method = "POST";
            httpWebRequest.ContentType = "application/json";
            CookieContainer cok = new CookieContainer();
            httpWebRequest.CookieContainer = cok;
            httpWebRequest.Headers.Add("Authorization", _connector.Token);
            using (var streamWriter = new StreamWriter(httpWebRequest.GetRequestStream()))
            {
                streamWriter.Write(compModelJson);
            }

            using (var httpResponse = httpWebRequest.GetResponse())
            using (var stream = httpResponse.GetResponseStream())
            using (var reader = new StreamReader(stream))
            {
                // The response body is read and discarded. Failure shows only as an exception
                // thrown from GetResponse.
                reader.ReadToEnd();
            }
        }
    }
}
