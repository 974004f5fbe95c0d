/*
 * Reads HTML directory listings over HTTP and downloads files from them. Both listing readers
 * fetch the page and pull the text of each anchor element with the same regular expression.
 * ReadFolderNames keeps four-character names that end in a slash. ReadFolderMatches keeps names
 * containing a given substring and reports failure through an out flag. DownloadFile saves one URL
 * to a local path and shows any error on the main form's status bar.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Net;

using System.Text.RegularExpressions;

using TatukGIS.NDK;
using TatukGIS.RTL;

class DirectoryScraper
{
  /// <summary>
  /// Returns whatever was collected before a failure, usually an empty list, and the exception text
  /// goes only to the console.
  /// </summary>
  public List<string> ReadFolderNames(String url)
  {
    List<string> list = new List<string>();
    try
    {
      HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
      using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
      {
        using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
        {
          String contents = streamReader.ReadToEnd();

          //<a href=" /analysis/precip/rdpa/alberta/shapefile/2015/">2015</a>
          Regex regex = new Regex("<a href=\".*\">(?<name>.*)</a>");
          MatchCollection matches = regex.Matches(contents);
          if (matches.Count > 0)
          {
            foreach (Match match in matches)
            {
              if (match.Success)
              {
                string tmp = match.Groups["name"].ToString();
                // Only four-character texts ending in "/" are kept, with the slash removed; for
                // example "abc/" becomes "abc".
                if (tmp.Length == 4 && tmp.EndsWith("/"))
                {
                  list.Add(tmp.Substring(0, 3));
                }
              }
            }
          }
        }
      }
    }
    catch (Exception ex)
    {
      Console.Write(ex.ToString());
    }
    return list;
  }

  internal bool DownloadFile(string url, string fileName)
  {
    try
    {
      using (WebClient client = new WebClient())
      {
        client.DownloadFile(url, fileName);
      }
      // Success is judged by whether the target file exists after DownloadFile returns without
      // throwing.
      return System.IO.File.Exists(fileName);
    }
    catch (Exception ex)
    {
      Console.Write(ex.ToString());
      // The error is logged to the console and also shown as the project status on the main form.
      AppContext.MainForm.SetProjectStatus(ex.Message);
    }
    return false;
  }

  public List<string> ReadFolderMatches(string url, string filter, out bool failed)
  {
    List<string> list = new List<string>();
    // failed is cleared up front and set only when an exception is caught. This lets callers tell
    // an unreachable listing from one that simply has no matching names.
    failed = false;
    try
    {
      HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url);
      using (HttpWebResponse webResponse = (HttpWebResponse)webRequest.GetResponse())
      {
        using (StreamReader streamReader = new StreamReader(webResponse.GetResponseStream()))
        {
          string contents = streamReader.ReadToEnd();

          //<a href=" /analysis/precip/rdpa/alberta/shapefile/2015/">2015</a>
          Regex regex = new Regex("<a href=\".*\">(?<name>.*)</a>");
          MatchCollection matches = regex.Matches(contents);
          if (matches.Count > 0)
          {
            foreach (Match match in matches)
            {
              if (match.Success)
              {
                string tmp = match.Groups["name"].ToString();
                // Contains is an ordinal, case-sensitive test and an empty filter matches every
                // name; the link text is kept unchanged.
                if (tmp.Contains(filter))
                {
                  list.Add(tmp);
                }
              }
            }
          }
        }
      }
    }
    catch (Exception ex)
    {
      Console.Write(ex.ToString());
      failed = true;
    }
    return list;
  }
}
