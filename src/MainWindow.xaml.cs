/*
 * Searches several resource-listing web sites for keywords, shows the hits in one list, and sends
 * a chosen hit's link to the clipboard or to a download client. btSearch_Click starts one
 * background thread for each keyword, site and result page. Each getResult method fetches its page
 * with GetHttpWebRequest and cuts items out with regular expressions. Each item is stored under
 * the shared counter k in mUrl and rSort while the rSort lock is held, then passed to lstDisply
 * through the Dispatcher. searchNo goes up on every search, so threads of an earlier search stop
 * writing, while Header_Click, Cp and CpXL read rows back through their slot numbers.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Text.RegularExpressions;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Net;
using System.IO;
using System.Text;

using ThunderAgentLib;
namespace 资源搜索
{
    /// <summary>
    /// MainWindow.xaml 的交互逻辑
    /// </summary>
    public partial class MainWindow : Window
    {

        /// <summary>
        /// Signature of Cs, so the worker thread running Cp can have the clipboard written on the
        /// UI thread through Dispatcher.Invoke.
        /// </summary>
        delegate void ClipDelegate(string s);
        /// <summary>
        /// Same shape for CsXL, which CpXL invokes on the UI thread.
        /// </summary>
        delegate void ClipDelegateXL(string s);
        /// <summary>
        /// Signature of lstDisply; scrapers pass one row plus their search number through
        /// Dispatcher.Invoke, since list items may only be added on the UI thread.
        /// </summary>
        delegate void LstDelegate(string ID, string NAME, string LARGE, string FILENUM, int NO);

        /// <summary>
        /// Process started by btnSerch_Click; testThunder and btnSerch_Click start it again when it
        /// has exited.
        /// </summary>
        private static Process p;
        /// <summary>
        /// 如果是最小化状态，设置使之正常显示
        /// </summary>
        private const int SW_RESTORE = 9;
        /// <summary>
        /// Win32 calls used by RaiseOtherProcess to restore another process's window and bring it
        /// to the front.
        /// </summary>
        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool SetForegroundWindow(IntPtr hWnd);//激活窗口API

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool ShowWindowAsync(IntPtr hWnd, int nCmdShow);

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern bool IsIconic(IntPtr hWnd);
        /// <summary>
        /// Last used slot in mUrl and rSort. Each row takes ++k, so slots start at 1 and slot 0
        /// stays empty; a row's ID column holds its slot number. Changed only under lock (rSort).
        /// </summary>
        private int k = 0;
        /// <summary>
        /// Running display number (IDS) for rows that reach the list through lstDisply; reset to 0
        /// by btSearch_Click.
        /// </summary>
        private int kp = 0;
        /// <summary>
        /// Number of the current search. Each search adds one; threads of an earlier search then
        /// write and show no more rows.
        /// </summary>
        private int searchNo = 0;
        /// <summary>
        /// Per slot, the hit's link behind one tag digit naming the scraper: 1 getResultCiliy, 2
        /// getResultBtsou8, 3 getResultBtbook, 4 getResultBtcerise, 5 getResultSosobttt. Cp and
        /// CpXL switch on that digit.
        /// </summary>
        private string[] mUrl = new string[100000];
        /// <summary>
        /// Per slot, columns 0 to 4 hold ID, NAME, LARGE, FILENUM and the size in MB text from
        /// sortLarge. Locking this array also guards k, mUrl and the searchNo check.
        /// </summary>
        private string[,] rSort = new string[100000, 6];
        /// <summary>
        /// 链接器
        /// </summary>
        private string XLdownDocment = "";

        public MainWindow()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Runs on the UI thread. IDS follows arrival order while ID stays the mUrl slot, so the
        /// two differ once threads interleave; for example, slot 7 may be the third row shown.
        /// </summary>
        private void lstDisply(string _ID, string _NAME, string _LARGE, string _FILENUM, int _NO)
        {
            // A row found by an earlier search is not shown.
            if (_NO != searchNo) { return; }
            // Cp and CpXL parse this row's ToString, such as "{ ID = 7, IDS = 3, ... }", taking
            // the text between the first "=" and the first ",", so ID has to stay the first
            // property.
            lst.Items.Add(new
            {
                ID = _ID,
                IDS = (++kp).ToString(),
                NAME = _NAME,
                LARGE = _LARGE,
                FILENUM = _FILENUM
            });
        }
        //ciliy搜索
        private void getResultCiliy(object Key)
        {
            // A missing regex match, a failed parse or an index past the end throws here. The
            // empty catch then ends this page's thread quietly and drops the rest of the page.
            try
            {
                string mKey = (string)Key;
                // Key has the form "keyword||page||search number". Without the "||" parts, indexing
                // throws and the outer catch ends the thread with no rows.
                int page = int.Parse(Regex.Split(mKey, @"\|\|", RegexOptions.IgnoreCase)[1].ToString());
                // This search number is compared with searchNo before each row is stored.
                int no = int.Parse(Regex.Split(mKey, @"\|\|")[2]);
                mKey = Regex.Split(mKey, @"\|\|")[0];
                string ID;
                string NAME;
                string LARGE;
                string FILENUM;
                // Keyword and page number go into the path; btSearch_Click asks this site for
                // pages 0 to 9.
                string url = "http://www.ciliy.org/word/" + Uri.EscapeDataString(mKey) + "_" + page.ToString() + ".html";
                string html = GetHttpWebRequest(url);
                // GetHttpWebRequest gives "" on any network or read failure, so a failed page adds
                // no rows.
                if (html == "") { return; }
                // Each <li> element, across line breaks, is one candidate hit.
                MatchCollection mc = Regex.Matches(html, "<li>(.|\\n)*?</li>");
                foreach (Match m in mc)
                {
                    // Items whose first link is "#" are not hits and are skipped.
                    if (Regex.Matches(m.ToString(), "(?<=href=\").*?(?=\")")[0].ToString() == "#") { continue; }
                    LstDelegate lProcess = lstDisply;
                    // The match begins at "_blank"; removing eight characters drops that word and
                    // the two characters after it, leaving the link text.
                    NAME = Regex.Matches(m.ToString(), "(?=_blank).*?(?=</a>)")[0].ToString().Remove(0, 8);
                    // The site-relative href is made absolute and tagged "1"; Cp later fetches
                    // that page to find the actual link.
                    url = "1" + "http://www.ciliy.org" + Regex.Matches(m.ToString(), "(?<=href=\").*?(?=\")")[0].ToString();
                    // Size is the text after "大小: " up to the line end.
                    LARGE = Regex.Matches(m.ToString(), @"(?<=大小: ).*?\s\n")[0].ToString().Trim();
                    FILENUM = Regex.Matches(m.ToString(), "(?<=文件数: ).*?\\s")[0].ToString().Trim();
                    // The stale check, the ++k and the stores sit in one lock, so two threads
                    // never share a slot and no stale row lands after btSearch_Click has reset k.
                    lock (rSort)
                    {
                        // A new search has begun; this thread's rows are stale.
                        if (no != searchNo) { return; }
                        // Example: if k was 41, this row takes slot 42 and its ID is "42".
                        ID = (++k).ToString();
                        mUrl[k] = url;
                        rSort[k, 0] = ID;
                        rSort[k, 1] = NAME;
                        rSort[k, 2] = LARGE;
                        rSort[k, 3] = FILENUM;
                        rSort[k, 4] = sortLarge(LARGE);
                    }
                    // Blocks until the UI thread has handled the row; lstDisply still drops it if
                    // searchNo changed in between.
                    this.Dispatcher.Invoke(
                                    lProcess       //调用中转函数。
                                    , ID, NAME, LARGE, FILENUM, no //这个相当于m.lstDdisply方法的参数
                                    );
                }
            }
            catch { }

        }
        //btbook畅游 
        private void getResultBtbook(object Key)
        {
            try
            {
                string mKey = (string)Key;
                int page = int.Parse(Regex.Split(mKey, @"\|\|", RegexOptions.IgnoreCase)[1].ToString());
                int no = int.Parse(Regex.Split(mKey, @"\|\|")[2]);
                mKey = Regex.Split(mKey, @"\|\|")[0];
                string ID;
                string NAME;
                string LARGE;
                string FILENUM;
                // Keyword and page go into the path; pages 1 to 20 are requested.
                string url = "http://www.btbook.tech/search/" + Uri.EscapeDataString(mKey) + "/" + page.ToString() + "-1.html";
                string html = GetHttpWebRequest(url);
                if (html == "") { return; }
                // One item is the text from "search-item" to the next "download".
                MatchCollection mc = Regex.Matches(html, "search\\-item(.|\\n)*?download");
                foreach (Match m in mc)
                {
                    // Only the text after the first "_blank" is kept; link, title, size and heat
                    // are all read from it.
                    html = Regex.Split(m.ToString(), "_blank")[1];
                    // The first href after "_blank" is the hit's link, tagged "3"; Cp copies it
                    // unchanged.
                    url = "3" + Regex.Matches(html, "(?<=href=\").*?(?=\")")[0].ToString();
                    NAME = Regex.Split(html, "/h3")[0];
                    NAME = Regex.Replace(Regex.Replace(NAME, @"<(.[^>]*)>", ""), @"&[^;]+;", "");//去除所有尖括号内的HTML代码及字符实体
                    // Drops the first two characters and the last one left after tag removal; a
                    // 10-character string keeps its middle 7.
                    NAME = NAME.Substring(2, NAME.Length - 3);
                    // Size text after "文件大小：", with inner tags removed.
                    LARGE = Regex.Replace(Regex.Matches(html, "(?<=文件大小：).*?</span>")[0].ToString().Trim(), @"<(.[^>]*)>", "");
                    // FILENUM here holds the number after "下载热度：".
                    FILENUM = Regex.Replace(Regex.Matches(html, "(?<=下载热度：<b>).*?</b>")[0].ToString().Trim(), @"<(.[^>]*)>", "");
                    LstDelegate lProcess = lstDisply;
                    lock (rSort)
                    {
                        // A new search has begun; this thread's rows are stale.
                        if (no != searchNo) { return; }
                        ID = (++k).ToString();
                        mUrl[k] = url;
                        rSort[k, 0] = ID;
                        rSort[k, 1] = NAME;
                        rSort[k, 2] = LARGE;
                        rSort[k, 3] = FILENUM;
                        rSort[k, 4] = sortLarge(LARGE);
                    }
                    this.Dispatcher.Invoke(
                                    lProcess       //调用中转函数。
                                    , ID, NAME, LARGE, FILENUM, no //这个相当于m.lstDdisply方法的参数
                                    );
                }
            }
            catch { }

        }
        //btsou8搜索
        private void getResultBtsou8(object Key)
        {
            try
            {
                string mKey = (string)Key;
                int page = int.Parse(Regex.Split(mKey, @"\|\|", RegexOptions.IgnoreCase)[1].ToString());
                int no = int.Parse(Regex.Split(mKey, @"\|\|")[2]);
                mKey = Regex.Split(mKey, @"\|\|")[0];
                string ID;
                string NAME;
                string LARGE;
                string FILENUM;
                // Keyword and page go into the path; pages 1 to 20 are requested.
                string url = "http://www.btsou8.net/list/" + Uri.EscapeDataString(mKey) + "/" + page.ToString() + "/time_d";
                string html = GetHttpWebRequest(url);
                if (html == "") { return; }
                MatchCollection mc = Regex.Matches(html, "<li>(.|\\n)*?</li>");
                foreach (Match m in mc)
                {
                    if (Regex.Matches(m.ToString(), "(?<=href=\").*?(?=\")")[0].ToString() == "#") { continue; }
                    NAME = Regex.Matches(m.ToString(), "(?=_blank).*?(?=</a>)")[0].ToString();
                    // Keeps what follows the first '>' of the match, then strips remaining tags.
                    NAME = NAME.Substring(NAME.IndexOf('>') + 1);
                    NAME = Regex.Replace(NAME, @"<(.[^>]*)>", "");
                    // The item's second href is the link, tagged "2"; an item with a single href
                    // throws and ends the thread.
                    url = "2" + Regex.Matches(m.ToString(), "(?<=href=\").*?(?=\")")[1].ToString().Trim();
                    LARGE = Regex.Matches(m.ToString(), "(?<=大小:<span>).*?(?=</span>)")[0].ToString().Trim();
                    // FILENUM here holds the figure after "访问热度:".
                    FILENUM = Regex.Matches(m.ToString(), "(?<=访问热度:<span>).*?(?=</span>)")[0].ToString().Trim();
                    LstDelegate lProcess = lstDisply;
                    lock (rSort)
                    {
                        // A new search has begun; this thread's rows are stale.
                        if (no != searchNo) { return; }
                        ID = (++k).ToString();
                        mUrl[k] = url;
                        rSort[k, 0] = ID;
                        rSort[k, 1] = NAME;
                        rSort[k, 2] = LARGE;
                        rSort[k, 3] = FILENUM;
                        rSort[k, 4] = sortLarge(LARGE);
                    }
                    this.Dispatcher.Invoke(
                                    lProcess       //调用中转函数。
                                    , ID, NAME, LARGE, FILENUM, no //这个相当于m.lstDdisply方法的参数
                                    );
                }
            }
            catch { }

        }
        //btcerise搜索
        private void getResultBtcerise(object Key)
        {
            try
            {
                string mKey = (string)Key;
                int page = int.Parse(Regex.Split(mKey, @"\|\|", RegexOptions.IgnoreCase)[1].ToString());
                int no = int.Parse(Regex.Split(mKey, @"\|\|")[2]);
                mKey = Regex.Split(mKey, @"\|\|")[0];
                string ID = "";
                string NAME = "";
                string LARGE = "";
                string FILENUM = "";
                // Keyword and page are query parameters; pages 1 to 19 are requested.
                string url = "http://www.btcerise.me/search?keyword=" + Uri.EscapeDataString(mKey) + "&p=" + page.ToString();
                string html = GetHttpWebRequest(url);
                if (html == "") { return; }
                // One item is the text from "_blank" to the next "/link".
                MatchCollection mc = Regex.Matches(html, "_blank(.|\\n)*?/link");
                foreach (Match m in mc)
                {
                    NAME = Regex.Matches(m.ToString(), "<h5.*?</h5>")[0].ToString();
                    NAME = Regex.Replace(NAME, @"<(.[^>]*)>", "");
                    url = "4" + Regex.Matches(m.ToString(), "(?<=href=\").*?(?=\")")[0].ToString().Trim();
                    // Of the prop_val spans, the second gives the size and the third FILENUM; an
                    // item with fewer than three throws and ends the thread.
                    LARGE = Regex.Matches(m.ToString(), "(?<=prop_val\">).*?(?=</span>)")[1].ToString().Trim();
                    FILENUM = Regex.Matches(m.ToString(), "(?<=prop_val\">).*?(?=</span>)")[2].ToString().Trim();
                    LstDelegate lProcess = lstDisply;
                    lock (rSort)
                    {
                        // A new search has begun; this thread's rows are stale.
                        if (no != searchNo) { return; }
                        ID = (++k).ToString();
                        mUrl[k] = url;
                        rSort[k, 0] = ID;
                        rSort[k, 1] = NAME;
                        rSort[k, 2] = LARGE;
                        rSort[k, 3] = FILENUM;
                        rSort[k, 4] = sortLarge(LARGE);
                    }
                    this.Dispatcher.Invoke(
                                    lProcess       //调用中转函数。
                                    , ID, NAME, LARGE, FILENUM, no //这个相当于m.lstDdisply方法的参数
                                    );

                }

            }
            catch { }
        }
        //sosobttt搜索
        private void getResultSosobttt(object Key)
        {
            try
            {
                string mKey = (string)Key;
                int page = int.Parse(Regex.Split(mKey, @"\|\|", RegexOptions.IgnoreCase)[1].ToString());
                int no = int.Parse(Regex.Split(mKey, @"\|\|")[2]);
                mKey = Regex.Split(mKey, @"\|\|")[0];
                string ID = "";
                string NAME = "";
                string LARGE = "";
                string FILENUM = "";
                // Keyword and page go into the path; pages 1 to 19 are requested.
                string url = "http://www.sosobttt.com/s/" + Uri.EscapeDataString(mKey) + "/" + page.ToString();
                string html = GetHttpWebRequest(url);
                if (html == "") { return; }
                // One item runs from the quoted word link to the next "/link".
                MatchCollection mc = Regex.Matches(html, "\"link\"(.|\\n)*?/link");
                foreach (Match m in mc)
                {
                    // The name is the text between "nent(" and the next ")"; quotes and plus signs
                    // are removed before it is URL-decoded as UTF-8, then highlight font tags are
                    // dropped.
                    NAME = Regex.Matches(m.ToString(), "(?<=nent\\().*?(?=\\))")[0].ToString();
                    NAME = Regex.Replace(NAME, "[\"\\+]", "");
                    NAME = System.Web.HttpUtility.UrlDecode(NAME, Encoding.UTF8);
                    NAME = NAME.Replace("<fontcolor=\"red\">", "").Replace("</font>", "");
                    url = "5" + Regex.Matches(m.ToString(), "(?<=href=\").*?(?=\")")[0].ToString().Trim();
                    // Size is read from the yellow-box element, FILENUM from the first prop_val
                    // span.
                    LARGE = Regex.Matches(m.ToString(), "(?<=yellow\\-box\">).*?(?=</b)")[0].ToString().Trim();
                    FILENUM = Regex.Matches(m.ToString(), "(?<=prop_val\">).*?(?=</span>)")[0].ToString().Trim();
                    LstDelegate lProcess = lstDisply;
                    lock (rSort)
                    {
                        // A new search has begun; this thread's rows are stale.
                        if (no != searchNo) { return; }
                        ID = (++k).ToString();
                        mUrl[k] = url;
                        rSort[k, 0] = ID;
                        rSort[k, 1] = NAME;
                        rSort[k, 2] = LARGE;
                        rSort[k, 3] = FILENUM;
                        rSort[k, 4] = sortLarge(LARGE);
                    }
                    this.Dispatcher.Invoke(
                                    lProcess       //调用中转函数。
                                    , ID, NAME, LARGE, FILENUM, no //这个相当于m.lstDdisply方法的参数
                                    );

                }

            }
            catch { }
        }
        /// <summary>
        /// Converts size text to megabytes as a string. Example: "2GB" gives "2048" and "512KB"
        /// gives "0.5". The whole leading number counts, so "1.5 GB" gives "1536". Units are
        /// case-sensitive, and an unknown unit gives "".
        /// </summary>
        private string sortLarge(string s)
        {
            try
            {
                string rs = "";
                string number = Regex.Match(s, "[0-9]*(\\.[0-9]+)?").ToString();
                string unit = Regex.Match(s, "[A-Za-z]+").ToString();

                // The unit is the first run of letters, so "3 Bytes" yields unit "Bytes" and gives
                // "", while "1048576 Byte" gives "1".
                switch (unit)
                {
                    case "GB":
                        rs = (double.Parse(number) * 1024).ToString();
                        break;
                    case "KB":
                        rs = (double.Parse(number) / 1024).ToString();
                        break;
                    case "Byte":
                        rs = (double.Parse(number) / 1024 / 1024).ToString();
                        break;
                    case "MB":
                        // MB keeps the parsed number text unchanged, so "700.5MB" gives "700.5".
                        rs = number;
                        break;
                    default:
                        break;
                }
                return rs;
            }
            catch
            {
                // Text that does not start with a digit leaves number empty; double.Parse then throws
                // and the result is "0".
                return "0";
            }

        }
        /// <summary>
        /// A click on any column header re-sorts all rows by size, largest first, whichever column
        /// was clicked; the list is rebuilt from rSort.
        /// </summary>
        private void Header_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                if (e.OriginalSource is GridViewColumnHeader)
                {
                    var wh = (e.OriginalSource as GridViewColumnHeader);
                    var column = wh.Column;
                    if (column != null)
                    {
                        //冒泡排序法  
                        int MaxIndex = k;
                        double sdx = 0;
                        double tdx = 0;
                        string[,] tempSort = new string[1, 6];
                        // Rows i and j swap whenever i's size is larger; this full pass over every
                        // pair leaves sizes in descending order. With sizes [1, 2], i=2 and j=1
                        // swap, giving [2, 1].
                        for (int i = 1; i <= MaxIndex; i++)
                        {
                            for (int j = 1; j <= MaxIndex; j++)
                            {
                                try
                                {
                                    // Text that does not parse, such as "" from an unknown unit,
                                    // counts as 0 MB and sinks to the end.
                                    sdx = double.Parse(rSort[i, 4]);
                                }
                                catch { sdx = 0; }
                                try
                                {
                                    tdx = double.Parse(rSort[j, 4]);
                                }
                                catch { tdx = 0; }
                                if (sdx > tdx)
                                {
                                    // Columns 0 to 4 move together. mUrl stays in place because
                                    // each row carries its slot in column 0, which Cp still uses
                                    // after the sort.
                                    for (int z = 0; z <= 4; z++)
                                    {
                                        tempSort[0, z] = rSort[i, z];
                                        rSort[i, z] = rSort[j, z];
                                        rSort[j, z] = tempSort[0, z];

                                    }
                                }
                            }

                        }
                        lst.Items.Clear();
                        // A local counter renumbers IDS 1 to n in the new order; the field kp is
                        // left as it was for later rows.
                        int kp = 0;
                        for (int i = 1; i <= MaxIndex; i++)
                        {
                            lst.Items.Add(new
                            {
                                ID = rSort[i, 0],
                                IDS = (++kp).ToString(),
                                NAME = rSort[i, 1],
                                LARGE = rSort[i, 2],
                                FILENUM = rSort[i, 3]
                            });
                        }
                        // Rows stored by workers after MaxIndex was read are appended unsorted
                        // after the sorted ones.
                        for (int i = MaxIndex + 1; i <= k; i++)
                        {
                            lst.Items.Add(new
                            {
                                ID = rSort[i, 0],
                                IDS = (++kp).ToString(),
                                NAME = rSort[i, 1],
                                LARGE = rSort[i, 2],
                                FILENUM = rSort[i, 3]
                            });
                        }


                    }
                }
            }
            catch { }
        }
        private void btSearch_Click(object sender, RoutedEventArgs e)
        {

            // IDs restart at 1 so they line up with the mUrl and rSort slots again, and threads of
            // the earlier search stop writing.
            lock (rSort) { searchNo++; k = 0; }
            // kp is touched only on the UI thread, so it needs no lock.
            kp = 0;
            lst.Items.Clear();

            // Split on single spaces; empty pieces from repeated spaces are skipped below.
            string[] mkeyed = Regex.Split(tKey.Text.Trim(), @" ", RegexOptions.IgnoreCase);
            foreach (var mkey in mkeyed)
            {
                if (mkey.Trim() != "")
                {
                    // Per keyword this starts 20 + 19 + 19 + 20 + 10 = 88 background threads,
                    // which do not keep the process alive on exit.
                    for (int i = 1; i <= 20; i++)
                    {
                        Thread da = new Thread(getResultBtbook);
                        da.IsBackground = true;
                        // The argument joins keyword, page and search number with "||", the form
                        // the getResult methods split.
                        da.Start(mkey + "||" + i.ToString() + "||" + searchNo);
                        // The sleeps run on the UI thread to stagger the starts: 20×10 ms plus
                        // 68×20 ms, 1560 ms per keyword during which the window does not respond.
                        Thread.Sleep(10);
                    }
                    for (int i = 1; i < 20; i++)
                    {
                        Thread da = new Thread(getResultBtcerise);
                        da.IsBackground = true;
                        da.Start(mkey + "||" + i.ToString() + "||" + searchNo);
                        Thread.Sleep(20);
                    }
                    for (int i = 1; i < 20; i++)
                    {
                        Thread da = new Thread(getResultSosobttt);
                        da.IsBackground = true;
                        da.Start(mkey + "||" + i.ToString() + "||" + searchNo);
                        Thread.Sleep(20);
                    }
                    for (int i = 1; i <= 20; i++)
                    {
                        Thread da = new Thread(getResultBtsou8);
                        da.IsBackground = true;
                        da.Start(mkey + "||" + i.ToString() + "||" + searchNo);
                        Thread.Sleep(20);
                    }
                    // This site's pages are counted from 0.
                    for (int i = 0; i < 10; i++)
                    {
                        Thread da = new Thread(getResultCiliy);
                        da.IsBackground = true;
                        da.Start(mkey + "||" + i.ToString() + "||" + searchNo);
                        Thread.Sleep(20);
                    }
                }
            }
        }

        private void XLXZ_Click(object sender, RoutedEventArgs e)
        {
            // With no row selected there is no slot to look up.
            if (lst.SelectedIndex == -1) { return; }
            try
            {
                // Makes sure the download client is running before the task is sent.
                testThunder();
                Thread da = new Thread(CpXL);
                da.IsBackground = true;
                // The worker gets the row's ToString, and CpXL parses the ID out of it.
                da.Start(lst.SelectedItem.ToString());
            }
            catch { }
        }
        private void FZCL_Click(object sender, RoutedEventArgs e)
        {
            if (lst.SelectedIndex == -1) { return; }
            try
            {
                Thread da = new Thread(Cp);
                da.IsBackground = true;
                // The copy runs off the UI thread because a tag-1 hit needs a page fetch; the
                // clipboard write comes back to the UI thread in Cs.
                da.Start(lst.SelectedItem.ToString());
            }
            catch { }
        }
        private void testThunder()
        {
            // A running process with the client's name is handed to RaiseOtherProcess and nothing
            // else happens.
            Process[] ps = Process.GetProcesses();
            for (int i = 0; i <= ps.Length - 1; i++)
            {
                if (ps[i].ProcessName == "Thunder") { RaiseOtherProcess(ps[i]); return; }
            }
            if (p == null)
            {
                // If no client runs and btnSerch_Click never set p, a task with an empty address
                // is committed through AgentClass.
                AgentClass at = new AgentClass();
                at.AddTask("", "", "", "", "", 1, 0, 5);
                at.CommitTasks2(1);
            }
            else
            {
                if (p.HasExited) { p.Start(); }
            }



        }
        /// <summary>
        /// Runs on the UI thread through Dispatcher.Invoke: WPF clipboard calls need an STA thread,
        /// and threads made with new Thread are not STA by default.
        /// </summary>
        private void Cs(string s)
        {
            Clipboard.Clear();
            Clipboard.SetDataObject(s);
        }
        private void Cp(object t)
        {
            try
            {
                // Takes the text between the first "=" and the first "," of the row text, the ID;
                // "{ ID = 42, IDS = 3, ... }" yields 42 and so mUrl[42].
                string urls = mUrl[int.Parse(Regex.Matches(t.ToString(), "(?<=\\=).*?(?=,)")[0].ToString().Trim())];
                // First character is the scraper tag, the rest is the stored link. An empty slot
                // leaves urls null, so Substring throws and nothing is copied.
                string urlh = urls.Substring(0, 1);
                string urlt = urls.Substring(1);
                string urlb = "";
                ClipDelegate lProcess = Cs;
                switch (urlh)
                {
                    case "1":
                        // For tag 1 the stored link is a detail page; it is fetched and the
                        // textarea content is taken, from after the first ">" following "select"
                        // up to "</textarea>".
                        urlb = GetHttpWebRequest(urlt);
                        urlb = Regex.Matches(urlb, "(?=select).*?(?=</textarea>)")[0].ToString();
                        urlb = urlb.Substring(urlb.IndexOf(">") + 1);
                        this.Dispatcher.Invoke(lProcess, urlb);
                        break;
                    case "2":
                        // Tags 2 to 5 copy the stored link as is; any other tag copies nothing.
                        this.Dispatcher.Invoke(lProcess, urlt); break;
                    case "3":
                        this.Dispatcher.Invoke(lProcess, urlt); break;
                    case "4":
                        this.Dispatcher.Invoke(lProcess, urlt); break;
                    case "5":
                        this.Dispatcher.Invoke(lProcess, urlt); break;
                    default:
                        break;
                }

            }
            catch { }
        }
        /// <summary>
        /// Runs on the UI thread; adds one task for the link through AgentClass and commits it.
        /// </summary>
        private void CsXL(string s)
        {

            AgentClass at = new AgentClass();
            at.AddTask(s, "", "", "", "", 1, 0, 5);
            at.CommitTasks2(1);
        }
        private void CpXL(object t)
        {
            try
            {
                // Same slot lookup and tag split as Cp, but the link goes to CsXL instead of the
                // clipboard.
                string urls = mUrl[int.Parse(Regex.Matches(t.ToString(), "(?<=\\=).*?(?=,)")[0].ToString().Trim())];
                string urlh = urls.Substring(0, 1);
                string urlt = urls.Substring(1);
                string urlb = "";
                ClipDelegateXL lProcess = CsXL;
                switch (urlh)
                {
                    case "1":
                        urlb = GetHttpWebRequest(urlt);
                        urlb = Regex.Matches(urlb, "(?=select).*?(?=</textarea>)")[0].ToString();
                        urlb = urlb.Substring(urlb.IndexOf(">") + 1);
                        this.Dispatcher.Invoke(lProcess, urlb);
                        break;
                    case "2":
                        // Tag 2 first shows the link in a message box; this blocks the worker
                        // thread until it is closed, then the task is sent.
                        MessageBox.Show(urlt); this.Dispatcher.Invoke(lProcess, urlt); break;
                    case "3":
                        this.Dispatcher.Invoke(lProcess, urlt); break;
                    case "4":
                        this.Dispatcher.Invoke(lProcess, urlt); break;
                    case "5":
                        this.Dispatcher.Invoke(lProcess, urlt); break;
                    default:
                        break;
                }

            }
            catch { }
        }
        /// <summary>
        /// Blocking GET with fixed browser-like headers; the body is read as UTF-8 whatever the
        /// response declares. Any failure, including an HTTP error status, which GetResponse throws
        /// as WebException, gives "".
        /// </summary>
        private string GetHttpWebRequest(string url)
        {
            try
            {
                Uri httpURL = new Uri(url);
                HttpWebRequest httpReq = (HttpWebRequest)HttpWebRequest.Create(httpURL);
                httpReq.UserAgent = "User-Agent:Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705";
                httpReq.Accept = "*/*";
                httpReq.KeepAlive = true;
                httpReq.Headers.Add("Accept-Language", "zh-cn,en-us;q=0.5");
                HttpWebResponse myResp = (HttpWebResponse)httpReq.GetResponse();
                Stream respStream = myResp.GetResponseStream();
                StreamReader respStreamReader = new StreamReader(respStream, Encoding.GetEncoding("utf-8"));
                string html = respStreamReader.ReadToEnd();

                respStreamReader.Close();
                respStream.Close();
                myResp.Close();
                return html;
            }
            catch
            {
                return "";
            }
        }
        /// <summary>
        /// Same request as GetHttpWebRequest, but takes an object so it can be a thread start, and
        /// leaves the body in XLdownDocment, or "" on failure.
        /// </summary>
        private void GetHttpWebRequestXL(object url)
        {
            try
            {
                Uri httpURL = new Uri((string)url);
                HttpWebRequest httpReq = (HttpWebRequest)HttpWebRequest.Create(httpURL);
                httpReq.UserAgent = "User-Agent:Mozilla/4.0 (compatible; MSIE 6.0; Windows NT 5.2; .NET CLR 1.0.3705";
                httpReq.Accept = "*/*";
                httpReq.KeepAlive = true;
                httpReq.Headers.Add("Accept-Language", "zh-cn,en-us;q=0.5");
                HttpWebResponse myResp = (HttpWebResponse)httpReq.GetResponse();
                Stream respStream = myResp.GetResponseStream();
                StreamReader respStreamReader = new StreamReader(respStream, Encoding.GetEncoding("utf-8"));
                string html = respStreamReader.ReadToEnd();
                respStreamReader.Close();
                respStream.Close();
                myResp.Close();
                XLdownDocment = html;
            }
            catch { XLdownDocment = ""; }
        }

        private void tKey_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Return)//回车键
            {
                // btSearch_Click does not read its arguments, so the nulls do not affect it.
                btSearch_Click(null, null);//执行查询
            }
        }

        private void btnClose_Click(object sender, RoutedEventArgs e)
        {
            this.Hide();
            // Exit ends the process at once, which also stops any search threads still running.
            System.Environment.Exit(0);
        }

        private void btnMin_Click(object sender, RoutedEventArgs e)
        {
            this.WindowState = System.Windows.WindowState.Minimized;
        }

        private void Grid_MouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // Lets the window be dragged by the grid; DragMove needs the left button down, which
            // this event ensures.
            DragMove();
        }

        private void btnSerch_Click(object sender, RoutedEventArgs e)
        {
            //判断进程
            Process[] ps = Process.GetProcesses();
            for (int i = 0; i <= ps.Length - 1; i++)
            {
                // With the client running, RaiseOtherProcess is called and a fixed magnet link is
                // put on the clipboard, kept after this program exits because of the true
                // argument.
                if (ps[i].ProcessName == "Thunder") { RaiseOtherProcess(ps[i]); Clipboard.SetDataObject(@"magnet:?xt=urn:btih:ecd144f82302aecee5e0af58b42615c9961242f4", true); return; }
            }
            if (p == null)
            {
                // Otherwise the client is started by file name and kept in p, so later calls can
                // start it again once it has exited.
                p = new Process();
                p.StartInfo.FileName = "Thunder.exe";
                p.Start();
            }
            else
            {
                if (p.HasExited) { p.Start(); }
            }
            // StartInfo is read when Start runs, so this window style applies only to later starts
            // of p.
            p.StartInfo.WindowStyle = ProcessWindowStyle.Normal;



        }
        /// <summary>
        /// 显示该进程已有的窗口
        /// </summary>
        /// <param name="proc"></param>
        public void RaiseOtherProcess(Process proc)
        {
            // The passed process is replaced by the current one; the loop then brings forward the
            // first other process running under this application's own process name.
            proc = Process.GetCurrentProcess();

            //遍历系统中进程名相同的进程
            foreach (Process p in Process.GetProcessesByName(Process.GetCurrentProcess().ProcessName))
            {
                //过滤掉当前进程
                if (proc.Id == p.Id) continue;
                //获取进程句柄
                IntPtr hWnd = p.MainWindowHandle;
                // A minimized window is restored before it is brought to the front.
                if (IsIconic(hWnd))
                {
                    ShowWindowAsync(hWnd, SW_RESTORE);
                }

                SetForegroundWindow(hWnd);
                // Only the first matching process is raised.
                break;
            }

        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void btSort_Click(object sender, RoutedEventArgs e)
        {
            // Sorts the shown rows by the LARGE text, not by the MB value in rSort, so "10 GB"
            // comes before "9 MB".
            this.lst.Items.SortDescriptions.Add(new SortDescription("LARGE", ListSortDirection.Ascending));
        }

    }
}
