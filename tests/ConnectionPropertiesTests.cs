/*
 * Builds connection strings from separate options instead of -connectionstring. It checks, through
 * the failed-connection message, the string each database type produces. It also checks that bad
 * connection options are rejected as argument errors. CheckVersion is the action throughout, and
 * the local CheckVersion helper puts the action and database type in front of the given options.
 */
using System;
using System.Linq;
using Xunit;

namespace DBUtility.Tests
{
    /// <summary>
    /// No SQL Server or Oracle server is reachable here, so a run by options ends in a failed
    /// connection whose message shows the connection string that was built.
    /// </summary>
    public class ConnectionPropertiesTests
    {
        /// <summary>
        /// A new directory for each test instance.
        /// </summary>
        private readonly string _directory = Helpers.NewDirectory();

        [Fact]
        public void TheConnectionStringIsBuiltFromTheOptionsWithThePasswordMasked()
        {
            // Server, instance and port combine as host\instance,port. The password contains a
            // semicolon, so it is quoted in the built string and shown only as asterisks; "pw;rd"
            // must appear nowhere in the output.
            Tuple<int, string> sqlServer = CheckVersion("SQLServer", "-servername=127.0.0.1", "-instancename=INST", "-port=1", "-databasename=db", "-username=sa", "-password=pw;rd", "-applicationname=app", "-connectiontimeout=5");
            Assert.Equal(4, sqlServer.Item1);
            Assert.Contains(@"connection string: Data Source=127.0.0.1\INST,1;Initial Catalog=db;User ID=sa;Password=""********"";Application Name=app;Connect Timeout=5", sqlServer.Item2);
            Assert.DoesNotContain("pw;rd", sqlServer.Item2);

            // With windows authentication, Integrated Security=SSPI replaces user and password.
            // Without -instancename, Data Source is just host,port.
            Tuple<int, string> windows = CheckVersion("SQLServer", "-servername=127.0.0.1", "-port=1", "-authenticationtype=windows", "-connectiontimeout=5");
            Assert.Equal(4, windows.Item1);
            Assert.Contains("connection string: Data Source=127.0.0.1,1;Integrated Security=SSPI;Connect Timeout=5", windows.Item2);

            // For Oracle, host:port in -servername is split into the HOST and PORT of a
            // descriptor, and -instancename becomes the SERVICE_NAME.
            Tuple<int, string> oracle = CheckVersion("Oracle", "-servername=dbhost:1522", "-instancename=ORCL", "-databasename=SCHEMA", "-username=scott", "-password=ti;ger");
            Assert.Equal(4, oracle.Item1);
            Assert.Contains("connection string: Data Source=(DESCRIPTION=(ADDRESS_LIST=(ADDRESS=(PROTOCOL=TCP)(HOST=dbhost)(PORT=1522)))(CONNECT_DATA=(SERVICE_NAME=ORCL)));Persist Security Info=true;User Id=scott;Password=\"********\"", oracle.Item2);
        }

        [Fact]
        public void InvalidConnectionOptionsAreArgumentErrors()
        {
            // Each case breaks one option of an otherwise complete set, so the message can only
            // come from that option.
            AssertArgumentError("Invalid port \"70000\" given for -port", "SQLServer", "-servername=h", "-username=u", "-password=p", "-port=70000");
            AssertArgumentError("Invalid connection timeout \"3601\" given for -connectiontimeout", "SQLServer", "-servername=h", "-username=u", "-password=p", "-connectiontimeout=3601");
            AssertArgumentError("Invalid type \"Kerberos\" given for -authenticationtype", "SQLServer", "-servername=h", "-username=u", "-password=p", "-authenticationtype=Kerberos");
            AssertArgumentError("Missing required option: -username", "SQLServer", "-servername=h", "-password=p");
            // A schema name of 31 characters is one over the limit the message states.
            AssertArgumentError("The schema name given for -databasename is longer than 30 characters.", "Oracle", "-servername=h", "-instancename=i", "-username=u", "-password=p", "-databasename=" + new string('S', 31));
        }

        private void AssertArgumentError(string pMessage, string pType, params string[] pOptions)
        {
            // Every case must exit with 3 and name the rejected option in its message.
            Tuple<int, string> result = CheckVersion(pType, pOptions);
            Assert.Equal(3, result.Item1);
            Assert.Contains(pMessage, result.Item2);
        }

        private Tuple<int, string> CheckVersion(string pType, params string[] pOptions)
        {
            // Puts the action and the database type in front, so callers pass only the connection
            // options.
            return Helpers.Run(_directory, new[] { "-action=CheckVersion", "-databasetype=" + pType }.Concat(pOptions).ToArray());
        }
    }
}
