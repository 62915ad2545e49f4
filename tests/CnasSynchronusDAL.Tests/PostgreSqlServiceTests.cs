using CnasSynchrousModel;
using Xunit;

namespace CnasSynchronusDAL.Tests
{
    public class PostgreSqlServiceTests
    {
        private readonly PostgreSqlDBService service = new PostgreSqlDBService();

        [Fact]
        public void TestConnect_IsTrueForTheServerAndFalseForAClosedPort()
        {
            DataBaseInfo db = TestSettings.PostgreSql;
            Assert.True(service.TestConnect(db.DBHost, db.DBName, db.DBUser, db.DBPwd, db.DBPort));
            Assert.False(service.TestConnect(TestSettings.ClosedHost, db.DBName, db.DBUser, db.DBPwd, TestSettings.ClosedPort));
        }
    }
}
