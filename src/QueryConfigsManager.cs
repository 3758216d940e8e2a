/*
 * Keeps per-account column layouts for data grids in one XML document held in memory: widget nodes
 * found by a config key, each with column nodes carrying an ID, a sequence number and a width. The
 * singleton's constructor loads the account's file and drops widget nodes whose key contains
 * "diy-", saving if any went. UpdateDataGridColumnConfigs reads or creates a widget node through
 * GetGridDataConfigs, merges stored order and widths into the caller's ColumnConfig array,
 * renumbers it and writes the numbers back. Other methods edit attributes, renumber after a drag,
 * copy widths from registered grids, or copy and remove nodes. Only the constructor,
 * UpdateColumnWidth with an empty key and RemoveAllDiyWidgetNodes write the file.
 */
using Hevo.Util;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Controls.Primitives;
using System.Xml;
using System.IO;
using System.Windows.Controls;

namespace Flight.FutureTrader
{
    /// <summary>
    /// 交易表格配置管理类
    /// </summary>
    public class QueryConfigsManager
    {
        /// <summary>
        /// One static lock guards both singleton creation and most reads and writes of the shared
        /// XML document. C# locks are re-entrant for the owning thread, so the nested calls made
        /// while it is held (AddColumnNode, GetWidgetNode, CreateColumnNode, NewRootXmlDocument) do
        /// not deadlock.
        /// </summary>
        private static object _objLock = new object();

        /// <summary>
        /// Created lazily by Instance and never reset inside this class, so the file path stays
        /// bound to whichever account was current on first access.
        /// </summary>
        private static QueryConfigsManager _queryConfigsManagerInstance;

        /// <summary>
        /// Static and replaced wholesale by NewRootXmlDocument, so any reference to an old document
        /// or its nodes goes stale after a reset. Changes made here reach disk only when one of the
        /// saving methods runs.
        /// </summary>
        private static XmlDocument _xmlDoc = new XmlDocument();

        private string _configFilePath = "";
        //先保存所有打开的widget中Datagrid，便于切换账号的时候保存配置
        private Dictionary<string, Collection<DataGridColumn>> _widgetDataGridDictionary = new Dictionary<string, Collection<DataGridColumn>>();

        /// <summary>
        /// Keys containing "diy-" seen during this session; RemoveAllDiyWidgetNodes uses it to find
        /// which widget nodes to delete. Entries are added by UpdateDataGridColumnConfigs and
        /// AddWidgetNodeFromXml without duplicates.
        /// </summary>
        public List<string> DiyWidgtConfigKeys = new List<string>();

        /// <summary>
        /// 交易表格配置管理类构造方法，登录成功后切换账号构造
        /// </summary>
        private QueryConfigsManager()
        {
            // The account is read once here; it becomes part of the config file path for the life
            // of the singleton.
            string tradeAccount = Ths.Sdk.NewProtocol.CurrentToken.Info.Account;
            _configFilePath = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "users\\" + tradeAccount + "\\personal_center\\Query_DataGrid_Configs.xml");

            // Starting from an empty root means a missing file still leaves a usable document with
            // a declaration and root element.
            NewRootXmlDocument();

            try
            {
                #region 加载交易表格配置文件
                //文件路径是否存在
                if (File.Exists(_configFilePath))
                {
                    // Load replaces the fresh document's content. A malformed file throws and is
                    // handled by the catch below.
                    _xmlDoc.Load(_configFilePath);
                    // Matching nodes are gathered first and removed after the loop, so the node
                    // list being enumerated is not altered while it is walked.
                    List<XmlNode> needRemoveNodeList = new List<XmlNode>();
                    XmlElement root =_xmlDoc.DocumentElement;
                    if (root != null)
                    {
                        XmlNodeList nodeList = root.SelectNodes(QueryDataGridConfigsXmlKeys.WidgetConfigNode);
                        foreach (XmlElement widgetNode in nodeList)
                        {
                            // Contains matches "diy-" anywhere in the key, not only at its start,
                            // so a key such as "x-diy-1" is dropped too.
                            if (widgetNode.GetAttribute(QueryDataGridConfigsXmlKeys.WidgetConfigKeyAttribute).Contains("diy-"))
                            {
                                needRemoveNodeList.Add(widgetNode);
                            }
                        }

                        foreach (XmlNode removeNode in needRemoveNodeList)
                        {
                            root.RemoveChild(removeNode);
                        }

                        // The file is rewritten only when something was removed, so an unchanged
                        // file is left as it was.
                        if (needRemoveNodeList.Count > 0)
                        {
                            _xmlDoc.Save(_configFilePath);
                            needRemoveNodeList.Clear();
                        }
                    }
                    else
                    { 
                        // Without a root element the loaded content is thrown away in favour of an
                        // empty root.
                        NewRootXmlDocument();
                    }                    
                }
                #endregion
            }
            catch (Exception ex)
            {
                // Any load or save failure is only logged; construction still succeeds.
                LogHelper.Trade.LogError("交易表格配置文件加载异常！错误：" + ex.Message);
                // After a failure the in-memory layouts are empty; the file on disk stays until a
                // later save overwrites it with the smaller document.
                NewRootXmlDocument();
            }
        }

        /// <summary>
        /// 交易表格配置管理类单例对象属性
        /// </summary>
        /// <returns>交易表格配置管理类单例对象</returns>
        public static QueryConfigsManager Instance
        {
            get
            {
                // The first check skips the lock once the instance exists.
                if (_queryConfigsManagerInstance == null)
                {
                    lock (_objLock)
                    {
                        // Checked again inside the lock because two threads can both pass the
                        // outer check; only the first to enter creates the instance.
                        if (_queryConfigsManagerInstance == null)
                        {
                            _queryConfigsManagerInstance = new QueryConfigsManager();                            
                        }
                    }
                }
                return _queryConfigsManagerInstance;
            }
        }        

        /// <summary>
        /// 创建一个只有根节点的XML文档
        /// </summary>
        private void NewRootXmlDocument()
        {
            // Re-entrant use of the shared lock lets callers that already hold it reset the
            // document.
            lock (_objLock)
            {
                //创建一个XmlDocument对象，类似于addin.xml这样文件
                _xmlDoc = new XmlDocument();
                // With no resolver, loading does not fetch external DTDs or entities.
                _xmlDoc.XmlResolver = null;
                //XML文档起始声明
                _xmlDoc.AppendChild(_xmlDoc.CreateXmlDeclaration("1.0", "GBK", ""));

                /*先写节点再写属性，创建根节点*/
                XmlElement root = _xmlDoc.CreateElement(QueryDataGridConfigsXmlKeys.RootNode);
                // The root element is the only child besides the declaration, so SelectNodes on it
                // later returns an empty list.
                _xmlDoc.AppendChild(root);
            }                      
        }

        /// <summary>
        /// Appends one new column node to every widget node whose key matches, so duplicated widget
        /// nodes each get a copy. With no root, a fresh root is created and the column is not
        /// added; with no matching widget, nothing happens.
        /// </summary>
        private void AddColumnNode(string widgetConfigKey, ColumnConfigsModel columnNodeConfig)
        {
            lock (_objLock)
            {
                XmlElement root = _xmlDoc.DocumentElement;
                if (root == null)
                {
                    NewRootXmlDocument();
                    return;
                }
                XmlNodeList nodeList = root.SelectNodes(QueryDataGridConfigsXmlKeys.WidgetConfigNode);
                foreach (XmlElement widgetNode in nodeList)
                {
                    if (widgetNode.GetAttribute(QueryDataGridConfigsXmlKeys.WidgetConfigKeyAttribute) == widgetConfigKey)
                    {
                        // The model's sequence number is written as it stands;
                        // UpdateDataGridColumnConfigs later overwrites it through
                        // UpdateAllSequenceNumber.
                        XmlElement columnNode = CreateColumnNode(columnNodeConfig.ID.ToString(), columnNodeConfig.SequenceNumber.ToString(), columnNodeConfig.Width.ToString());
                        widgetNode.AppendChild(columnNode);
                    }
                }
            }
        }

        /// <summary>
        /// 获取组件的配置信息
        /// </summary>
        /// <param name="widgetName">组件名</param>
        /// <param name="widgetConfigKey">组件的配置程序句柄</param>
        /// <param name="columnConfigs">组件列配置信息</param>
        /// <returns>组件配置类实例</returns>
        private GridDataConfigsModel GetGridDataConfigs(string widgetName, string widgetConfigKey, ColumnConfig[] columnConfigs)
        {
            // Returns a model for the first widget node with the key, or, when none exists,
            // appends a new node built from the given columns and returns a model built from the
            // same columns. It returns null when any stored column has an ID or sequence number
            // that is not an integer. It takes no lock itself; its only caller holds it.
            GridDataConfigsModel gridDataConfigs = null;

            XmlElement root = _xmlDoc.DocumentElement;
            if (root == null)
            {
                NewRootXmlDocument();
                // NewRootXmlDocument always appends a root, so root is non-null from here on.
                root = _xmlDoc.DocumentElement;                
            }

            XmlNodeList widgetNodeList = root.SelectNodes(QueryDataGridConfigsXmlKeys.WidgetConfigNode);
            if (widgetNodeList != null)
            {
                // Tracks whether a stored node was found, so the default node is created only when
                // the loop matched nothing.
                bool widgetContainsKey = false;
                foreach (XmlElement widgetNode in widgetNodeList)
                {
                    if (widgetNode.GetAttribute(QueryDataGridConfigsXmlKeys.WidgetConfigKeyAttribute) == widgetConfigKey.ToString())
                    {
                        widgetContainsKey = true;
                        gridDataConfigs = new GridDataConfigsModel();
                        gridDataConfigs.WidgetName = widgetNode.GetAttribute(QueryDataGridConfigsXmlKeys.WidgetNameAttribute);

                        gridDataConfigs.WidgetConfigKey = widgetNode.GetAttribute(QueryDataGridConfigsXmlKeys.WidgetConfigKeyAttribute);
                        gridDataConfigs.WidgetSortColumnID = widgetNode.GetAttribute(QueryDataGridConfigsXmlKeys.WidgetSortColumnIDAttribute);
                        // Only a case-insensitive "true" gives ascending; "True" gives true, while
                        // "1", "yes" or a missing attribute (read as "") give false.
                        gridDataConfigs.WidgetSortDirectionAsceding = widgetNode.GetAttribute(QueryDataGridConfigsXmlKeys.WidgetSortDirectionAscendingAttribute).ToLower() == "true" ? true : false;
                        XmlNodeList columnNodeList = widgetNode.SelectNodes(QueryDataGridConfigsXmlKeys.ColumnConfigNode);
                        foreach (XmlElement columnNode in columnNodeList)
                        {
                            ColumnConfigsModel newColumnConfig = new ColumnConfigsModel();
                            int id;
                            // A column whose ID cannot be parsed rejects the whole widget: the
                            // method returns null and the stored node is left untouched.
                            if (int.TryParse(columnNode.GetAttribute(QueryDataGridConfigsXmlKeys.ColumnIDAttribute), out id))
                            {
                                newColumnConfig.ID = id;
                            }
                            else
                            {
                                return null;
                            }
                            int sequenceNumber;
                            // Same rule as the ID: an unparsable sequence number makes the whole
                            // read return null.
                            if (int.TryParse(columnNode.GetAttribute(QueryDataGridConfigsXmlKeys.ColumnSequenceNumberAttribute), out sequenceNumber))
                            {
                                newColumnConfig.SequenceNumber = sequenceNumber;
                            }
                            else
                            {
                                return null;
                            }
                            int width;
                            // Width is forgiving: "abc" or a missing attribute gives 0 instead of
                            // failing the read.
                            if (int.TryParse(columnNode.GetAttribute(QueryDataGridConfigsXmlKeys.ColumnWidthAttribute), out width))
                            {
                                newColumnConfig.Width = width;
                            }
                            else
                            {
                                newColumnConfig.Width = 0;
                            }
                            gridDataConfigs.ColumnConfigs.Add(newColumnConfig);
                        }
                        // Only the first widget node with this key is read; later duplicates are
                        // ignored.
                        break;
                    }
                }
                if (!widgetContainsKey)
                {
                    // The new node is added to the document in memory only; nothing is saved here.
                    XmlElement widgetNode = GetWidgetNode(widgetName, widgetConfigKey, columnConfigs);                    
                    if (widgetNode != null)
                    {
                        root.AppendChild(widgetNode);
                    }
                    // The returned model is built from the arguments, not read back from the node,
                    // but both apply the same rule for the sequence number, so they agree.
                    gridDataConfigs = CreateWidgetModel(widgetName, widgetConfigKey, columnConfigs);
                }
            }
            else
            {
                XmlElement widgetNode = GetWidgetNode(widgetName, widgetConfigKey, columnConfigs);
                if (widgetNode != null)
                {
                    root.AppendChild(widgetNode);
                }
                gridDataConfigs = CreateWidgetModel(widgetName, widgetConfigKey, columnConfigs);
            }
            return gridDataConfigs;
        }

        /// <summary>
        /// Builds a detached column element with ID, sequence number and width attributes from the
        /// given strings; the caller must append it to a widget node.
        /// </summary>
        private XmlElement CreateColumnNode(string id, string sequenceNumber, string width)
        {
            lock (_objLock)
            {
                //列节点
                XmlElement columnConfigNode = _xmlDoc.CreateElement(QueryDataGridConfigsXmlKeys.ColumnConfigNode);
                //列节点属性
                XmlAttribute idAttribute = _xmlDoc.CreateAttribute(QueryDataGridConfigsXmlKeys.ColumnIDAttribute);
                idAttribute.Value = id;
                columnConfigNode.Attributes.Append(idAttribute);
                XmlAttribute sequenceNumberAttribute = _xmlDoc.CreateAttribute(QueryDataGridConfigsXmlKeys.ColumnSequenceNumberAttribute);
                sequenceNumberAttribute.Value = sequenceNumber;
                columnConfigNode.Attributes.Append(sequenceNumberAttribute);
                XmlAttribute widthAttribute = _xmlDoc.CreateAttribute(QueryDataGridConfigsXmlKeys.ColumnWidthAttribute);
                widthAttribute.Value = width;
                columnConfigNode.Attributes.Append(widthAttribute);
                return columnConfigNode;
            }
        }

        /// <summary>
        /// 获取组件节点
        /// </summary>
        /// <param name="widgetName">组件名</param>
        /// <param name="widgetConfigKey">组件配置程序句柄</param>
        /// <param name="columnConfigs">组件列配置</param>
        /// <returns>组件XML文档节点</returns>
        private XmlElement GetWidgetNode(string widgetName ,string widgetConfigKey, ColumnConfig[] columnConfigs)
        {
            // Builds a detached widget node with key, name, an empty sort column and ascending
            // "True", plus one column node per given column. The caller appends it; columnConfigs
            // must not be null.
            lock (_objLock)
            {
                XmlElement widgetNode = _xmlDoc.CreateElement(QueryDataGridConfigsXmlKeys.WidgetConfigNode);
                XmlAttribute configAttribute = _xmlDoc.CreateAttribute(QueryDataGridConfigsXmlKeys.WidgetConfigKeyAttribute);
                configAttribute.Value = widgetConfigKey;
                widgetNode.Attributes.Append(configAttribute);
                XmlAttribute nameAttribute = _xmlDoc.CreateAttribute(QueryDataGridConfigsXmlKeys.WidgetNameAttribute);
                nameAttribute.Value = widgetName;
                widgetNode.Attributes.Append(nameAttribute);
                XmlAttribute sortColumnIDAttribute = _xmlDoc.CreateAttribute(QueryDataGridConfigsXmlKeys.WidgetSortColumnIDAttribute);
                sortColumnIDAttribute.Value = "";
                widgetNode.Attributes.Append(sortColumnIDAttribute);
                XmlAttribute sortDirectionAscendingAttribute = _xmlDoc.CreateAttribute(QueryDataGridConfigsXmlKeys.WidgetSortDirectionAscendingAttribute);
                // Written as "True"; GetGridDataConfigs lowercases before comparing, so it reads
                // back as ascending.
                sortDirectionAscendingAttribute.Value = "True";
                widgetNode.Attributes.Append(sortDirectionAscendingAttribute);

                foreach (ColumnConfig col in columnConfigs)
                {
                    // A column with no set position (SequenceNumber -1) falls back to its ID: ID 5
                    // with -1 gets 5, while ID 5 with sequence 2 gets 2.
                    int sequenceNumber = col.ID;
                    if (col.SequenceNumber > -1)
                    {
                        sequenceNumber = col.SequenceNumber;
                    }
                    XmlElement columnNode = CreateColumnNode(col.ID.ToString(), sequenceNumber.ToString(), col.Width.ToString());
                    widgetNode.AppendChild(columnNode);
                }
                return widgetNode;
            }
        }

        /// <summary>
        /// 根据列配置信息创建组件配置实例
        /// </summary>
        /// <param name="widgetName">组件名</param>
        /// <param name="widgetConfigKey">组件的配置程序句柄</param>
        /// <param name="columnConfigs">组件列配置信息</param>
        /// <returns>组件配置实例</returns>
        private GridDataConfigsModel CreateWidgetModel(string widgetName ,string widgetConfigKey, ColumnConfig[] columnConfigs)
        {
            // Builds the in-memory model that matches GetWidgetNode's output for the same
            // arguments, without touching the document. The sort column is not assigned here.
            lock (_objLock)
            {
                GridDataConfigsModel gridDataConfigs = new GridDataConfigsModel();
                gridDataConfigs.WidgetConfigKey = widgetConfigKey;
                gridDataConfigs.WidgetName = widgetName;
                gridDataConfigs.WidgetSortDirectionAsceding = true;
                foreach (ColumnConfig col in columnConfigs)
                {
                    // Same fallback as GetWidgetNode: a negative sequence number is replaced by
                    // the column's ID.
                    int sequenceNumber = col.ID;
                    if (col.SequenceNumber > -1)
                    {
                        sequenceNumber = col.SequenceNumber;
                    }
                    ColumnConfigsModel newColumnConfig = new ColumnConfigsModel()
                    {
                        ID = col.ID,
                        SequenceNumber = sequenceNumber,
                        Width = col.Width
                    };
                    gridDataConfigs.ColumnConfigs.Add(newColumnConfig);
                }
                return gridDataConfigs;
            }
        }

        /// <summary>
        /// Sorts the array in place by SequenceNumber, ascending, by comparing each position with
        /// every later one and swapping when out of order. Example: [3,1,2] becomes [1,3,2] after
        /// the first pass, then [1,2,3]. Equal numbers may change relative order.
        /// </summary>
        private void SortConfigColumns(ColumnConfig[] columnConfigs)
        {
            lock (_objLock)
            {
                for (int i = 0; i < columnConfigs.Length; i++)
                {
                    for (int j = i + 1; j < columnConfigs.Length; j++)
                    {
                        // Only a strictly greater number swaps, so equal numbers are left where
                        // the pass finds them.
                        if (columnConfigs[i].SequenceNumber > columnConfigs[j].SequenceNumber)
                        {
                            ColumnConfig temp = columnConfigs[i];
                            columnConfigs[i] = columnConfigs[j];
                            columnConfigs[j] = temp;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Copies each grid column's rendered width into the matching column node of the first
        /// widget node with this key. It takes no lock itself; UpdateColumnWidth calls it while
        /// holding the lock.
        /// </summary>
        private void UpdateColumnWidthAttribute(string widgetConfigKey, Collection<DataGridColumn> columnConfigs)
        {
            XmlElement root = _xmlDoc.DocumentElement;
            if (root == null)
            {
                NewRootXmlDocument();
                root = _xmlDoc.DocumentElement;
            }

            //组件与列布局的存储已经按照组件名组织，不需要再按PageName来组织结构。
            //组件节点
            foreach (XmlElement widgetNode in root.SelectNodes(QueryDataGridConfigsXmlKeys.WidgetConfigNode))
            {
                if (widgetConfigKey == widgetNode.GetAttribute(QueryDataGridConfigsXmlKeys.WidgetConfigKeyAttribute))
                {
                    XmlNodeList columnNodeList = widgetNode.SelectNodes(QueryDataGridConfigsXmlKeys.ColumnConfigNode);
                    foreach (DataGridColumn dataGridColumn in columnConfigs)
                    {
                        // Each column's Header must be a DataGridColumnHeader whose Tag is a
                        // ColumnConfig; otherwise dereferencing tag throws, and UpdateColumnWidth
                        // logs the exception and stops.
                        ColumnConfig tag = (dataGridColumn.Header as DataGridColumnHeader).Tag as ColumnConfig;                        
                        foreach (XmlElement columnNode in columnNodeList)
                        {
                            string id = columnNode.GetAttribute(QueryDataGridConfigsXmlKeys.ColumnIDAttribute);
                            if (id == tag.ID.ToString())
                            {
                                // ActualWidth is rounded to a whole number, so 120.6 is stored as
                                // "121". A grid column with no stored node gets no new node.
                                columnNode.SetAttribute(QueryDataGridConfigsXmlKeys.ColumnWidthAttribute, dataGridColumn.ActualWidth.ToString("F0"));
                                break;
                            }
                        }
                    }
                    // Only the first widget node with this key is updated.
                    break;
                }       
            }
        }
        /// <summary>
        /// Writes each stored column's sequence number from the array entry with the same ID, in
        /// the first widget node with this key. Unlike the other readers it does not create a root
        /// when none exists, and errors are logged rather than thrown.
        /// </summary>
        private void UpdateAllSequenceNumber(string widgetConfigKey, ColumnConfig[] columnConfigs)
        {
            try
            {
                // An empty or null key means nothing to update.
                if (string.IsNullOrEmpty(widgetConfigKey))
                {
                    return;
                }
                XmlElement root = _xmlDoc.DocumentElement;
                if (root == null)
                {
                    return;
                }
                XmlNodeList widgetNodeList = root.SelectNodes(QueryDataGridConfigsXmlKeys.WidgetConfigNode);
                if (widgetNodeList != null)
                {
                    foreach (XmlElement widgetNode in widgetNodeList)
                    {
                        if (widgetNode.GetAttribute(QueryDataGridConfigsXmlKeys.WidgetConfigKeyAttribute) == widgetConfigKey)
                        {
                            XmlNodeList columnNodeList = widgetNode.SelectNodes(QueryDataGridConfigsXmlKeys.ColumnConfigNode);
                            foreach (XmlElement columnNode in columnNodeList)
                            {
                                // A stored column ID that is not in the array is skipped, and
                                // that node keeps its current sequence number.
                                ColumnConfig matchConfig = columnConfigs.FirstOrDefault(x => x.ID.ToString() == columnNode.GetAttribute(QueryDataGridConfigsXmlKeys.ColumnIDAttribute));
                                if (matchConfig == null)
                                {
                                    continue;
                                }
                                // Numbers are written as plain integers, matching what
                                // GetGridDataConfigs parses back.
                                int nodeNumber = matchConfig.SequenceNumber;
                                string nodeNumberString = nodeNumber.ToString();
                                columnNode.SetAttribute(QueryDataGridConfigsXmlKeys.ColumnSequenceNumberAttribute, nodeNumberString);
                            }
                            // Later widget nodes with the same key are left as they were.
                            break;
                        }
                    }
                }                
            }
            catch (Exception ex)
            {
                LogHelper.Quote.LogError("更新整个表格列序号，widgetConfigKey =" + widgetConfigKey + "，错误：" + ex.ToString());
            }
        }

        #region  公开方法位置
        //保存登录前，画图前打开的Datagrid，以免被更改
        public bool AddDataGridInDictionary(string key, Collection<DataGridColumn> gridColumns)
        {
            // The first registration for a key wins; a second call returns false and keeps the
            // earlier collection. The dictionary is not guarded by the lock.
            if (_widgetDataGridDictionary.ContainsKey(key))
            {
                return false;
            }
            _widgetDataGridDictionary.Add(key, gridColumns);
            return true;
        }

        public void RemoveDataGridFromDictionary(string key)
        {
            // Removing a key that is not registered does nothing.
            _widgetDataGridDictionary.Remove(key);
        }

        public void ClearWidgetDataGridDictionary()
        {
            // Drops every registered grid, so UpdateColumnWidth has no widths to copy until grids
            // are registered again.
            _widgetDataGridDictionary.Clear();
        }

        /// <summary>
        /// 查找widget节点，返回字符串类型
        /// </summary>
        /// <param name="widgetConfigKey"></param>
        /// <returns></returns>
        public string GetWidgetNodeXml(string widgetConfigKey)
        {
            // Returns the first matching widget node as markup, in the form AddWidgetNodeFromXml
            // parses, or null when no node matches or the document had no root (which is then
            // recreated).
            lock (_objLock)
            {
                XmlElement root = _xmlDoc.DocumentElement;
                if (root == null)
                {
                    NewRootXmlDocument();
                    return null;
                }
                //组件节点
                XmlNodeList widgetNodes = root.SelectNodes(QueryDataGridConfigsXmlKeys.WidgetConfigNode);
                if (widgetNodes != null)
                {
                    foreach (XmlElement widgetNode in widgetNodes)
                    {
                        if (widgetNode.GetAttribute(QueryDataGridConfigsXmlKeys.WidgetConfigKeyAttribute) == widgetConfigKey)
                        {
                            return widgetNode.OuterXml;
                        }
                    }
                }
                return null;
            }
        }

        /// <summary>
        /// 添加一个新的组件节点
        /// </summary>
        /// <param name="widgetConfigKey">组件配置程序句柄</param>
        /// <param name="outerXml">组件节点XML</param>
        public void AddWidgetNodeFromXml(string widgetConfigKey, string outerXml)
        {
            // Parses the given markup and appends a copy of its root element as a new widget node,
            // with the key attribute replaced by widgetConfigKey. Existing nodes with the same key
            // are not removed, so for a non-"diy-" key a repeated call adds another node while
            // lookups keep using the first. Failures are logged, not thrown.
            try
            {
                lock (_objLock)
                {
                    // Empty markup adds nothing and records no key.
                    if (string .IsNullOrEmpty(outerXml))
                    {
                        return;
                    }
                    // A "diy-" key already recorded is not added again, which keeps one node per
                    // such key. The key is recorded before parsing, so it stays recorded even if
                    // the markup then fails to parse.
                    if (widgetConfigKey.Contains("diy-"))
                    {
                        if (!DiyWidgtConfigKeys.Contains(widgetConfigKey))
                        {
                            DiyWidgtConfigKeys.Add(widgetConfigKey);
                        }
                        else
                        {
                            return;
                        }
                    }
                    XmlDocument doc = new XmlDocument();
                    doc.XmlResolver = null;
                    // Parsed in a separate document with no resolver, so its nodes cannot be
                    // appended to the shared document directly.
                    doc.LoadXml(outerXml);
                    XmlElement widgetNode = _xmlDoc.CreateElement(QueryDataGridConfigsXmlKeys.WidgetConfigNode);
                    //属性_Column
                    widgetNode.InnerXml = doc.DocumentElement.InnerXml;
                    foreach (XmlAttribute attri in doc.DocumentElement.Attributes)
                    {
                        // The key attribute takes the new key only when the source has one; markup
                        // without it yields a node with no key attribute, which no key lookup
                        // finds.
                        if (attri.Name == QueryDataGridConfigsXmlKeys.WidgetConfigKeyAttribute.ToString())
                        {
                            widgetNode.SetAttribute(QueryDataGridConfigsXmlKeys.WidgetConfigKeyAttribute, widgetConfigKey);
                        }
                        else
                        {
                            widgetNode.SetAttribute(attri.Name, attri.Value);
                        }
                    }
                    _xmlDoc.DocumentElement.AppendChild(widgetNode);
                }
            }
            catch (Exception ex)
            {
                LogHelper.Quote.LogError("通过XML插入一个widget组件配置节点，widgetConfigKey=" + widgetConfigKey + "，outerXml=" + outerXml + "，错误：" + ex.ToString());
            }
        }

        /// <summary>
        /// 设置组件节点或列节点的属性
        /// </summary>
        public bool SetValue(
            QueryWidgetName widgetName,
            string widgetConfigKey,
            ConfigNodeName nodeName,
            Dictionary<string, string> attributes,
            string columnID,
            ColumnConfig[] columnConfigs
            )
        {
            // Merges attributes into a widget node (nodeName WidgetConfigNode) or into one of its
            // column nodes (ColumnConfigNode with a non-empty columnID). Returns false for an
            // empty key or on any exception, and true otherwise, even when nothing changed.
            try
            {
                if (!string.IsNullOrEmpty(widgetConfigKey))
                {
                    lock (_objLock)
                    {
                        XmlElement root = _xmlDoc.DocumentElement;
                        if (root == null)
                        {
                            NewRootXmlDocument();
                            root = _xmlDoc.DocumentElement;
                        }
                        // Only the first widget node with the key is changed; every branch below
                        // ends with break.
                        XmlNodeList widgetNodeList = root.SelectNodes(QueryDataGridConfigsXmlKeys.WidgetConfigNode);
                        if (widgetNodeList != null)
                        {
                            bool widgetContainsKey = false;
                            foreach (XmlElement widgetNode in widgetNodeList)
                            {
                                if (widgetNode.GetAttribute(QueryDataGridConfigsXmlKeys.WidgetConfigKeyAttribute) == widgetConfigKey)
                                {
                                    widgetContainsKey = true;
                                    // Comparing the names is the same as comparing the enum
                                    // values.
                                    if (nodeName.ToString() == ConfigNodeName.WidgetConfigNode.ToString())
                                    {
                                        foreach (KeyValuePair<string, string> attri in attributes)
                                        {
                                            // An existing attribute is overwritten only when its
                                            // value differs; a missing one is added, so the result
                                            // is the union of old and given attributes.
                                            if (widgetNode.HasAttribute(attri.Key))
                                            {
                                                if (widgetNode.GetAttribute(attri.Key) != attri.Value)
                                                {
                                                    widgetNode.SetAttribute(attri.Key, attri.Value);
                                                }
                                            }
                                            else
                                            {
                                                XmlAttribute atri = _xmlDoc.CreateAttribute(attri.Key);
                                                atri.Value = attri.Value;
                                                widgetNode.Attributes.Append(atri);
                                            }
                                        }
                                        break;
                                    }
                                    else if (nodeName.ToString() == ConfigNodeName.ColumnConfigNode.ToString() && !string.IsNullOrEmpty(columnID))
                                    {
                                        //列--需要遍历组件节点下所有列节点并且有一个以上的指定列id=columnID的列节点存在
                                        bool hasColumnNode = false;
                                        // The first column node with the given ID receives the
                                        // attributes; later duplicates are not touched.
                                        foreach (XmlElement columnNode in widgetNode.SelectNodes(QueryDataGridConfigsXmlKeys.ColumnConfigNode))
                                        {
                                            if (columnNode.GetAttribute(QueryDataGridConfigsXmlKeys.ColumnIDAttribute) == columnID)
                                            {
                                                hasColumnNode = true;
                                                foreach (KeyValuePair<string, string> attri in attributes)
                                                {
                                                    if (columnNode.HasAttribute(attri.Key))
                                                    {
                                                        if (columnNode.GetAttribute(attri.Key) != attri.Value)
                                                        {
                                                            columnNode.SetAttribute(attri.Key, attri.Value);
                                                        }
                                                    }
                                                    else
                                                    {
                                                        XmlAttribute atri = _xmlDoc.CreateAttribute(attri.Key);
                                                        atri.Value = attri.Value;
                                                        columnNode.Attributes.Append(atri);
                                                    }
                                                }
                                                break;
                                            }
                                        }
                                        // With no column of that ID, a new column node is added
                                        // holding the ID plus every given attribute. If the
                                        // dictionary also contains the ID attribute's name, adding
                                        // a second attribute of that name replaces the first.
                                        if (!hasColumnNode)
                                        {
                                            //不存在列将新建一个且Attribute为列id和attributes中所有k/v，写xml
                                            XmlElement columnConfigNode = _xmlDoc.CreateElement(QueryDataGridConfigsXmlKeys.ColumnConfigNode);

                                            XmlAttribute idAttribute = _xmlDoc.CreateAttribute(QueryDataGridConfigsXmlKeys.ColumnIDAttribute);
                                            idAttribute.Value = columnID;
                                            columnConfigNode.Attributes.Append(idAttribute);

                                            foreach (KeyValuePair<string, string> attri in attributes)
                                            {
                                                XmlAttribute atri = _xmlDoc.CreateAttribute(attri.Key);
                                                atri.Value = attri.Value;
                                                columnConfigNode.Attributes.Append(atri);
                                            }

                                            widgetNode.AppendChild(columnConfigNode);
                                        }
                                        break;
                                    }
                                    else
                                    {
                                        // Any other node name, or a column update with an empty
                                        // columnID, changes nothing and still returns true.
                                        break;
                                    }
                                }
                            }
                            // A missing widget gets a default node built from columnConfigs; the
                            // attribute dictionary is not applied to it, so the caller must call
                            // again to set the values. columnConfigs must not be null here.
                            if (!widgetContainsKey)
                            {
                                //组件节点判断：遍历所有组件节点，如果不存在：新建一个组件节点且attribute是所有k/v,写xml文件
                                XmlElement widgetNode = GetWidgetNode(widgetName.ToString(), widgetConfigKey, columnConfigs);
                                if (widgetNode != null)
                                {
                                    root.AppendChild(widgetNode);
                                }
                            }
                        }
                        else
                        {
                            //组件节点判断：遍历所有组件节点，如果不存在：新建一个组件节点且attribute是所有k/v,写xml文件
                            XmlElement widgetNode = GetWidgetNode(widgetName.ToString(), widgetConfigKey, columnConfigs);
                            // Same default creation as above, used when the node list is
                            // unavailable.
                            if (widgetNode != null)
                            {
                                root.AppendChild(widgetNode);
                            }
                        }                        
                    }
                    // Reached whether or not anything was changed.
                    return true;
                }
                else
                {
                    return false;
                }
            }
            catch (Exception ex)
            {
                LogHelper.Quote.LogError("画线设置属性出错，错误：" + ex.Message + "，堆栈：" + ex.StackTrace);
                return false;
            }
        }

        public enum QueryWidgetName
        {
            CondOrderWidget = 0,
            StopOrderWidget = 1,
            ContractWidget = 2,
            ExecOrderWidget = 3,
            ForQuoteWindow = 4,
            OpenOrderWidget = 5,
            OrderWidget = 6,
            PositionWidget = 7,
            TradeWidget = 8
        }

        public enum ConfigNodeName
        {
            WidgetConfigNode = 0,
            ColumnConfigNode = 1
        }

        /// <summary>
        /// 更新组件中ColumnConfigs配置
        /// </summary>
        /// <param name="widgetName">组件名</param>
        /// <param name="widgetConfigKey">组件配置程序句柄</param>
        /// <param name="columnConfigs">组件列配置信息</param>
        /// <param name="sortColumnID">组件的排序列</param>
        /// <param name="sortDirectionAscending">组件排序的方向标识</param>
        public void UpdateDataGridColumnConfigs(QueryWidgetName widgetName, string widgetConfigKey, ColumnConfig[] columnConfigs, ref string sortColumnID, ref bool sortDirectionAscending)
        {
            // Fits the caller's columns to the stored layout: known columns take stored position
            // and width, unknown columns get a node and a position, the array is reordered in
            // place and renumbered 0..n-1, and the sort settings are returned through the ref
            // arguments. Example: stored 10 at 1 and 11 at 0, array [10, 11, 12 with -1] ends as
            // [11, 10, 12] numbered 0, 1, 2.
            try
            {
                if (!string.IsNullOrEmpty(widgetConfigKey))
                {
                    lock (_objLock)
                    {
                        //如果包含自定义交易表格名，就添加在DiyWidgtConfigKeys中，记录当前范围的key                
                        if (widgetConfigKey.Contains("diy-") && !DiyWidgtConfigKeys.Contains(widgetConfigKey))
                        {
                            // Recording the key lets RemoveAllDiyWidgetNodes delete this widget's
                            // node later.
                            DiyWidgtConfigKeys.Add(widgetConfigKey);
                        }
                        //获取指定组件的配置信息，假如组件在配置文件中没有给其创建一份新的
                        GridDataConfigsModel gridDataConfigs = GetGridDataConfigs(widgetName.ToString(), widgetConfigKey, columnConfigs);
                        // A stored layout that cannot be parsed leaves the array and both ref
                        // arguments untouched.
                        if (gridDataConfigs == null)
                        {
                            return;
                        }

                        // Sort settings come from the stored node, or, for a new node, from the
                        // default model.
                        sortDirectionAscending = gridDataConfigs.WidgetSortDirectionAsceding;
                        sortColumnID = gridDataConfigs.WidgetSortColumnID;

                        //得到配置文件节点，根据结点信息，更新DataGrid信息/更新节点信息
                        List<ColumnConfig> configList = new List<ColumnConfig>();
                        // Every array element is added to configList exactly once, so configList
                        // ends with the same length as the array.
                        for (int i = 0; i < columnConfigs.Length; i++)
                        {
                            bool isExistColumnConfig = false;
                            // The first stored column with the same ID is used.
                            ColumnConfigsModel colConfigFromXml = gridDataConfigs.ColumnConfigs.Find(x => x.ID == columnConfigs[i].ID);
                            if (colConfigFromXml != null)
                            {
                                isExistColumnConfig = true;
                                // ColumnConfig is a reference type, so these writes change the
                                // caller's objects, and configList holds the same objects.
                                columnConfigs[i].SequenceNumber = colConfigFromXml.SequenceNumber;
                                columnConfigs[i].Width = colConfigFromXml.Width;
                                //将ColumnConfigs存起来，后边放顺序
                                if (configList.Count > 0)
                                {
                                    bool isInert = false;
                                    // Scans from the end for the insert point: an entry with the
                                    // same number puts the new one before it, a smaller number
                                    // puts it after. Example: [A 2] and new B 2 gives [B, A]; [A
                                    // 0, C 3] and new B 1 gives [A, B, C].
                                    for (int k = configList.Count - 1; k >= 0; k--)
                                    {
                                        if (configList[k].SequenceNumber == columnConfigs[i].SequenceNumber)
                                        {
                                            isInert = true;
                                            configList.Insert(k, columnConfigs[i]);
                                            break;
                                        }
                                        else if (configList[k].SequenceNumber < columnConfigs[i].SequenceNumber)
                                        {
                                            isInert = true;
                                            configList.Insert(k + 1, columnConfigs[i]);
                                            break;
                                        }
                                    }
                                    // No smaller or equal number was found, so the column goes
                                    // first.
                                    if (!isInert)
                                    {
                                        configList.Insert(0, columnConfigs[i]);
                                    }
                                }
                                else
                                {
                                    configList.Add(columnConfigs[i]);
                                }
                            }
                            if (!isExistColumnConfig)
                            {
                                //内存中合适放置
                                ColumnConfigsModel colConfigsModel = new ColumnConfigsModel();
                                colConfigsModel.ID = columnConfigs[i].ID;
                                if (columnConfigs[i].SequenceNumber < 0)//如果是默认值的情况（-1），不显示的列（主要包括了各种ID）情况才赋值为默认顺序
                                {
                                    // A column with no position (-1) is placed after every column
                                    // already known; a non-negative position is kept as the insert
                                    // index.
                                    columnConfigs[i].SequenceNumber = gridDataConfigs.ColumnConfigs.Count;
                                }
                                colConfigsModel.Width = columnConfigs[i].Width;
                                //内存和XML文档同步
                                gridDataConfigs.ColumnConfigs.Add(colConfigsModel);

                                // The new column node starts with the width from the array; its
                                // sequence number is rewritten by UpdateAllSequenceNumber at the
                                // end.
                                AddColumnNode(widgetConfigKey, colConfigsModel);
                                //将ColumnConfigs存起来，后边再放顺序
                                if (configList.Count > columnConfigs[i].SequenceNumber)
                                {
                                    // A position past the current list length is appended instead.
                                    // Example: position 5 with three entries so far goes to the
                                    // end.
                                    configList.Insert(columnConfigs[i].SequenceNumber, columnConfigs[i]);
                                }
                                else
                                {
                                    configList.Add(columnConfigs[i]);
                                }
                            }
                        }
                        for (int j = 0; j < configList.Count; j++)
                        {
                            // Renumbering by list position makes the numbers contiguous from 0,
                            // and writing the entries back rewrites the whole caller array in the
                            // new order.
                            configList[j].SequenceNumber = j;
                            ColumnConfig temp = configList[j];
                            columnConfigs[j] = temp;
                        }
                        // Stores the renumbered positions so that the file reflects the new order
                        // once it is saved.
                        UpdateAllSequenceNumber(widgetConfigKey, columnConfigs);
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Quote.LogError("更新组件中ColumnConfigs配置，错误：" + ex.Message + "，堆栈：" + ex.StackTrace);                
            }
        }

        /// <summary>
        /// 更新列序号
        /// </summary>
        /// <param name="widgetConfigKey">组件配置程序句柄</param>
        /// <param name="columnConfigs">组件列配置信息</param>
        /// <param name="sequenceNumber">组件列的序号</param>
        /// <param name="oldSequenceNumber">组件列的老的序号</param>
        /// <param name="columnID">列的ID</param>
        public void UpdateColumnSequenceNumber(string widgetConfigKey, ColumnConfig[] columnConfigs, int sequenceNumber, int oldSequenceNumber, int columnID)
        {
            // After a column is dragged from oldSequenceNumber to sequenceNumber, shifts the
            // columns between the two and stores all numbers in the first widget node with the
            // key. The array must be numbered 0..n-1 and contain columnID; otherwise the exception
            // is logged and nothing is written.
            try
            {
                // A drop at the same position changes nothing.
                if(oldSequenceNumber == sequenceNumber)
                {
                    return;
                }
                if (!string.IsNullOrEmpty(widgetConfigKey))
                {
                    lock (_objLock)
                    {
                        XmlElement root = _xmlDoc.DocumentElement;
                        if (root == null)
                        {
                            return;
                        }
                        XmlNodeList widgetNodeList = root.SelectNodes(QueryDataGridConfigsXmlKeys.WidgetConfigNode);
                        if (widgetNodeList != null)
                        {
                            foreach (XmlElement widgetNode in widgetNodeList)
                            {
                                if (widgetNode.GetAttribute(QueryDataGridConfigsXmlKeys.WidgetConfigKeyAttribute) == widgetConfigKey)
                                {
                                    //将拖动的列的序号改变
                                    ColumnConfig[] tempArray = new ColumnConfig[columnConfigs.Length];
                                    // Copying the array keeps the caller's order, but the copy
                                    // holds the same objects, so their SequenceNumber values still
                                    // change.
                                    columnConfigs.CopyTo(tempArray, 0);

                                    // After sorting, an element's index equals its sequence
                                    // number, which the shift loops rely on.
                                    SortConfigColumns(tempArray);

                                    // The moved column is renumbered first; the loops below index
                                    // by position and skip its old position.
                                    tempArray.FirstOrDefault(x => x.ID == columnID).SequenceNumber = sequenceNumber;
                                    if (oldSequenceNumber > sequenceNumber)
                                    {
                                        // Moving left shifts the columns in between right by one.
                                        // Example: [A0,B1,C2,D3], D from 3 to 1: B becomes 2 and C
                                        // becomes 3, giving A0,D1,B2,C3.
                                        for (int i = sequenceNumber; i < oldSequenceNumber; i++)
                                        {
                                            tempArray[i].SequenceNumber += 1;
                                        }
                                    }
                                    if (oldSequenceNumber < sequenceNumber)
                                    {
                                        // Moving right shifts the columns in between left by one.
                                        // Example: [A0,B1,C2,D3], B from 1 to 3: C becomes 1 and D
                                        // becomes 2, giving A0,C1,D2,B3.
                                        for (int j = oldSequenceNumber + 1; j < sequenceNumber + 1; j++)
                                        {
                                            tempArray[j].SequenceNumber -= 1;
                                        }
                                    }
                                    //如果只拖动主表格Header，无法改变Column_SequenceNumber的值，导致保存后出现同样的seq
                                    foreach (XmlElement columnNode in widgetNode.SelectNodes(QueryDataGridConfigsXmlKeys.ColumnConfigNode))
                                    {
                                        // A node with an ID that is not in the array is skipped,
                                        // and it keeps its current sequence number.
                                        ColumnConfig matchConfig = tempArray.FirstOrDefault(x => x.ID.ToString() == columnNode.GetAttribute(QueryDataGridConfigsXmlKeys.ColumnIDAttribute));
                                        if (matchConfig == null)
                                        {
                                            continue;
                                        }
                                        // Each matched node gets the shifted number, so stored
                                        // positions stay unique and contiguous.
                                        int nodeNumber = matchConfig.SequenceNumber;
                                        string nodeNumberString = nodeNumber.ToString();
                                        columnNode.SetAttribute(QueryDataGridConfigsXmlKeys.ColumnSequenceNumberAttribute, nodeNumberString);
                                    }                                    
                                    // Only the first widget node with the key is updated.
                                    break;
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelper.Quote.LogError("更新列序号，widgetConfigKey =" + widgetConfigKey + "，columnID=" + columnID.ToString() + ",错误：" + ex.Message + "，堆栈：" + ex.StackTrace);
            }
        }

        /// <summary>
        /// 更新列宽度
        /// </summary>
        /// <param name="widgetConfigKey">组件配置程序句柄</param>
        public void UpdateColumnWidth(string widgetConfigKey)
        {
            // With an empty key, copies widths from every registered grid, clears the registry and
            // saves the file. With a key, updates only that grid's widths in memory, keeps the
            // registry and does not save. Errors are logged.
            try
            {
                lock (_objLock)
                {
                    //登录前被存储的表格都在关闭程序或者切换账号的时候保存
                    foreach (KeyValuePair<string, Collection<DataGridColumn>> matchPair in _widgetDataGridDictionary)
                    {
                        if (string.IsNullOrEmpty(widgetConfigKey))
                        {
                            UpdateColumnWidthAttribute(matchPair.Key, matchPair.Value);
                        }
                        else
                        {
                            // An unregistered key matches nothing and leaves the document
                            // unchanged.
                            if (matchPair.Key == widgetConfigKey)
                            {
                                UpdateColumnWidthAttribute(matchPair.Key, matchPair.Value);
                                break;
                            }
                        }
                    }
                    if (string.IsNullOrEmpty(widgetConfigKey))
                    {
                        // The registry is cleared before the save, so a failing save still leaves
                        // it empty.
                        _widgetDataGridDictionary.Clear();
                        _xmlDoc.Save(_configFilePath);
                    }                    
                }                
            }
            catch (Exception ex)
            {
                APMLogger.AddTradeExceptionAndLocal(ex, "QueryConfigsManager.UpdateColumnWidth", "更新交易表格宽度出错，错误：" + ex.ToString());
            }
        }
        #endregion

        #region 移除所有自定义交易表格

        /// <summary>
        /// Deletes every widget node whose key was recorded as "diy-" in this session, then saves
        /// the file. Nodes with such keys that were never recorded are not touched.
        /// </summary>
        public void RemoveAllDiyWidgetNodes()
        {
            try
            {
                foreach (string str in DiyWidgtConfigKeys)
                {
                    // Passing false keeps RemoveWidgetNode from removing entries from the list
                    // this loop is walking.
                    RemoveWidgetNode(str, false);
                }
                // The list is emptied only after the loop, once every recorded node has been
                // removed.
                DiyWidgtConfigKeys.Clear();
                _xmlDoc.Save(_configFilePath);
            }
            catch (Exception ex)
            {
                APMLogger.AddTradeExceptionAndLocal(ex, "QueryConfigsManager.RemoveAllDiyWidgetNodes", "清空自定义交易表格配置出错，错误：" + ex.ToString());
            }
        }

        /// <summary>
        /// 移除指定组件节点
        /// </summary>
        /// <param name="widgetConfigKey">组件配置程序句柄</param>
        public void RemoveWidgetNode(string widgetConfigKey, bool needRemove = true)
        {
            // Removes the first widget node with the key, unregisters its grid and, when
            // needRemove is true, forgets the "diy-" key. Nothing is saved here. When no node
            // matches, the registry and key list are left as they are.
            try
            {
                lock (_objLock)
                {
                    XmlElement element = _xmlDoc.DocumentElement;
                    if (element == null)
                    {
                        return;
                    }
                    //组件节点
                    XmlNode needRemoveNode = null;
                    // Only the first match is removed; a later duplicate with the same key stays
                    // and would be found by the next lookup.
                    foreach (XmlElement widgetNode in element.SelectNodes(QueryDataGridConfigsXmlKeys.WidgetConfigNode))
                    {
                        if (widgetConfigKey == widgetNode.GetAttribute(QueryDataGridConfigsXmlKeys.WidgetConfigKeyAttribute))
                        {
                            needRemoveNode = widgetNode;
                            break;
                        }
                    }
                    if (needRemoveNode != null)
                    {
                        element.RemoveChild(needRemoveNode);
                        // The grid is unregistered so UpdateColumnWidth no longer writes widths
                        // for a widget that has no node.
                        if (_widgetDataGridDictionary.ContainsKey(widgetConfigKey))
                        {
                            _widgetDataGridDictionary.Remove(widgetConfigKey);
                        }
                        if (needRemove && DiyWidgtConfigKeys.Contains(widgetConfigKey))
                        {
                            DiyWidgtConfigKeys.Remove(widgetConfigKey);
                        }
                    }
                }

            }
            catch (Exception ex)
            {
                APMLogger.AddTradeExceptionAndLocal(ex, "QueryConfigsManager.RemoveWidgetNode", "移除单个交易表格节点出错，节点key：" + widgetConfigKey + "，错误：" + ex.ToString());
            }
        }

        #endregion
    }
}
