/*
 * Static helpers that turn strings from report parameters and hyperlinks into logo URIs, localized
 * text and ViewCommands.
 */
namespace Quavoria.UP.Reporting.WPF.Tools {
    using Quavoria.UP.Reporting.LangResource;

    using System;
    using System.Collections;
    using System.Collections.Generic;
    using System.Collections.Specialized;
    using System.Text;
    using System.Web;

    public static class UtilityTools {
        public static string GetLogo(string path) {
            UriBuilder ub = new UriBuilder(path);
            return ub.Uri.AbsoluteUri;
        }

        public static string GetLocalizedString(string key) {
            return RepLangResource.ResourceManager.GetString(key);
        }

        /// <summary>
        /// Splits on '&amp;' and then on '='. A piece without exactly one '=', such as "a=b=c", is
        /// dropped. A repeated key makes Add throw.
        /// </summary>
        public static SortedList<string, string> ParseQueryString(string queryString) {
            SortedList<string, string> parmList = new SortedList<string, string>();

            foreach (string parm in queryString.Split('&')) {
                string[] pair = parm.Split('=');
                if (pair.Length == 2) {
                    parmList.Add(pair[0], Uri.UnescapeDataString(pair[1]));
                }
            }
            return parmList;
        }

        public static ViewCommand GetViewCommand(string hyperlink) {
            Uri uri = new Uri(hyperlink);
            NameValueCollection queryString = HttpUtility.ParseQueryString(uri.Query);
            SortedList<string, string> queryStringSafe = UtilityTools.ParseQueryString(uri.Query.TrimStart('?'));

            ViewCommand cmd = new ViewCommand();
            cmd.Command = uri.LocalPath.Trim(new char[] { '/' });

            foreach (string key in queryString.Keys) {
                // HttpUtility files query parts that have no '=' under a null key, and those are
                // ignored here.
                if (key == null) {
                    continue;
                }
                if (queryStringSafe.ContainsKey(key)) {
                    cmd.Parameters.Add(key, queryStringSafe[key]);
                } else {
                    cmd.Parameters.Add(key, queryString.Get(key));
                }
            }
            return cmd;
        }
    }
}
