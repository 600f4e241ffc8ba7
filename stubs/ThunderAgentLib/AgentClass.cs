// 迅雷下载代理（Thunder agent COM）的替身，不是真的迅雷：只有程序调用的两个成员。
// AddTask 记下任务的下载地址，CommitTasks2 把记下的地址逐行写到标准输出后清空。
using System;
using System.Collections.Generic;

namespace ThunderAgentLib
{
    public class AgentClass
    {
        private readonly List<string> tasks = new List<string>();

        /// <summary>
        /// fileName, path, comments, referUrl and the three numeric options are all ignored; only
        /// url is kept.
        /// </summary>
        public void AddTask(string url, string fileName, string path, string comments, string referUrl, int startMode, int onlyFromOrigin, int originThreadCount)
        {
            tasks.Add(url);
        }

        public void CommitTasks2(int flag)
        {
            foreach (string url in tasks)
            {
                Console.WriteLine(url);
            }
            tasks.Clear();
        }
    }
}
