using CnasSynchrousModel;
using Xunit;

namespace CnasSynchronusDAL.Tests
{
    public class MySqlServiceTests
    {
        private readonly MySqlDBService service = new MySqlDBService();

        [Fact]
        public void TestConnect_IsTrueForTheServerAndFalseForAClosedPort()
        {
            DataBaseInfo db = TestSettings.MySql;
            Assert.True(service.TestConnect(db.DBHost, db.DBName, db.DBUser, db.DBPwd, db.DBPort));
            Assert.False(service.TestConnect(TestSettings.ClosedHost, db.DBName, db.DBUser, db.DBPwd, TestSettings.ClosedPort));
        }
    }
}
