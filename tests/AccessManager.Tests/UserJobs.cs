/*
 * Checks how users that one terminal sends through sendUsers reach the other terminals, how they
 * are updated and deleted, and how getID numbers new users after sendLastRID. User builds the SOAP
 * User element every test starts from, with field values derived from the id and an optional
 * fingerprint image. Tests edit single fields of that element before sending it. Results are
 * checked over SOAP with synchronize, getUsers and getDeleteUser, and in the database through
 * UserDAO.
 */
using System;
using System.Linq;
using System.Xml.Linq;
using AccessManagerCore;
using Xunit;
using static AccessManager.Tests.Terminals;

namespace AccessManager.Tests
{
    [Collection("db")]
    public class UserJobs
    {
        /// <summary>
        /// These bytes are compared after a base64 round trip through the server.
        /// </summary>
        static readonly byte[] Template = { 1, 2, 3, 250, 0, 7 };

        /// <summary>
        /// For example, User(501, "U501") gives firstName "First 501" and cardsn "C501". Status
        /// fingerprint is true only when a fingerprint is given. Without one the last argument is
        /// null, which XElement ignores, so no fingerprints element is added.
        /// </summary>
        internal static XElement User(int id, string userID, byte[] fingerprint = null) => new XElement(Soap.Access + "User",
            new XElement("id", id), new XElement("userID", userID), new XElement("firstName", "First " + id),
            new XElement("lastName", "Last"), new XElement("password", "1234"), new XElement("cardsn", "C" + id),
            new XElement("status", new XElement("active", true), new XElement("smartCard", true), new XElement("fingerprint", fingerprint != null),
                new XElement("password", true), new XElement("autoMatch", false)),
            new XElement("adminLevel", "USERADMIN"), new XElement("fingerprintSecurityLevel", "NORMAL"), new XElement("fpgroupid", 0),
            new XElement("groupID", 0), new XElement("departmentID", 0), new XElement("message", "hello"),
            new XElement("expirydate", "1970-01-01T00:00:00"),
            fingerprint == null ? null : new XElement("fingerprints", new XElement("image", Convert.ToBase64String(fingerprint))));

        [Fact]
        public void UsersSentByOneTerminalReachTheOther()
        {
            Terminals.Register("T-u1");
            Terminals.Register("T-u2");
            // User 502 is sent with an empty password and must still arrive, which is checked
            // through its message.
            XElement noPassword = User(502, "U502");
            noPassword.Element("password").Value = "";
            Assert.Equal("OK", Call("sendUsers", Id("T-u1"), Soap.Arg("lastsync", "USER-ADD"),
                Soap.Arg("users", new object[] { User(501, "U501", Template), noPassword })));

            Assert.Equal("USER-ADD", Call("synchronize", Id("T-u2")));
            XElement[] users = Get("getUsers", "T-u2", "USER-ADD");
            XElement u501 = users.Single(u => u.Child("userID").Value == "U501");
            Assert.Equal("First 501", u501.Child("firstName").Value);
            Assert.Equal("USERADMIN", u501.Child("adminLevel").Value);
            Assert.Equal(Template, Convert.FromBase64String(u501.Child("fingerprints").Child("image").Value));
            Assert.Equal("hello", users.Single(u => u.Child("userID").Value == "U502").Child("message").Value);
            // The sending terminal is not handed back its own users.
            Assert.DoesNotContain(Get("getUsers", "T-u1", "USER-ADD"), u => u.Child("userID").Value == "U501");
        }

        [Fact]
        public void UserUpdatedByOneTerminalReachesTheOthers()
        {
            foreach (string t in new[] { "T-up1", "T-up2", "T-up3" }) Terminals.Register(t);
            Call("sendUsers", Id("T-up1"), Sync("USER-ADD"), Soap.Arg("users", new object[] { User(7701, "E701"), User(7702, "E702") }));
            // Draining T-up2 and T-up3 consumes the USER-ADD from the first send, so the update is
            // the only item they have queued afterwards.
            Drain("T-up2");
            Drain("T-up3");
            XElement update = User(7702, "E702");
            update.Element("firstName").Value = "Renamed";
            update.Element("adminLevel").Value = "SUPERADMIN";
            update.Element("status").Element("active").Value = "false";
            update.Element("departmentID").Value = "5";
            // One groupID element is replaced by two, so the update links the user to groups 6 and
            // 7 at once.
            update.Element("groupID").ReplaceWith(new XElement("groupID", 6), new XElement("groupID", 7));
            Assert.Equal("OK", Call("sendUsers", Id("T-up2"), Sync("USER-UPDATE"), Soap.Arg("users", update)));

            UserMap stored = new UserDAO(nHibernateSession.Instance.SessionFactory).getUser("E702");
            Assert.Equal(new object[] { "Renamed", false }, new object[] { stored.FirstName, stored.Active });
            // The update replaces the department link rather than adding to it, so only 5 remains.
            Assert.Equal(new[] { 5 }, stored.UserDeptMap.Select(d => d.DeptID));
            // The groups are sorted because their stored order is not asserted.
            Assert.Equal(new[] { 6, 7 }, stored.UserGroupMap.Select(g => g.GroupID).OrderBy(g => g));
            // The update is queued for every terminal except the sender T-up2, including T-up1,
            // which added the user in the first place. Single requires exactly one queued user.
            foreach (string other in new[] { "T-up1", "T-up3" })
            {
                Assert.Equal("USER-UPDATE", Call("synchronize", Id(other)));
                XElement sent = Get("getUsers", other, "USER-UPDATE").Single();
                Assert.Equal(new[] { "Renamed", "SUPERADMIN" }, new[] { "firstName", "adminLevel" }.Select(f => sent.Child(f).Value));
            }
        }

        [Fact]
        public void DeletedUserIsQueuedForTheOtherTerminal()
        {
            Terminals.Register("T-d1");
            Terminals.Register("T-d2");
            Call("sendUsers", Id("T-d1"), Soap.Arg("lastsync", "USER-ADD"), Soap.Arg("users", User(601, "U601")));
            Assert.Contains(Get("getUsers", "T-d2", "USER-ADD"), u => u.Child("userID").Value == "U601");
            // The whole User element is sent again with lastsync USER-DELETE. The delete is queued
            // for T-d2 only, and the sender's getDeleteUser answers an empty string.
            Assert.Equal("OK", Call("sendUsers", Id("T-d1"), Soap.Arg("lastsync", "USER-DELETE"), Soap.Arg("users", User(601, "U601"))));
            Assert.Equal("U601", Call("getDeleteUser", Id("T-d2")));
            Assert.Equal("", Call("getDeleteUser", Id("T-d1")));
            // After the delete the user is gone from the database.
            Assert.Null(new UserDAO(nHibernateSession.Instance.SessionFactory).getUser("U601"));
        }

        [Fact]
        public void UsersWithoutIdOrWithUnknownDepartmentTakeTheCodesPath()
        {
            Terminals.Register("T-e1");
            var blank = User(801, "");
            var unknownDept = User(802, "U802");
            unknownDept.Element("departmentID").Value = "999";
            Assert.Equal("OK", Call("sendUsers", Id("T-e1"), Soap.Arg("lastsync", "USER-ADD"), Soap.Arg("users", new object[] { blank, unknownDept })));
            var dao = new UserDAO(nHibernateSession.Instance.SessionFactory);
            // No check stops either: the first is stored with an empty user ID, the second keeps its link to department 999.
            Assert.Equal("", dao.RetrieveAll().Single(u => u.ID == 801).UserID);
            Assert.Equal(new[] { 999 }, dao.getUser("U802").UserDeptMap.Select(d => d.DeptID));
        }

        [Fact]
        public void NewUserIdsFollowTheLastRid()
        {
            Terminals.Register("T-rid");
            Call("sendUsers", Id("T-rid"), Soap.Arg("lastsync", "USER-ADD"), Soap.Arg("users", User(701, "U701")));
            // getID for a user that already exists answers -2.
            Assert.Equal("-2", Call("getID", Id("T-rid"), Soap.Arg("userid", "U701")));
            Assert.Equal("OK", Call("sendLastRID", Id("T-rid"), Soap.Arg("lastid", 800)));
            // After the terminal reports 800 as its last record ID, a new user ID gets 801, one
            // past it.
            Assert.Equal("801", Call("getID", Id("T-rid"), Soap.Arg("userid", "U-new")));
        }
    }
}
