using System;
using System.Diagnostics;
using System.IO;
using AccessManagerCore;
using Xunit;

namespace AccessManager.Tests
{
    /// <summary>Runs setup/setup.sh once: fresh main and control databases for the whole run.</summary>
    public class DatabaseFixture
    {
        public static readonly string Root = FindRoot();

        public DatabaseFixture()
        {
            Run("bash", Path.Combine(Root, "setup", "setup.sh"));
        }

        static string FindRoot()
        {
            var dir = new DirectoryInfo(AppDomain.CurrentDomain.BaseDirectory);
            while (!File.Exists(Path.Combine(dir.FullName, "AccessManager.sln"))) dir = dir.Parent;
            return dir.FullName;
        }

        public static void Run(string file, string args)
        {
            var p = Process.Start(new ProcessStartInfo(file, args) { UseShellExecute = false, RedirectStandardError = true });
            string err = p.StandardError.ReadToEnd();
            p.WaitForExit();
            if (p.ExitCode != 0) throw new Exception(file + " " + args + " failed: " + err);
        }
    }

    [CollectionDefinition("db")]
    public class DbCollection : ICollectionFixture<DatabaseFixture> { }

    [Collection("db")]
    public class Databases
    {
        [Fact]
        public void UserSavedThroughUserDAOReadsBack()
        {
            var dao = new UserDAO(nHibernateSession.Instance.SessionFactory);
            var user = new UserMap { ID = 9001, UserID = "db-9001", FirstName = "Ada", Active = true };
            user.AddDept(new UserDeptMap(0));
            dao.Save(user, false);

            UserMap back = new UserDAO(nHibernateSession.Instance.SessionFactory).getUser("db-9001");
            Assert.Equal("Ada", back.FirstName);
            Assert.Single(back.UserDeptMap);
        }
    }
}
