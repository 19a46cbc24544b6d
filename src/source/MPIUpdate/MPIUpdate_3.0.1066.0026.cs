/*
 * Upgrades an installation under a given root directory in two steps. First it adds a
 * QueueUploadedDetail table to MPDB.mdb through the Jet OLE DB provider. Then it edits
 * MessagePumpConfig.xml so the TopicIDs list holds the three compose-batch topics. An exception
 * from the database step ends the method before the XML file is touched. The root directory is
 * joined to file names by plain concatenation, so it must end with a path separator.
 */
using System;
using ES3000ENT.Framework.InterfaceMP1;
using System.Data.OleDb;
using System.Xml;

namespace ES3000ENT.Framework.MP1.MPIUpdate
{
    public class Executor : IUpdate
    {
        public Executor() { }
        #region IUpdate 成员

        /// <summary>
        /// Both steps run in order on every call, so a second run finds the table already present
        /// and stops before reaching the XML step.
        /// </summary>
        public void Execute(string rootDirectory)
        {
            try
            {
                // The connection is built outside the inner try, so a malformed connection string
                // surfaces through the outermost catch only.
                OleDbConnection conn = new OleDbConnection("Provider=Microsoft.Jet.OLEDB.4.0; Data Source=" + rootDirectory + @"MPDB.mdb;");
                try
                {
                    conn.Open();
                    try
                    {
                        OleDbCommand command = conn.CreateCommand();
                        command.CommandText = @"create table QueueUploadedDetail (
                                                [ID] varchar(32) not null,
			                                    [Code] varchar(50) null,
			                                    [NodeName] varchar(255) null,
			                                    [EvenName] varchar(255) null,
			                                    [UsedTime] datetime  null,
			                                    constraint [PK_queueUploadedDetail] primary key  ([ID])
		                                        )";
                        // ExecuteNonQuery throws if QueueUploadedDetail already exists, which
                        // sends control through all three catch blocks.
                        command.ExecuteNonQuery();

                    }
                    catch (Exception e)
                    {
                        // Each enclosing catch wraps the message again, so a failed CREATE TABLE
                        // reports all three prefixes, outermost first, and the original stack
                        // trace is lost.
                        throw new Exception("执行数据库错误：" + e.Message);
                    }
                    finally
                    {
                        // Close runs before the rethrow leaves this block, so the connection is
                        // released on both the success and failure paths.
                        conn.Close();
                    }

                }
                catch (Exception e)
                {
                    throw new Exception("不能打开数据库连接：" + e.Message);
                }
            }
            catch (Exception e)
            {
                throw new Exception("创建数据库连接时出现异常：" + e.Message);
            }
            #region 更新配置消息队列ID
            try
            {
                XmlDocument xmldoc = new XmlDocument();
                xmldoc.Load(rootDirectory + "MessagePumpConfig.xml");
                // If TopicIDs is absent the list is empty and all three flags stay false. The
                // later SelectSingleNode("TopicIDs") calls then return null, so AppendChild throws
                // and the final catch reports it.
                XmlNodeList list = xmldoc.DocumentElement.SelectNodes("TopicIDs/TopicID");
                XmlNode nameNode = null;
                XmlNode idNode = null;
                XmlNode nodeLoginInfo = xmldoc.DocumentElement.SelectSingleNode("LoginClew");
                bool isExistNewComposeBatchTopic = false;
                bool isExistPatchComposeBatchTopic = false;
                bool isExistComposeBatchTopic = false;
                foreach (XmlNode node in list)
                {
                    nameNode = node.SelectSingleNode("Name");
                    idNode = node.SelectSingleNode("ID");
                    // An entry missing either child is not counted, so its topic is appended again
                    // as a new entry below.
                    if (nameNode != null && idNode != null)
                    {
                        if (idNode.InnerText == "INSPComposeBatchMain;1") isExistNewComposeBatchTopic = true;
                        if (idNode.InnerText == "INSPPatchComposeBatchNew;1") isExistPatchComposeBatchTopic = true;
                        // An existing entry keeps its ID but gets its display name overwritten
                        // with the same text used when the entry is created, so both paths leave
                        // matching names.
                        if (idNode.InnerText == "INSPComposeBatch;1")
                        {
                            isExistComposeBatchTopic = true;
                            nameNode.InnerText = "重新组批信息上报";
                        }
                    }
                }
                if (!isExistNewComposeBatchTopic)
                {
                    // An empty namespace URI gives unqualified elements, and child order does not
                    // matter to the lookup in the loop above.
                    XmlElement topicIDElement = xmldoc.CreateElement("TopicID", "");
                    idNode = xmldoc.CreateElement("ID", "");
                    idNode.InnerText = "INSPComposeBatchMain;1";
                    nameNode = xmldoc.CreateElement("Name", "");
                    nameNode.InnerText = "新组批信息上报";
                    topicIDElement.AppendChild(idNode);
                    topicIDElement.AppendChild(nameNode);
                    xmldoc.DocumentElement.SelectSingleNode("TopicIDs").AppendChild(topicIDElement);
                }
                if (!isExistPatchComposeBatchTopic)
                {
                    XmlElement topicIDElement2 = xmldoc.CreateElement("TopicID", "");
                    idNode = xmldoc.CreateElement("ID", "");
                    idNode.InnerText = "INSPPatchComposeBatchNew;1";
                    nameNode = xmldoc.CreateElement("Name", "");
                    nameNode.InnerText = "补报组批信息";
                    topicIDElement2.AppendChild(idNode);
                    topicIDElement2.AppendChild(nameNode);
                    xmldoc.DocumentElement.SelectSingleNode("TopicIDs").AppendChild(topicIDElement2);
                }
                if (!isExistComposeBatchTopic)
                {
                    XmlElement topicIDElement3 = xmldoc.CreateElement("TopicID", "");
                    idNode = xmldoc.CreateElement("ID", "");
                    idNode.InnerText = "INSPComposeBatch;1";
                    nameNode = xmldoc.CreateElement("Name", "");
                    nameNode.InnerText = "重新组批信息上报";
                    topicIDElement3.AppendChild(idNode);
                    topicIDElement3.AppendChild(nameNode);
                    xmldoc.DocumentElement.SelectSingleNode("TopicIDs").AppendChild(topicIDElement3);
                }
                // Edits stay in memory until this save, so an exception before it leaves the file
                // unchanged even though the table was already created.
                xmldoc.Save(rootDirectory + "MessagePumpConfig.xml");
            }
            catch (Exception e)
            {
                throw new Exception("升级配置文件错误：" + e.Message);
            }
            #endregion 
        }

        #endregion
    }
}
