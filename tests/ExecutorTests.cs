/*
 * Runs Executor through IUpdate on a fresh temporary copy of the "root" folder from the test
 * output directory, then checks the resulting SQLite database, the topic names in
 * MessagePumpConfig.xml, and the chained messages of thrown exceptions. Each test builds its own
 * root, so no files are shared between tests.
 */
using System;
using System.IO;
using System.Xml;
using ES3000ENT.Framework.InterfaceMP1;
using Microsoft.Data.Sqlite;
using Xunit;

namespace ES3000ENT.Framework.MP1.MPIUpdate.Tests
{
    public class ExecutorTests
    {
        private static string NewRoot()
        {
            // The trailing separator is needed because every path below is built by plain
            // concatenation, such as root + "MPDB.mdb".
            string root = Directory.CreateTempSubdirectory("mp1").FullName + Path.DirectorySeparatorChar;
            foreach (string file in Directory.GetFiles(Path.Combine(AppContext.BaseDirectory, "root")))
            {
                File.Copy(file, root + Path.GetFileName(file));
            }
            return root;
        }

        private static string TopicName(string root, string id)
        {
            XmlDocument xmldoc = new XmlDocument();
            xmldoc.Load(root + "MessagePumpConfig.xml");
            // Assert.Single fails on zero or several matches, so a topic that a rerun added twice
            // is caught here.
            return ((XmlNode)Assert.Single(xmldoc.SelectNodes("/*/TopicIDs/TopicID[ID='" + id + "']/Name"))).InnerText;
        }

        [Fact]
        public void DatabaseJobCreatesQueueUploadedDetail()
        {
            string root = NewRoot();
            IUpdate update = new Executor();
            update.Execute(root);

            using (SqliteConnection conn = new SqliteConnection("Data Source=" + root + "MPDB.mdb"))
            {
                conn.Open();
                SqliteCommand command = conn.CreateCommand();
                command.CommandText = "select count(*) from sqlite_master where type = 'table' and name = 'QueueUploadedDetail'";
                // SQLite returns count(*) as a long, hence 1L.
                Assert.Equal(1L, command.ExecuteScalar());
            }
        }

        [Fact]
        public void ConfigJobAddsMissingTopicsOnceAndRenamesComposeBatch()
        {
            string root = NewRoot();
            IUpdate update = new Executor();
            for (int run = 0; run < 2; run++)
            {
                // An empty file opens as a blank SQLite database, so each run's database job
                // starts clean and only the config update is really repeated.
                File.WriteAllBytes(root + "MPDB.mdb", new byte[0]);
                update.Execute(root);

                Assert.Equal("新组批信息上报", TopicName(root, "INSPComposeBatchMain;1"));
                Assert.Equal("补报组批信息", TopicName(root, "INSPPatchComposeBatchNew;1"));
                Assert.Equal("重新组批信息上报", TopicName(root, "INSPComposeBatch;1"));
            }
        }

        [Fact]
        public void FailuresComeBackAsChainedMessages()
        {
            IUpdate update = new Executor();

            string root = NewRoot();
            // The stub opens read-write without create, so a missing file makes opening fail
            // instead of creating one.
            File.Delete(root + "MPDB.mdb");
            Exception e = Assert.Throws<Exception>(() => update.Execute(root));
            Assert.StartsWith("创建数据库连接时出现异常：不能打开数据库连接：", e.Message);
            Assert.False(File.Exists(root + "MPDB.mdb"));

            root = NewRoot();
            update.Execute(root);
            // A second run on the same database fails, and its message nests the inner errors.
            e = Assert.Throws<Exception>(() => update.Execute(root));
            Assert.StartsWith("创建数据库连接时出现异常：不能打开数据库连接：执行数据库错误：", e.Message);

            root = NewRoot();
            File.Delete(root + "MessagePumpConfig.xml");
            e = Assert.Throws<Exception>(() => update.Execute(root));
            Assert.StartsWith("升级配置文件错误：", e.Message);
        }
    }
}
