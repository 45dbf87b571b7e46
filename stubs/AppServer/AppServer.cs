// Stand-in for the application server behind IKNmSapueWCF, a host that can't be had here. It runs
// under Mono as `mono AppServer.exe PORT`, keeps its data in one in-memory SQLite database for the
// life of the process, and does only what KNmSapue's jobs need of the server.
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Channels;
using System.ServiceModel.Description;
using System.ServiceModel.Dispatcher;
using System.Threading;
using System.Xml;
using Mono.Data.Sqlite;
using KNmSapueBD.ServiceReference;

namespace AppServer
{
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession)]
    public class AppServer : IKNmSapueWCF
    {
        static readonly SqliteConnection db = Open();
        string user;
        object company;

        static SqliteConnection Open()
        {
            var connection = new SqliteConnection("Data Source=:memory:");
            connection.Open();
            return connection;
        }

        static void Main(string[] args)
        {
            var address = "net.tcp://127.0.0.1:" + args[0] + "/" + typeof(IKNmSapueWCF).Name;
            var host = new ServiceHost(typeof(AppServer));
            var endpoint = host.AddServiceEndpoint(typeof(IKNmSapueWCF), new NetTcpBinding(SecurityMode.None), address);
            foreach (var operation in endpoint.Contract.Operations)
            {
                operation.Behaviors.Remove<DataContractSerializerOperationBehavior>();
                operation.Behaviors.Add(new KnownArrays(operation));
            }
            host.Description.Behaviors.Add(new FaultReplies());
            host.Open();
            Console.WriteLine("Listening on " + address);
            Thread.Sleep(Timeout.Infinite);
        }

        // Runs sql with values for its ? placeholders; a query gives its rows, another statement
        // gives {rows affected}.
        static object[] Run(string sql, params object[] values)
        {
            lock (db)
            using (var command = new SqliteCommand(sql, db))
            {
                foreach (var value in values)
                    command.Parameters.Add(new SqliteParameter { Value = value });
                using (var reader = command.ExecuteReader())
                {
                    if (reader.FieldCount == 0)
                        return new object[] { reader.RecordsAffected };
                    var rows = new List<object>();
                    while (reader.Read())
                    {
                        var row = new object[reader.FieldCount];
                        reader.GetValues(row);
                        rows.Add(row.Select(v => v is DBNull ? null : v).ToArray());
                    }
                    return rows.ToArray();
                }
            }
        }

        static object[] FirstColumn(string sql, params object[] values)
        {
            return Run(sql, values).Select(r => ((object[])r)[0]).ToArray();
        }

        static string Table(string name)
        {
            return "\"" + name.Replace("\"", "\"\"") + "\"";
        }

        void LoggedIn()
        {
            if (user == null)
                throw new FaultException("The session is not logged in");
        }

        public int ProgramLogin(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            var name = pDataIN[0] as string;
            pDataOUT = null;
            if (string.IsNullOrEmpty(name))
            {
                pStError = "The user is empty";
                return 1;
            }
            user = name;
            pDataOUT = new object[] { user };
            pStError = "";
            return 0;
        }

        public int EjecutarSQL(object[] pDataIN, out object[] pDataOUT, out string pStError)
        {
            LoggedIn();
            pStError = "";
            try
            {
                pDataOUT = Run((string)pDataIN[0], pDataIN.Skip(1).ToArray());
                return 0;
            }
            catch (SqliteException e)
            {
                pDataOUT = null;
                pStError = e.Message;
                return 1;
            }
        }

        public object AS_GetRecords(string ProviderName, int Count, out int RecsOut, int Options, string CommandText, ref object[] Params, ref object OwnerData)
        {
            LoggedIn();
            var rows = Run(CommandText == "" ? "SELECT * FROM " + Table(ProviderName) : CommandText, Params);
            if (Count >= 0)
                rows = rows.Take(Count).ToArray();
            RecsOut = rows.Length;
            return rows;
        }

        public void AS_Execute(string ProviderName, string CommandText, ref object Params, ref object OwnerData)
        {
            LoggedIn();
            Run(CommandText, Params as object[] ?? new[] { Params });
        }

        public object AS_ApplyUpdates(string ProviderName, object Delta, int MaxErrors, out int ErrorCount, ref object OwnerData)
        {
            LoggedIn();
            ErrorCount = 0;
            var errors = new List<object>();
            foreach (object[] row in (object[])Delta)
            {
                try
                {
                    var marks = string.Join(", ", row.Select(v => "?"));
                    Run("INSERT INTO " + Table(ProviderName) + " VALUES (" + marks + ")", row);
                }
                catch (SqliteException e)
                {
                    ErrorCount++;
                    errors.Add(e.Message);
                    if (MaxErrors >= 0 && ErrorCount > MaxErrors)
                        break;
                }
            }
            return ErrorCount == 0 ? null : errors.ToArray();
        }

        public object AS_GetProviderNames()
        {
            LoggedIn();
            return FirstColumn("SELECT name FROM sqlite_master WHERE type = 'table'");
        }

        public object AS_GetParams(string ProviderName, ref object OwnerData)
        {
            LoggedIn();
            return FirstColumn("SELECT name FROM pragma_table_info(?)", ProviderName);
        }

        public object AS_RowRequest(string ProviderName, object Row, int RequestType, ref object OwnerData)
        {
            LoggedIn();
            return Run("SELECT * FROM " + Table(ProviderName) + " WHERE rowid = ?", Row).FirstOrDefault();
        }

        public object AS_DataRequest(string ProviderName, object[] Data)
        {
            LoggedIn();
            return Data;
        }

        public int Generic(object[] pDataIN, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pDataIN;
            return pDataIN.Length;
        }

        public DateTime BuscarFechaServidor()
        {
            LoggedIn();
            return DateTime.Now;
        }

        public void AsignaEmpresa(object[] pDataIN)
        {
            LoggedIn();
            company = pDataIN[0];
        }

        public void ActualizarSalidas(string pStCodProg)
        {
            LoggedIn();
            Run("CREATE TABLE IF NOT EXISTS salidas (usuario, empresa, programa, fecha)");
            Run("INSERT INTO salidas VALUES (?, ?, ?, ?)", user, company, pStCodProg, DateTime.Now);
        }

        public void BuscarPathProgramaArreglo(object[] pArrPrograma, string pStParams, string pStTipUsua, string pStCodUsua, out object[] pDataOUT)
        {
            LoggedIn();
            pDataOUT = pArrPrograma.Select(code => FirstColumn("SELECT path FROM programas WHERE codigo = ?", code).FirstOrDefault()).ToArray();
        }

        public int GenerarRMT(object[] pDataIN)
        {
            LoggedIn();
            Run("CREATE TABLE IF NOT EXISTS rmt (datos, usuario, empresa)");
            lock (db)
            {
                Run("INSERT INTO rmt VALUES (?, ?, ?)", string.Join("|", pDataIN), user, company);
                return Convert.ToInt32(FirstColumn("SELECT last_insert_rowid()")[0]);
            }
        }
    }

    // Mono hands the contract's ServiceKnownType to no serializer of a synchronous operation, so
    // object[] values inside an object part would not serialize without this.
    class KnownArrays : DataContractSerializerOperationBehavior
    {
        static readonly Type[] known = { typeof(object[]) };

        public KnownArrays(OperationDescription operation) : base(operation) { }

        public override XmlObjectSerializer CreateSerializer(Type type, string name, string ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(known));
        }

        public override XmlObjectSerializer CreateSerializer(Type type, XmlDictionaryString name, XmlDictionaryString ns, IList<Type> knownTypes)
        {
            return new DataContractSerializer(type, name, ns, knownTypes.Concat(known));
        }
    }

    // Every error goes back as a fault with its message; Mono's own faults lack the RelatesTo
    // header, without which the client can't match them to its request.
    class FaultReplies : IErrorHandler, IServiceBehavior
    {
        public bool HandleError(Exception error)
        {
            return true;
        }

        public void ProvideFault(Exception error, MessageVersion version, ref Message fault)
        {
            var messageFault = MessageFault.CreateFault(new FaultCode("Sender"), error.Message);
            fault = Message.CreateMessage(version, messageFault, null);
            fault.Headers.RelatesTo = OperationContext.Current.IncomingMessageHeaders.MessageId;
        }

        public void ApplyDispatchBehavior(ServiceDescription description, ServiceHostBase host)
        {
            foreach (ChannelDispatcher dispatcher in host.ChannelDispatchers)
                dispatcher.ErrorHandlers.Add(this);
        }

        public void AddBindingParameters(ServiceDescription description, ServiceHostBase host, Collection<ServiceEndpoint> endpoints, BindingParameterCollection parameters) { }

        public void Validate(ServiceDescription description, ServiceHostBase host) { }
    }
}
