using System;
using System.Web.Services;
using System.Web.Services.Protocols;
using System.Xml.Serialization;
using AccessManagerCore;

namespace AMWebService
{
    /// <summary>
    /// The rest of IBelsaNixAgent: a log sent unencrypted, and the agent's sync poll.
    /// </summary>
    public partial class AgentService
    {
        [WebMethod]
        public string log(string magic, Log unencryptedLog)
        {
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            Log.Info("log");

            nHibernateSession nSession = nHibernateSession.Instance;
            EventLogsController controller = new EventLogsController(nSession);
            try
            {
                controller.AddEventPlainLog(magic, unencryptedLog);
            }
            catch (Exception x)
            {
                Log.Error(x.ToString());
                throw new SoapException("log Error:" + x.ToString(), SoapException.ClientFaultCode, Context.Request.Url.AbsoluteUri);
            }
            finally { controller.Dispose(); }
            return "OK";
        }

        /// <summary>
        /// The sync waiting for the registered terminal, as the terminal protocol names it;
        /// "NOTREGISTERED" for a terminal the server does not know.
        /// </summary>
        [WebMethod]
        public string sync(string magic, string registrationID)
        {
            AppDomain.CurrentDomain.SetData("SQLServerCompactEditionUnderWebHosting", true);
            SingletonTerminal terminal = SingletonTerminal.getInstance();
            if (!terminal.IsRegistered(registrationID))
                return "NOTREGISTERED";
            // The name synchronize answers (USER-ADD), not the member's (USERADD).
            syncType sync = terminal.getSync(registrationID);
            var name = (XmlEnumAttribute)Attribute.GetCustomAttribute(typeof(syncType).GetField(sync.ToString()), typeof(XmlEnumAttribute));
            return name == null ? sync.ToString() : name.Name;
        }
    }
}
