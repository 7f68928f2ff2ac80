// Stand-in for SAP .NET Connector 3.0 (sapnco.dll) and for the SAP gateway that calls a registered RFC server.
// Only the members this program calls. Started servers share an HTTP listener on 127.0.0.1, port 3300 + SYSNR;
// a POST body is one call as a JSON object, the answer is one line of JSON. No SAP host is ever contacted.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Reflection;
using System.Text;
using System.Text.Json;
using System.Threading.Tasks;

namespace SAP.Middleware.Connector
{
    public class RfcConfigParameters : Dictionary<string, string>
    {
    }

    public interface IDestinationConfiguration
    {
        bool ChangeEventsSupported();
        RfcConfigParameters GetParameters(string destinationName);
        event RfcDestinationManager.ConfigurationChangeHandler ConfigurationChanged;
    }

    public class RfcDestination
    {
    }

    public static class RfcDestinationManager
    {
        public delegate void ConfigurationChangeHandler(string destinationName, EventArgs args);

        private static IDestinationConfiguration configuration;

        /// <summary>
        /// A second registration silently replaces the first in this stub, whereas SAP NCo throws
        /// if a destination configuration is already registered.
        /// </summary>
        public static void RegisterDestinationConfiguration(IDestinationConfiguration config)
        {
            configuration = config;
        }

        internal static RfcConfigParameters GetParameters(string name)
        {
            RfcConfigParameters parameters = configuration == null ? null : configuration.GetParameters(name);
            if (parameters == null)
            {
                throw new InvalidOperationException(String.Format("No configuration for {0}", name));
            }
            return parameters;
        }

        public static RfcDestination GetDestination(string name)
        {
            GetParameters(name);
            return new RfcDestination();
        }
    }

    public class RfcServerFunctionAttribute : Attribute
    {
        public string Name { get; set; }
        public bool Default { get; set; }
    }

    public interface IRfcStructure
    {
        object GetValue(string name);
    }

    public interface IRfcTable : IEnumerable
    {
    }

    public interface IRfcFunction : IRfcStructure
    {
        void SetValue(string name, object value);
        IRfcTable GetTable(string name);
    }

    public class RfcStructure : Dictionary<string, object>, IRfcStructure
    {
        public object GetValue(string name)
        {
            return this[name];
        }
    }

    public class RfcTable : List<RfcStructure>, IRfcTable
    {
    }

    public class RfcFunction : RfcStructure, IRfcFunction
    {
        public void SetValue(string name, object value)
        {
            this[name] = value;
        }

        public IRfcTable GetTable(string name)
        {
            return (IRfcTable)GetValue(name);
        }

        public override string ToString()
        {
            return JsonSerializer.Serialize<Dictionary<string, object>>(this);
        }
    }

    public class RfcServerContext
    {
    }

    public class RfcSystemAttributes
    {
        public string SystemID { get; set; }
    }

    public class RfcServerContextInfo
    {
        public string FunctionName { get; set; }
        public RfcSystemAttributes SystemAttributes { get; set; }
    }

    public class RfcTID
    {
        public RfcTID(string tid)
        {
            TID = tid;
        }

        public string TID { get; }
    }

    public interface ITransactionIDHandler
    {
        bool CheckTransactionID(RfcServerContextInfo serverContext, RfcTID tid);
        void ConfirmTransactionID(RfcServerContextInfo serverContext, RfcTID tid);
        void Commit(RfcServerContextInfo serverContext, RfcTID tid);
        void Rollback(RfcServerContextInfo serverContext, RfcTID tid);
    }

    public class RfcServerApplicationException : Exception
    {
        public RfcServerApplicationException(string message, Exception inner) : base(message, inner)
        {
        }
    }

    public class RfcServerErrorEventArgs : EventArgs
    {
        public Exception Error { get; set; }
        public RfcServerContextInfo ServerContextInfo { get; set; }
    }

    public delegate void RfcServerErrorEventHandler(object server, RfcServerErrorEventArgs errorEventData);

    public static class RfcServerManager
    {
        public static RfcServer GetServer(string name, Type[] handlers)
        {
            return new RfcServer(name, RfcDestinationManager.GetParameters(name), handlers);
        }

        public static RfcServer GetServer(RfcConfigParameters parameters, Type[] handlers)
        {
            return new RfcServer(parameters["NAME"], parameters, handlers);
        }
    }

    public class RfcServer
    {
        private static readonly List<RfcServer> started = new List<RfcServer>();
        private static HttpListener gateway;
        private readonly RfcConfigParameters parameters;
        private readonly Dictionary<string, MethodInfo> functions = new Dictionary<string, MethodInfo>();

        internal RfcServer(string name, RfcConfigParameters parameters, Type[] handlers)
        {
            Name = name;
            this.parameters = parameters;
            foreach (Type handler in handlers)
            {
                foreach (MethodInfo method in handler.GetMethods())
                {
                    RfcServerFunctionAttribute attribute = method.GetCustomAttribute<RfcServerFunctionAttribute>();
                    if (attribute != null)
                    {
                        // Only Name is read here and the Default flag is ignored, while in SAP NCo
                        // a method marked Default serves every function that no other handler
                        // names.
                        functions[attribute.Name] = method;
                    }
                }
            }
        }

        public string Name { get; }
        public ITransactionIDHandler TransactionIDHandler { get; set; }
        public event RfcServerErrorEventHandler RfcServerError;
        public event RfcServerErrorEventHandler RfcServerApplicationError;

        public void Start()
        {
            lock (started)
            {
                if (gateway == null)
                {
                    gateway = new HttpListener();
                    gateway.Prefixes.Add(String.Format("http://127.0.0.1:{0}/", 3300 + int.Parse(parameters["SYSNR"])));
                    gateway.Start();
                    Task.Run(Listen);
                }
                started.Add(this);
            }
        }

        private static void Listen()
        {
            while (true)
            {
                HttpListenerContext http = gateway.GetContext();
                string answer;
                try
                {
                    RfcFunction function = new RfcFunction();
                    using (StreamReader reader = new StreamReader(http.Request.InputStream))
                    {
                        Read(JsonDocument.Parse(reader.ReadToEnd()).RootElement, function);
                    }
                    answer = Dispatch(function);
                }
                catch (Exception ex)
                {
                    answer = JsonSerializer.Serialize(new Dictionary<string, string> { { "ERROR", ex.Message } });
                }
                byte[] bytes = Encoding.UTF8.GetBytes(answer + "\n");
                http.Response.OutputStream.Write(bytes, 0, bytes.Length);
                http.Response.Close();
            }
        }

        private static RfcStructure Read(JsonElement element, RfcStructure values)
        {
            foreach (JsonProperty property in element.EnumerateObject())
            {
                if (property.Value.ValueKind == JsonValueKind.Array)
                {
                    RfcTable table = new RfcTable();
                    foreach (JsonElement row in property.Value.EnumerateArray())
                    {
                        table.Add(Read(row, new RfcStructure()));
                    }
                    values[property.Name] = table;
                }
                else
                {
                    values[property.Name] = property.Value.ToString();
                }
            }
            return values;
        }

        private static string Dispatch(RfcFunction function)
        {
            string name = function.GetValue("FUNCTION").ToString();
            RfcSystemAttributes caller = new RfcSystemAttributes { SystemID = function.GetValueOrDefault("SYSID") as string };
            RfcServerContextInfo info = new RfcServerContextInfo { FunctionName = name, SystemAttributes = caller };
            RfcServer server;
            lock (started)
            {
                server = started.Find(s => s.functions.ContainsKey(name)) ?? started[0];
            }
            if (!server.functions.ContainsKey(name))
            {
                Exception error = new InvalidOperationException(String.Format("Function {0} is not served", name));
                server.Raise(server.RfcServerError, error, info);
                throw error;
            }
            return server.Call(server.functions[name], function, info);
        }

        private string Call(MethodInfo method, RfcFunction function, RfcServerContextInfo info)
        {
            ITransactionIDHandler handler = TransactionIDHandler;
            string tidText = function.GetValueOrDefault("TID") as string;
            RfcTID tid = tidText == null || handler == null ? null : new RfcTID(tidText);
            if (tid != null && !handler.CheckTransactionID(info, tid))
            {
                return function.ToString();
            }
            try
            {
                method.Invoke(null, BindingFlags.DoNotWrapExceptions, null, new object[] { new RfcServerContext(), function }, null);
                if (tid != null)
                {
                    handler.Commit(info, tid);
                    // Confirm follows Commit at once in this stub, whereas in tRFC the SAP gateway
                    // sends the confirmation as a separate later step after the caller has
                    // committed.
                    handler.ConfirmTransactionID(info, tid);
                }
            }
            catch (Exception ex)
            {
                if (tid != null)
                {
                    handler.Rollback(info, tid);
                }
                Raise(RfcServerApplicationError, new RfcServerApplicationException(ex.Message, ex), info);
                throw;
            }
            return function.ToString();
        }

        private void Raise(RfcServerErrorEventHandler handler, Exception error, RfcServerContextInfo info)
        {
            try
            {
                if (handler != null)
                {
                    handler(this, new RfcServerErrorEventArgs { Error = error, ServerContextInfo = info });
                }
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine(ex.Message);
            }
        }
    }
}
