/*
 * Calls ServerIntegration in-process, as an installer would, against fresh databases.
 * IsDatabaseValid returns true only for the current database here and sets ResultString to the
 * state message. ExceptionOccurred is set for an unreachable server but not for an empty
 * connection string.
 */
using Xunit;

namespace DBUtility.Tests
{
    /// <summary>
    /// Calls ServerIntegration as an installer does, in its own process.
    /// </summary>
    public class ServerIntegrationTests
    {
        private readonly ServerIntegration _serverIntegration = new ServerIntegration();

        [Fact]
        public void IsDatabaseValidTellsACurrentDatabaseFromOthers()
        {
            Assert.True(_serverIntegration.IsDatabaseValid(Helpers.Database("sqlserver", true, false, "2.0.0.0"), DatabaseType.SQLServer));
            Assert.Equal("The database is current: version 2.0.0.0.", _serverIntegration.ResultString);

            Assert.False(_serverIntegration.IsDatabaseValid(Helpers.Database("oracle", true), DatabaseType.Oracle));
            Assert.Equal("The database is older than required: version 0.0.0.0, required version 2.0.0.0.", _serverIntegration.ResultString);
            Assert.False(_serverIntegration.ExceptionOccurred);

            // A server on port 1 cannot be reached, so the call fails through an exception instead
            // of reporting a state.
            Assert.False(_serverIntegration.IsDatabaseValid("Driver={MariaDB Unicode};Server=127.0.0.1;Port=1;Database=none;User=none;Password=none", DatabaseType.SQLServer));
            Assert.True(_serverIntegration.ExceptionOccurred);

            // An empty connection string returns false without being counted as an exception.
            Assert.False(_serverIntegration.IsDatabaseValid(string.Empty, DatabaseType.SQLServer));
            Assert.False(_serverIntegration.ExceptionOccurred);
        }

        [Fact]
        public void TheRequiredVersionIsTheLastUpgradersVersion()
        {
            Assert.Equal("2.0.0.0", _serverIntegration.ResolveRequiredDatabaseVersion());
        }
    }
}
