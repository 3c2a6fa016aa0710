/*
 * Exercises SystemService over SOAP against the running server, after placing some data straight
 * into the database through the core DAOs. The tests cover version answers, the maintenance flag's
 * effect on AccessService synchronisation, the account check on the database-connection and
 * listing calls, and remote enrolment storing fingerprint templates. Call wraps Soap.Result with
 * the System namespace. Account builds the userID and password elements that the account-guarded
 * calls take, with admin as the default password. Because the server and database are shared with
 * the other classes of the collection, each test uses its own terminal and user IDs.
 */
using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Xml.Linq;
using AccessManagerCore;
using Xunit;

namespace AccessManager.Tests
{
    [Collection("db")]
    public class SystemJobs
    {
        static readonly XNamespace S = Soap.System;
        static string Call(string method, params object[] args) => Soap.Result("SystemService", S, method, args);
        /// <summary>
        /// With no argument this gives the admin login. Account("wrong") gives a login the server
        /// refuses.
        /// </summary>
        static object[] Account(string password = "admin") => new object[] { new XElement(S + "userID", "admin"), new XElement(S + "password", password) };

        [Fact]
        public void VersionsAreAnswered()
        {
            Assert.StartsWith("Access Server v", Call("AccessVersiom"));
            Assert.StartsWith("Agent Server v", Call("AgentVersion"));
            Assert.StartsWith("Access Core v", Call("AccessCoreVersion"));
            // FlushDBConnection answers Suite. Asking for the core version again straight
            // afterwards checks that the service still answers once its database connection has
            // been flushed.
            Assert.Equal("Suite", Call("FlushDBConnection"));
            Assert.StartsWith("Access Core v", Call("AccessCoreVersion"));
        }

        [Fact]
        public void MaintenanceKeyStopsSyncUntilTurnedOff()
        {
            // The terminal is registered and confirmed, so synchronize has a terminal to report
            // queued changes for.
            Terminals.Register("T-mnt");
            // Saving with true is the form after which synchronize reports USER-ADD, as
            // SynchronizeAnswersWhatIsQueued also checks.
            new UserDAO(nHibernateSession.Instance.SessionFactory).Save(new UserMap { ID = 9301, UserID = "mnt-9301", Active = true }, true);
            // A wrong session key answers NO and leaves maintenance off, which the following
            // synchronize still answering USER-ADD confirms.
            Assert.Equal("NO", Call("SetMaintenance", new XElement(S + "sessionID", "guess"), new XElement(S + "flag", true)));
            Assert.Equal("USER-ADD", Soap.Result("AccessService", Soap.Access, "synchronize", Soap.Arg("terminalID", "T-mnt")));
            try
            {
                // The key is the literal the code compares against.
                Assert.Equal("YES", Call("SetMaintenance", new XElement(S + "sessionID", "MAINTENANCE_KEY_PLACEHOLDER"), new XElement(S + "flag", true)));
                // While maintenance is on, synchronize answers NONE even though a user is queued,
                // and sendLastRID is refused with a SOAP fault.
                Assert.Equal("NONE", Soap.Result("AccessService", Soap.Access, "synchronize", Soap.Arg("terminalID", "T-mnt")));
                Assert.Throws<SoapFault>(() => Soap.Call("AccessService", Soap.Access, "sendLastRID", Soap.Arg("terminalID", "T-mnt"), Soap.Arg("lastid", 5)));
            }
            finally
            {
                // The finally block turns maintenance off even when an assert above fails.
                // Otherwise the flag would stay on in the shared server and change what the other
                // tests of the collection see.
                Call("SetMaintenance", new XElement(S + "sessionID", "MAINTENANCE_KEY_PLACEHOLDER"), new XElement(S + "flag", false));
            }
            // The queued user was not consumed while maintenance was on, so once it is off
            // synchronize reports it again.
            Assert.Equal("USER-ADD", Soap.Result("AccessService", Soap.Access, "synchronize", Soap.Arg("terminalID", "T-mnt")));
        }

        [Fact]
        public void DatabaseConnectionNeedsTheAccountAndNamesThisMachine()
        {
            // appType is placed before the account elements. The answer's first child carries the
            // connection fields that are read by local name below.
            XElement info = Soap.Call("SystemService", S, "DatabaseConnection", new object[] { new XElement(S + "appType", "REMOTEENROLEMENT") }.Concat(Account()).ToArray()).Elements().First();
            Assert.Equal("true", info.Child("hasConnection").Value);
            Assert.Equal("accessmanager", info.Child("DbName").Value);
            // The test process and the server run on the same machine, so the address the server
            // reports equals the one GetIPAddress gives here.
            Assert.Equal(AMWebService.Utility.GetIPAddress(), info.Child("DbServerIP").Value);

            // A wrong password is not a SOAP fault for this call. The reply is an ordinary one,
            // with hasConnection false and a status message.
            XElement refused = Soap.Call("SystemService", S, "DatabaseConnection", new object[] { new XElement(S + "appType", "IDVIDEO") }.Concat(Account("wrong")).ToArray()).Elements().First();
            Assert.Equal("false", refused.Child("hasConnection").Value);
            Assert.Equal("Invalid user/password", refused.Child("StatusMessage").Value);
        }

        [Fact]
        public void AccountListsNeedAValidLogin()
        {
            Terminals.Register("T-fp");
            // The user is stored with a known password so the GetUsers answer can be checked for
            // whether it carries that password.
            new UserDAO(nHibernateSession.Instance.SessionFactory).Save(new UserMap { ID = 9501, UserID = "LIST-9501", Active = true, Password = "4321" }, false);
            Assert.Contains(Soap.Call("SystemService", S, "GetDepartments", Account()).Descendants(), e => e.Name.LocalName == "departmentName" && e.Value == "Default");
            var listed = Soap.Call("SystemService", S, "GetUsers", Account()).Descendants().Where(e => e.Name.LocalName == "User");
            // Single requires exactly one listed User with userID LIST-9501. That user's listing
            // must not include the stored password 4321.
            Assert.DoesNotContain(listed.Single(u => u.Elements().Any(e => e.Name.LocalName == "userID" && e.Value == "LIST-9501")).Elements(), e => e.Name.LocalName == "password" && e.Value == "4321");
            Assert.Contains(Soap.Call("SystemService", S, "GetSystemFPType", Account()).Descendants(), e => e.Value == "FAM");
            // Unlike DatabaseConnection, the listing calls answer a wrong password with a SOAP
            // fault.
            Assert.Throws<SoapFault>(() => Soap.Call("SystemService", S, "GetDepartments", Account("wrong")));
            Assert.Throws<SoapFault>(() => Soap.Call("SystemService", S, "GetUsers", Account("wrong")));
        }

        /// <summary>
        /// Builds a 32 by 32 PNG filled with one colour and returns it as base64, for use as a
        /// fingerprint image.
        /// </summary>
        static string Png(Color c)
        {
            using (var bmp = new Bitmap(32, 32))
            using (var ms = new MemoryStream())
            {
                // The Graphics object is disposed before Save, so drawing has finished when the
                // bitmap is encoded.
                using (var g = Graphics.FromImage(bmp)) g.Clear(c);
                bmp.Save(ms, ImageFormat.Png);
                return Convert.ToBase64String(ms.ToArray());
            }
        }

        [Fact]
        public void RemoteEnrolmentStoresTheFamTemplateAndTheTemplateFromTheImages()
        {
            // The user is stored first. RemoteUserUpdate is then sent for the same id and userID.
            new UserDAO(nHibernateSession.Instance.SessionFactory).Save(new UserMap { ID = 9401, UserID = "ENR-9401", Active = true }, false);
            // There are three fingerprints elements. The first carries the raw bytes 4, 5, 6,
            // which are not an image, and the other two carry real PNGs. The asserts below expect
            // the first stored unchanged as the FAM template and a non-empty FLI template built
            // from the images.
            var user = new XElement(S + "user", new XElement("id", 9401), new XElement("userID", "ENR-9401"), new XElement("cardsn", ""),
                new XElement("status", new XElement("fingerprint", true)),
                new XElement("fingerprints", new XElement("image", Convert.ToBase64String(new byte[] { 4, 5, 6 }))),
                new XElement("fingerprints", new XElement("image", Png(Color.Gray))), new XElement("fingerprints", new XElement("image", Png(Color.White))));
            // The account elements come first and the user element after them.
            Assert.Equal("true", Call("RemoteUserUpdate", Account().Concat(new object[] { user }).ToArray()));

            var dao = new UserDAO(nHibernateSession.Instance.SessionFactory);
            // Single requires exactly one FAM template for the user, equal byte for byte to the
            // one sent.
            Assert.Equal(new byte[] { 4, 5, 6 }, dao.getUserFP("ENR-9401", TERMINAL_FPTYPE.FAM).Single().FPTemplate);
            Assert.NotEmpty(dao.getUserFP("ENR-9401", TERMINAL_FPTYPE.FLI).Single().FPTemplate);
            // On this machine the licence check answers false.
            Assert.Equal("false", Call("CheckIDkitlicense", Account()));
        }
    }
}
