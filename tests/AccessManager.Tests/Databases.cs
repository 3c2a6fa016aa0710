using System;
using AccessManagerCore;
using Xunit;

namespace AccessManager.Tests
{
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
