/*
 * Starts the services once for the whole test run and lets the tests speak SOAP to them.
 * ServerFixture runs setup.sh, launches start.sh with its port, FastCGI port and no-build switch
 * set in the environment, and then polls SystemService's WSDL until it answers. xUnit gives that
 * one fixture to every class in the "db" collection, so those classes share one server and one
 * database and do not run in parallel with each other. Soap wraps arguments in a SOAP 1.1
 * envelope, posts them to the address Url builds, and turns a fault reply into a SoapFault.
 * Dispose sends SIGTERM to the start script's process and waits for it to exit.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Threading;
using System.Linq;
using System.Xml.Linq;
using Xunit;

namespace AccessManager.Tests
{
    /// <summary>
    /// Sets up fresh databases (setup/setup.sh), then starts the services as the README does
    /// (start.sh, without its build) on their own ports, once for the whole run.
    /// </summary>
    public class ServerFixture : IDisposable
    {
        /// <summary>
        /// The port is kept as a string so it can go straight into the environment and into Url.
        /// </summary>
        public const string Port = "18080";
        /// <summary>
        /// Computed once, when the class is first used, by walking up from the test binaries'
        /// folder.
        /// </summary>
        public static readonly string Root = FindRoot();
        /// <summary>
        /// This is the bash process that runs start.sh. Dispose signals it by its process ID.
        /// </summary>
        readonly Process server;

        public ServerFixture()
        {
            // Run throws when setup.sh exits non-zero, so a failed database setup stops the
            // fixture before any service is started.
            Run("bash", Path.Combine(Root, "setup", "setup.sh"));
            // UseShellExecute must be false for the EnvironmentVariables set below to reach the
            // child process.
            var start = new ProcessStartInfo("bash", Path.Combine(Root, "start.sh")) { UseShellExecute = false, RedirectStandardOutput = true };
            start.EnvironmentVariables["AM_PORT"] = Port;
            start.EnvironmentVariables["AM_FASTCGI_PORT"] = "19000";
            start.EnvironmentVariables["AM_NO_BUILD"] = "1";
            server = Process.Start(start);
            // The wait lasts about 90 seconds. Failed attempts 0 to 89 are caught, sleep one
            // second and retry. From i = 90 the filter is false, so the 91st failure propagates
            // and fails the fixture, and with it every test in the collection.
            for (int i = 0; ; i++)
            {
                // Fetching the WSDL serves as the readiness check, because it succeeds only once
                // the service is actually served.
                try { new WebClient().DownloadString(Url("SystemService") + "?wsdl"); break; }
                catch (WebException e) when (i < 90)
                {
                    // An HTTP error reply means the server is up but the page fails, so its body
                    // is printed to stderr for the test log. A refused connection has no Response
                    // and simply waits for the next try.
                    if (e.Response != null) Console.Error.WriteLine(new StreamReader(e.Response.GetResponseStream()).ReadToEnd());
                    Thread.Sleep(1000);
                }
            }
        }

        public void Dispose()
        {
            // The TERM signal goes to the bash process started above. Its exit is then awaited for
            // at most 20 seconds, and Dispose returns whether or not it has exited.
            Process.Start("kill", "-TERM " + server.Id).WaitForExit();
            server.WaitForExit(20000);
        }

        /// <summary>
        /// For AccessService this yields the path /AccessService.asmx on this port of the loopback
        /// address.
        /// </summary>
        public static string Url(string service) => "http://127.0.0.1:" + Port + "/" + service + ".asmx";

        static string FindRoot()
        {
            // Climbs parent folders from the test assembly's base directory until one of them
            // holds AccessManager.sln.
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "AccessManager.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        /// <summary>
        /// Runs a program to completion and fails the caller, with the program's standard error
        /// text, when its exit code is non-zero.
        /// </summary>
        public static void Run(string file, string args)
        {
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true });
            // Standard error is read to the end before WaitForExit, so a process that writes a lot
            // of error output cannot block on a full pipe while this waits.
            string err = p.StandardError.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0) throw new Exception(file + " " + args + " failed: " + err);
        }
    }

    /// <summary>
    /// The name "db" must match the Collection attribute on each test class that shares the
    /// fixture.
    /// </summary>
    [CollectionDefinition("db")]
    public class DbCollection : ICollectionFixture<ServerFixture> { }

    /// <summary>SOAP 1.1 calls to the started services.</summary>
    public static class Soap
    {
        /// <summary>
        /// Access is used for AccessService calls and System for SystemService calls. The two
        /// strings differ only in case, and XNamespace compares the exact string, so they are
        /// distinct namespaces.
        /// </summary>
        public static readonly XNamespace Access = "http://belsanix.com/", System = "http://BelsaNix.com/";
        /// <summary>AgentService's calls follow the IBelsaNixAgent binding: this namespace, an empty SOAPAction.</summary>
        public static readonly XNamespace Agent = "http://www.dalravik.com/BelsaNixAgent.xsd";
        static readonly XNamespace Env = "http://schemas.xmlsoap.org/soap/envelope/";

        /// <summary>Posts the call and returns the element of its response; a SOAP fault throws.</summary>
        public static XElement Call(string service, XNamespace ns, string method, params object[] args)
        {
            // The method element is in ns. Its child elements keep whatever namespace they were
            // built with, so tests can pass both Access-qualified and unqualified children.
            var envelope = new XDocument(new XElement(Env + "Envelope", new XElement(Env + "Body", new XElement(ns + method, args))));
            var web = new WebClient();
            web.Headers["Content-Type"] = "text/xml; charset=utf-8";
            // Every other service gets the namespace URI with the method name appended, in quotes.
            // For example, System with AccessCoreVersion gives the System URI followed directly by
            // AccessCoreVersion.
            web.Headers["SOAPAction"] = ns == Agent ? "\"\"" : "\"" + ns + method + "\"";
            string reply;
            try { reply = web.UploadString(ServerFixture.Url(service), envelope.ToString()); }
            catch (WebException e) when (e.Response != null)
            {
                // Only HTTP errors that carry a body are caught. The body is parsed as a SOAP
                // fault, and its faultstring, looked up without a namespace, becomes the SoapFault
                // message. Connection failures have no Response and propagate as WebException.
                reply = new StreamReader(e.Response.GetResponseStream()).ReadToEnd();
                throw new SoapFault(XDocument.Parse(reply).Descendants("faultstring").First().Value);
            }
            // Returns the method name plus "Response" element in ns, or null when the body holds
            // no such element.
            return XDocument.Parse(reply).Root.Element(Env + "Body").Element(ns + (method + "Response"));
        }

        /// <summary>
        /// Returns the text of the response's first child, which holds the single answer of a
        /// one-value call. A response with no children throws from First.
        /// </summary>
        public static string Result(string service, XNamespace ns, string method, params object[] args)
            => Call(service, ns, method, args).Elements().First().Value;

        /// <summary>
        /// Argument elements for AccessService calls are qualified with Access. SystemJobs builds
        /// its SystemService arguments with the System namespace directly.
        /// </summary>
        public static XElement Arg(string name, object value) => new XElement(Access + name, value);
    }

    /// <summary>
    /// Lets a test assert that the server answered with a fault, as distinct from a transport
    /// error, which stays a WebException.
    /// </summary>
    public class SoapFault : Exception
    {
        public SoapFault(string message) : base(message) { }
    }

    [Collection("db")]
    public class Start
    {
        [Fact]
        public void ServicesAnswerSoapAfterStart()
        {
            // Getting an answer from two services, each through its own namespace, shows that
            // start.sh brought up more than one endpoint.
            Assert.StartsWith("Access Core v", Soap.Result("SystemService", Soap.System, "AccessCoreVersion"));
            Assert.Equal("OK", Soap.Result("AccessService", Soap.Access, "nop", Soap.Arg("terminalID", "T-start")));
        }
    }
}
